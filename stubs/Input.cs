// Stand-in for the engine's Input System preview (UnityEngine.Experimental.Input): keyboard, mouse
// and gamepads whose controls the host sets between frames (a button's "this frame" tests compare
// with the previous frame), and action assets read from the project's .inputactions JSON.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.Experimental.Input.Controls;

namespace UnityEngine.Experimental.Input
{
    public class InputDevice
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        readonly List<ButtonControl> buttons = new List<ButtonControl>();

        protected InputDevice() { devices.Add(this); }

        protected ButtonControl Button(ButtonControl button = null)
        {
            button = button ?? new ButtonControl();
            buttons.Add(button);
            return button;
        }

        protected StickControl Stick()
        {
            var stick = new StickControl();
            foreach (var direction in new[] { stick.left, stick.right, stick.up, stick.down }) Button(direction);
            return stick;
        }

        internal void EndFrame()
        {
            foreach (var b in buttons) b.previous = b.ReadValue();
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; }
        public readonly ButtonControl escapeKey, enterKey, eKey, qKey, tabKey, spaceKey, aKey, wKey, sKey, dKey;

        public Keyboard()
        {
            escapeKey = Button(); enterKey = Button(); eKey = Button(); qKey = Button(); tabKey = Button();
            spaceKey = Button(); aKey = Button(); wKey = Button(); sKey = Button(); dKey = Button();
            current = this;
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; }
        public readonly ButtonControl leftButton, rightButton;
        public readonly Vector2Control delta = new Vector2Control();

        public Mouse()
        {
            leftButton = Button();
            rightButton = Button();
            current = this;
        }
    }

    public class Gamepad : InputDevice
    {
        public static readonly List<Gamepad> all = new List<Gamepad>();
        public readonly ButtonControl startButton, selectButton, aButton, bButton, leftTrigger, rightTrigger, leftShoulder, rightShoulder;
        public readonly StickControl leftStick, rightStick;
        /// <summary>The rumble motors' speeds, as last set.</summary>
        public float lowFrequencyMotorSpeed, highFrequencyMotorSpeed;

        public Gamepad()
        {
            startButton = Button(); selectButton = Button(); aButton = Button(); bButton = Button();
            leftTrigger = Button(); rightTrigger = Button(); leftShoulder = Button(); rightShoulder = Button();
            leftStick = Stick();
            rightStick = Stick();
            all.Add(this);
        }

        /// <summary>
        /// Only stores the two speeds for the host to read, while the engine's gamepad also sends a
        /// rumble command to the device.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }

    public struct InputControlScheme
    {
        public string name { get; internal set; }
    }

    public class InputAction
    {
        public string name { get; internal set; }
    }

    public class InputActionMap
    {
        public string name { get; internal set; }
        public bool enabled { get; private set; }
        internal List<InputAction> actions = new List<InputAction>();

        public InputAction GetAction(string actionName)
        {
            return actions.FirstOrDefault(a => a.name == actionName) ?? throw new KeyNotFoundException(actionName);
        }

        /// <summary>
        /// Enabling or disabling only flips the flag in this stub. The engine's map also resolves
        /// its bindings and starts or stops its actions, which here have neither bindings nor
        /// callbacks.
        /// </summary>
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public InputActionMap Clone()
        {
            var copy = new InputActionMap { name = name };
            foreach (var a in actions) copy.actions.Add(new InputAction { name = a.name });
            return copy;
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        string json;
        List<InputActionMap> maps = new List<InputActionMap>();
        public InputControlScheme[] controlSchemes { get; private set; }

        /// <summary>Reads an .inputactions file: its action maps with their actions, and its control schemes.</summary>
        public static InputActionAsset FromJson(string json)
        {
            var root = JsonDocument.Parse(json).RootElement;
            var asset = new InputActionAsset { json = json };
            if (root.TryGetProperty("name", out var name)) asset.name = name.GetString();
            // Only names are read. The bindings and device requirements that the engine reads from
            // the same file are skipped, so no action here is tied to any control.
            foreach (var m in root.GetProperty("maps").EnumerateArray())
            {
                var map = new InputActionMap { name = m.GetProperty("name").GetString() };
                foreach (var a in m.GetProperty("actions").EnumerateArray()) map.actions.Add(new InputAction { name = a.GetProperty("name").GetString() });
                asset.maps.Add(map);
            }
            asset.controlSchemes = root.TryGetProperty("controlSchemes", out var schemes)
                ? schemes.EnumerateArray().Select(s => new InputControlScheme { name = s.GetProperty("name").GetString() }).ToArray()
                : new InputControlScheme[0];
            return asset;
        }

        public InputActionMap GetActionMap(string mapName)
        {
            return maps.FirstOrDefault(m => m.name == mapName) ?? throw new KeyNotFoundException(mapName);
        }

        public int GetControlSchemeIndex(string schemeName) => System.Array.FindIndex(controlSchemes, s => s.name == schemeName);

        /// <summary>
        /// A clone is a fresh parse of the same JSON, so its name comes from the JSON and has no
        /// "(Clone)" suffix, unlike a copy made by the engine's Instantiate.
        /// </summary>
        protected internal override Object CloneAsset() => FromJson(json);
    }

    /// <summary>The base of generated action wrappers such as ShipInput.</summary>
    public abstract class InputActionAssetReference
    {
        public InputActionAsset asset;
        protected InputActionAssetReference() { }
        protected InputActionAssetReference(InputActionAsset asset) { this.asset = asset; }
        public abstract void MakePrivateCopyOfActions();
    }
}

namespace UnityEngine.Experimental.Input.Controls
{
    public class AxisControl
    {
        /// <summary>Set by the host.</summary>
        public float value;
        public virtual float ReadValue() => value;
    }

    public class ButtonControl : AxisControl
    {
        public float pressPoint = 0.5f;
        internal float previous;
        public bool isPressed => ReadValue() >= pressPoint;
        public bool wasPressedThisFrame => isPressed && previous < pressPoint;
        public bool wasReleasedThisFrame => !isPressed && previous >= pressPoint;
    }

    public class Vector2Control
    {
        public readonly AxisControl x = new AxisControl(), y = new AxisControl();
        public Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());
        public bool IsActuated(float threshold = 0) => ReadValue().magnitude > threshold;
    }

    /// <summary>A stick whose four directions act as buttons, pressed past their press point.</summary>
    public class StickControl : Vector2Control
    {
        public readonly ButtonControl left, right, up, down;

        public StickControl()
        {
            left = new Direction(() => -x.ReadValue());
            right = new Direction(() => x.ReadValue());
            up = new Direction(() => y.ReadValue());
            down = new Direction(() => -y.ReadValue());
        }

        class Direction : ButtonControl
        {
            readonly System.Func<float> read;
            public Direction(System.Func<float> read) { this.read = read; }
            public override float ReadValue() => Mathf.Max(0, read());
        }
    }
}

namespace UnityEngine.Experimental.Input.LowLevel
{
    // PlayerInput.cs imports this namespace but calls nothing in it; the type only makes it exist.
    public static class LowLevelMarker { }
}

namespace UnityEngine.Experimental.Input.Plugins.XR
{
    // PlayerInput.cs imports this namespace but calls nothing in it; the type only makes it exist.
    public static class XRMarker { }
}
