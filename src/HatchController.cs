/*
 * Opens a hatch while a Player tagged collider stays in its trigger, and closes it once the player
 * has been gone for openTime seconds. The hinge joint motors pull the flaps shut. When every flap
 * is near zero angle, the close animations play. Animation events then call AnimationEventOpen,
 * which turns the motors off, and AnimationEventClose, which clears open and closing.
 */
using UnityEngine;

public class HatchController : MonoBehaviour
{
    public float openTime = 1f;
    public float jointMotorForce = 10;
    public float closeSpeed = 90;
    public float closeAnimationAngleLimit = 5;
    public Animator pusherAnimator;

    private HingeJoint2D[] joints;
    private Animator animator;
    private float openTimer;
    private bool open;
    private bool closing;

    void Start()
    {
        joints = GetComponentsInChildren<HingeJoint2D>();
        animator = GetComponent<Animator>();
        foreach (var joint in joints) {
            JointMotor2D motor = joint.motor;
            motor.maxMotorTorque = jointMotorForce;
            // Keeps the direction set in the inspector but replaces its size. For example, -20
            // with closeSpeed 90 becomes -90. Mathf.Sign returns 1 for zero, so a zero speed
            // becomes +closeSpeed.
            motor.motorSpeed = closeSpeed * Mathf.Sign(motor.motorSpeed);
            joint.motor = motor;
        }
    }

    void Update() {
        // OnTriggerStay2D resets this timer every physics step while the player is inside. Closing
        // therefore starts only after the player has been gone for openTime.
        if (openTimer > 0) {
            openTimer -= Time.deltaTime;
            return;
        }
        if (open) {
            ToggleJointMotors(true);
            bool allClosed = true;
            foreach (var joint in joints) {
                // With a limit of 5, angles of 3 and -7 fail because |-7| > 5, so the hatch keeps
                // closing under the motors.
                if (Mathf.Abs(joint.jointAngle) > closeAnimationAngleLimit) {
                    allClosed = false;
                    break;
                }
            }
            if (allClosed) {
                pusherAnimator.Play("Ani_PusherClose");
                animator.Play("Ani_HatchClose");
                // closing blocks the trigger from reopening the hatch until AnimationEventClose
                // clears it.
                closing = true;
            } else {
                closing = false;
            }
        }
    }

    void OnTriggerStay2D(Collider2D collision) {
        if (collision.tag == "Player") {
            if (!open) {
                if (!closing) {
                    open = true;
                    animator.Play("Ani_Hatch", 0);
                }
            }
            else {
                // While the hatch is open and the player is still inside, the motors stay off so
                // the flaps do not push back.
                ToggleJointMotors(false);
            }
            
            openTimer = openTime;
            pusherAnimator.Play("Ani_PusherPush");
        }
    }

    void ToggleJointMotors(bool t) {
        foreach (var joint in joints) {
            joint.useMotor = t;
        }
    }

    public void AnimationEventOpen() {
        ToggleJointMotors(false);
    }

    public void AnimationEventClose() {
        closing = false;
        open = false;
    }
}
