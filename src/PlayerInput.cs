/*
 * Polls one player's assigned gamepad and/or keyboard and mouse once per frame in Update and turns
 * what it reads into C# events named after gamepad controls, so listeners never need to know which
 * device is in use. Keyboard keys and mouse buttons raise the same events as their gamepad
 * counterparts, and WASD and mouse movement stand in for the two sticks. Each event is raised only
 * after a null check, so a frame with no subscribers does nothing. The device fields are set and
 * cleared from outside, for example by PlayerManager when a player is added, reset or removed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Experimental.Input;
using UnityEngine.Experimental.Input.Controls;
using UnityEngine.Experimental.Input.LowLevel;
using UnityEngine.Experimental.Input.Plugins.XR;

public class PlayerInput : MonoBehaviour
{
    /// <summary>
    /// When non-null, the keyboard block in Update runs; that block also reads Mouse.current, the
    /// system's current mouse, which is not tied to this keyboard.
    /// </summary>
    public Keyboard assignedKeyboard;
    /// <summary>
    /// When non-null, the gamepad block in Update runs; both blocks can run in the same frame if
    /// both fields are set.
    /// </summary>
    public Gamepad assignedGamepad;
    /// <summary>
    /// Last mouse delta sent through OnRightStickChanged; Update compares each new reading against
    /// these so the event fires only when a value changes.
    /// </summary>
    private float lastMouseX;
    private float lastMouseY;
    /// <summary>
    /// Every button-style event is parameterless; only the two continuous stick events carry
    /// values.
    /// </summary>
    public delegate void StartAction();
    public event StartAction OnStartPressed;
    public delegate void SelectAction();
    public event SelectAction OnSelectPressed;
    public delegate void AButtonAction();
    public event AButtonAction OnAPressed;
    public delegate void BButtonAction();
    public event BButtonAction OnBPressed;
    public delegate void LeftTriggerAction();
    public event LeftTriggerAction OnLeftTriggerPressed;
    public delegate void RightTriggerAction();
    public event RightTriggerAction OnRightTriggerPressed;
    public delegate void RightTriggerReleasedAction();
    public event RightTriggerReleasedAction OnRightTriggerReleased;
    public delegate void LeftBumperAction();
    public event LeftBumperAction OnLeftBumperPressed;
    public delegate void RightBumperAction();
    public event RightBumperAction OnRightBumperPressed;
    /// <summary>
    /// Receives x and y: raw axis values from a gamepad stick, -1, 0 or 1 from WASD, or the raw
    /// mouse delta, which is not limited to that range.
    /// </summary>
    public delegate void LeftStickContinuousAction(float x, float y);
    public event LeftStickContinuousAction OnLeftStickChanged;
    public delegate void RightStickContinuousAction(float x, float y);
    public event RightStickContinuousAction OnRightStickChanged;
    /// <summary>
    /// The directional events treat each stick direction as a button with separate press and
    /// release events, raised once on the frame the direction changes state.
    /// </summary>
    public delegate void LeftStickLeftAction();
    public event LeftStickLeftAction OnLeftStickLeftPressed;
    public delegate void LeftStickLeftReleasedAction();
    public event LeftStickLeftReleasedAction OnLeftStickLeftReleased;
    public delegate void LeftStickRightAction();
    public event LeftStickRightAction OnLeftStickRightPressed;
    public delegate void LeftStickRightReleasedAction();
    public event LeftStickRightReleasedAction OnLeftStickRightReleased;
    public delegate void LeftStickUpAction();
    public event LeftStickUpAction OnLeftStickUpPressed;
    public delegate void LeftStickUpReleasedAction();
    public event LeftStickUpReleasedAction OnLeftStickUpReleased;
    public delegate void LeftStickDownAction();
    public event LeftStickDownAction OnLeftStickDownPressed;
    public delegate void LeftStickDownReleasedAction();
    public event LeftStickDownReleasedAction OnLeftStickDownReleased;
    public delegate void RightStickLeftAction();
    public event RightStickLeftAction OnRightStickLeftPressed;
    public delegate void RightStickLeftReleasedAction();
    public event RightStickLeftReleasedAction OnRightStickLeftReleased;
    public delegate void RightStickRightAction();
    public event RightStickRightAction OnRightStickRightPressed;
    public delegate void RightStickRightReleasedAction();
    public event RightStickRightReleasedAction OnRightStickRightReleased;
    public delegate void RightStickUpAction();
    public event RightStickUpAction OnRightStickUpPressed;
    public delegate void RightStickUpReleasedAction();
    public event RightStickUpReleasedAction OnRightStickUpReleased;
    public delegate void RightStickDownAction();
    public event RightStickDownAction OnRightStickDownPressed;
    public delegate void RightStickDownReleasedAction();
    public event RightStickDownReleasedAction OnRightStickDownReleased;
    /// <summary>
    /// Empty; all the work happens per frame in Update.
    /// </summary>
    void Start()
    {
        
    }

    void Update()
    {
        if (assignedGamepad != null)
        {
            // wasPressedThisFrame is true only on the first frame of a press, so holding a button
            // raises its event once.
            if (assignedGamepad.startButton.wasPressedThisFrame)
            {
                if (OnStartPressed != null)
                {
                    OnStartPressed();
                }
            }

            if (assignedGamepad.selectButton.wasPressedThisFrame)
            {
                if (OnSelectPressed != null)
                {
                    OnSelectPressed();
                }
            }

            if (assignedGamepad.aButton.wasPressedThisFrame)
            {
                if (OnAPressed != null)
                {
                    OnAPressed();
                }
            }

            if (assignedGamepad.bButton.wasPressedThisFrame)
            {
                if (OnBPressed != null)
                {
                    OnBPressed();
                }
            }
            
            if (assignedGamepad.leftTrigger.wasPressedThisFrame)
            {
                if (OnLeftTriggerPressed != null)
                {
                    OnLeftTriggerPressed();
                }
            }

            // isPressed is true on every frame the trigger is held, so OnRightTriggerPressed
            // repeats each frame while held, unlike the left trigger; OnRightTriggerReleased marks
            // the end of the hold.
            if (assignedGamepad.rightTrigger.isPressed)
            {
                if (OnRightTriggerPressed != null)
                {
                    OnRightTriggerPressed();
                }
            }

            if (assignedGamepad.rightTrigger.wasReleasedThisFrame)
            {
                if (OnRightTriggerReleased != null)
                {
                    OnRightTriggerReleased();
                }
            }

            if (assignedGamepad.leftShoulder.wasPressedThisFrame)
            {
                if (OnLeftBumperPressed != null)
                {
                    OnLeftBumperPressed();
                }
            }
            
            if (assignedGamepad.rightShoulder.wasPressedThisFrame)
            {
                if (OnRightBumperPressed != null)
                {
                    OnRightBumperPressed();
                }
            }

            // A stick direction counts as pressed once the stick is pushed far enough that way,
            // and released when it comes back; each crossing raises one event here.
            if (assignedGamepad.leftStick.left.wasPressedThisFrame)
            {
                Debug.Log("Left stick left");
                if (OnLeftStickLeftPressed != null)
                {
                    OnLeftStickLeftPressed();
                }
            }

            if (assignedGamepad.leftStick.right.wasPressedThisFrame)
            {
                if (OnLeftStickRightPressed != null)
                {
                    OnLeftStickRightPressed();
                }
            }

            if (assignedGamepad.leftStick.up.wasPressedThisFrame)
            {
                if (OnLeftStickUpPressed != null)
                {
                    OnLeftStickUpPressed();
                }
            }

            if (assignedGamepad.leftStick.down.wasPressedThisFrame)
            {
                if (OnLeftStickDownPressed != null)
                {
                    OnLeftStickDownPressed();
                }
            }

            if (assignedGamepad.leftStick.left.wasReleasedThisFrame)
            {
                if (OnLeftStickLeftReleased != null)
                {
                    OnLeftStickLeftReleased();
                }
            }

            if (assignedGamepad.leftStick.right.wasReleasedThisFrame)
            {
                if (OnLeftStickRightReleased != null)
                {
                    OnLeftStickRightReleased();
                }
            }

            if (assignedGamepad.leftStick.up.wasReleasedThisFrame)
            {
                if (OnLeftStickUpReleased != null)
                {
                    OnLeftStickUpReleased();
                }
            }

            if (assignedGamepad.leftStick.down.wasReleasedThisFrame)
            {
                if (OnLeftStickDownReleased != null)
                {
                    OnLeftStickDownReleased();
                }
            }
            
            
            if (assignedGamepad.rightStick.left.wasPressedThisFrame)
            {
                if (OnRightStickLeftPressed != null)
                {
                    OnRightStickLeftPressed();
                }
            }

            if (assignedGamepad.rightStick.right.wasPressedThisFrame)
            {
                if (OnRightStickRightPressed != null)
                {
                    OnRightStickRightPressed();
                }
            }

            if (assignedGamepad.rightStick.up.wasPressedThisFrame)
            {
                if (OnRightStickUpPressed != null)
                {
                    OnRightStickUpPressed();
                }
            }

            if (assignedGamepad.rightStick.down.wasPressedThisFrame)
            {
                if (OnRightStickDownPressed != null)
                {
                    OnRightStickDownPressed();
                }
            }
            
            if (assignedGamepad.rightStick.left.wasReleasedThisFrame)
            {
                if (OnRightStickLeftReleased != null)
                {
                    OnRightStickLeftReleased();
                }
            }

            if (assignedGamepad.rightStick.right.wasReleasedThisFrame)
            {
                if (OnRightStickRightReleased != null)
                {
                    OnRightStickRightReleased();
                }
            }

            if (assignedGamepad.rightStick.up.wasReleasedThisFrame)
            {
                if (OnRightStickUpReleased != null)
                {
                    OnRightStickUpReleased();
                }
            }

            if (assignedGamepad.rightStick.down.wasReleasedThisFrame)
            {
                if (OnRightStickDownReleased != null)
                {
                    OnRightStickDownReleased();
                }
            }
            
            
            // While the left stick is actuated its live values are sent; otherwise (0, 0) is sent,
            // so a subscriber gets exactly one call per frame from this pair of branches.
            if (assignedGamepad.leftStick.IsActuated())
            {
                if (OnLeftStickChanged != null)
                {
                    OnLeftStickChanged(assignedGamepad.leftStick.x.ReadValue(), assignedGamepad.leftStick.y.ReadValue());
                }
            }
            else
            {
                if (OnLeftStickChanged != null)
                {
                    OnLeftStickChanged(0, 0);
                }
            }
            
            // The right stick sends live values only while actuated and has no idle branch, so an
            // untouched stick raises nothing.
            if (assignedGamepad.rightStick.IsActuated())
            {
                if (OnRightStickChanged != null)
                {
                    OnRightStickChanged(assignedGamepad.rightStick.x.ReadValue(), assignedGamepad.rightStick.y.ReadValue());
                }
            }

            // The right stick is zeroed only on a frame where one of its four directions was
            // released; a subscriber sees live (x, y) while actuated, then a single (0, 0). If
            // both run in one frame, the (0, 0) arrives last.
            if (assignedGamepad.rightStick.left.wasReleasedThisFrame || assignedGamepad.rightStick.right.wasReleasedThisFrame || assignedGamepad.rightStick.up.wasReleasedThisFrame || assignedGamepad.rightStick.down.wasReleasedThisFrame)
            {
                if (OnRightStickChanged != null)
                {
                    OnRightStickChanged(0, 0);
                }
            }
        }


        // Keyboard and mouse mappings mirror the gamepad block: Enter is Start, E is A, Q is
        // Select, Escape is B, Tab and Space are the bumpers.
        if (assignedKeyboard != null)
        {
            // Escape quits the application; Application.Quit has no effect in the Editor, and the
            // same press still raises OnBPressed further down.
            if (assignedKeyboard.escapeKey.wasPressedThisFrame)
            {
                Debug.Log("ESC pressed by keyboard");
                Application.Quit();
                
            }
            
            if (assignedKeyboard.enterKey.wasPressedThisFrame)
            {
                if (OnStartPressed != null)
                {
                    OnStartPressed();
                }
            }

            if (assignedKeyboard.eKey.wasPressedThisFrame)
            {
                if (OnAPressed != null)
                {
                    OnAPressed();
                }
            }
            
            if (assignedKeyboard.qKey.wasPressedThisFrame)
            {
                Debug.Log("Select pressed by keyboard, OnSelectPressed: " + OnSelectPressed);
                if (OnSelectPressed != null)
                {
                    OnSelectPressed();
                }
            }

            if (assignedKeyboard.escapeKey.wasPressedThisFrame)
            {
                if (OnBPressed != null)
                {
                    OnBPressed();
                }
            }

            // Right mouse button acts as the left trigger, once per press; the left button acts as
            // the right trigger and, like the gamepad, repeats every frame while held.
            if (Mouse.current.rightButton.wasPressedThisFrame)
            {
                if (OnLeftTriggerPressed != null)
                {
                    OnLeftTriggerPressed();
                }
            }
            
            if (Mouse.current.leftButton.isPressed)
            {
                if (OnRightTriggerPressed != null)
                {
                    OnRightTriggerPressed();
                }
            }
            
            if (Mouse.current.leftButton.wasReleasedThisFrame)
            {
                if (OnRightTriggerReleased != null)
                {
                    OnRightTriggerReleased();
                }
            }
            
            if (assignedKeyboard.tabKey.wasPressedThisFrame)
            {
                if (OnLeftBumperPressed != null)
                {
                    OnLeftBumperPressed();
                }
            }

            if (assignedKeyboard.spaceKey.wasPressedThisFrame)
            {
                if (OnRightBumperPressed != null)
                {
                    OnRightBumperPressed();
                }
            }

            // WASD builds a stick vector: W wins over S and A wins over D when both are held.
            // Holding W, S and D gives (1, 1), a diagonal of length about 1.41 that is not
            // normalised.
            if (assignedKeyboard.aKey.isPressed || assignedKeyboard.wKey.isPressed || assignedKeyboard.sKey.isPressed ||
                assignedKeyboard.dKey.isPressed)
            {
                if (OnLeftStickChanged != null)
                {
                    float y = 0;
                    float x = 0;
                    if (assignedKeyboard.wKey.isPressed)
                    {
                        y = 1;
                    } else if (assignedKeyboard.sKey.isPressed)
                    {
                        y = -1;
                    }

                    if (assignedKeyboard.aKey.isPressed)
                    {
                        x = -1;
                    } else if (assignedKeyboard.dKey.isPressed)
                    {
                        x = 1;
                    }
                    OnLeftStickChanged(x, y);
                }
            }

            // Every branch here assigns 0, so whenever any WASD key is released the event receives
            // (0, 0), even if another key is still down. Holding W and D then releasing D: the
            // block above sends (0, 1), this block then sends (0, 0), and (0, 1) returns next
            // frame.
            if (assignedKeyboard.aKey.wasReleasedThisFrame || assignedKeyboard.wKey.wasReleasedThisFrame ||
                assignedKeyboard.sKey.wasReleasedThisFrame ||
                assignedKeyboard.dKey.wasReleasedThisFrame)
            {
                if (OnLeftStickChanged != null)
                {
                    float y = 0;
                    float x = 0;
                    if (assignedKeyboard.wKey.wasReleasedThisFrame)
                    {
                        y = 0;
                    } else if (assignedKeyboard.sKey.wasReleasedThisFrame)
                    {
                        y = 0;
                    }

                    if (assignedKeyboard.aKey.wasReleasedThisFrame)
                    {
                        x = 0;
                    } else if (assignedKeyboard.dKey.wasReleasedThisFrame)
                    {
                        x = 0;
                    }
                    OnLeftStickChanged(x, y);
                }
            }
            
            // The stored x is updated first and the event then uses it with the stored y, so if
            // both axes change in one frame the event fires twice. From (0, 0) to a delta of (3,
            // 2) it sends (3, 0), then (3, 2). When the mouse stops, the zero delta differs from
            // the stored value and is sent once.
            if (Mouse.current.delta.x.ReadValue() != lastMouseX)
            {
                lastMouseX = Mouse.current.delta.x.ReadValue();
                if (OnRightStickChanged != null)
                {
                    OnRightStickChanged(lastMouseX, lastMouseY);
                }
            }

            if (Mouse.current.delta.y.ReadValue() != lastMouseY)
            {
                lastMouseY = Mouse.current.delta.y.ReadValue();
                if (OnRightStickChanged != null)
                {
                    OnRightStickChanged(lastMouseX, lastMouseY);
                }
            }

            // WASD also raises the left-stick directional events: A is left, D is right, W is up
            // and S is down, each pressed or released once per key change.
            if (assignedKeyboard.aKey.wasPressedThisFrame)
            {
                if (OnLeftStickLeftPressed != null)
                {
                    OnLeftStickLeftPressed();
                }
            }
            
            if (assignedKeyboard.dKey.wasPressedThisFrame)
            {
                if (OnLeftStickRightPressed != null)
                {
                    OnLeftStickRightPressed();
                }
            }
            
            if (assignedKeyboard.wKey.wasPressedThisFrame)
            {
                if (OnLeftStickUpPressed != null)
                {
                    OnLeftStickUpPressed();
                }
            }
            
            if (assignedKeyboard.sKey.wasPressedThisFrame)
            {
                if (OnLeftStickDownPressed != null)
                {
                    OnLeftStickDownPressed();
                }
            }
            
            if (assignedKeyboard.aKey.wasReleasedThisFrame)
            {
                if (OnLeftStickLeftReleased != null)
                {
                    OnLeftStickLeftReleased();
                }
            }
            
            if (assignedKeyboard.dKey.wasReleasedThisFrame)
            {
                if (OnLeftStickRightReleased != null)
                {
                    OnLeftStickRightReleased();
                }
            }
            
            if (assignedKeyboard.wKey.wasReleasedThisFrame)
            {
                if (OnLeftStickUpReleased != null)
                {
                    OnLeftStickUpReleased();
                }
            }
            
            if (assignedKeyboard.sKey.wasReleasedThisFrame)
            {
                if (OnLeftStickDownReleased != null)
                {
                    OnLeftStickDownReleased();
                }
            }
        }
    }

    
}
