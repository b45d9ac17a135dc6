/*
 * Runs a short dash ability. Use starts it only when the cooldown has run out. Activate plays a
 * sound and the particle effects, disables the player's movement controls and stores the push
 * direction. Update then pushes the Rigidbody2D that way every frame until the duration ends.
 * Deactivate hands the controls back unless Health reports the player dead. One Use call sets both
 * timers, and Update counts them down independently.
 */
using UnityEngine;
public class Afterburner : MonoBehaviour, ISpecialComponent
{
    public float cooldown = 2f;
    public float forceMultiplier = 4;
    public float duration = 0.2f;
    public float speedMultiplier = 4;

    public float upForceMultiplier = 2;

    [HideInInspector]
    public bool active = false;

    float cooldownTimer = 0f;
    float durationTimer = 0f;

    public GameObject[] particleEffectObjs;
    PlayerController controller = null;
    Health health = null;

    float xAxis;
    float yAxis;

    void Start()
    {
        controller = GetComponent<PlayerController>();
        health = GetComponent<Health>();
    }


    public void Use(float xAxis, float yAxis)
    {
        // Both timers restart together here, so a Use call made during the cooldown does nothing.
        if (cooldownTimer <= 0)
        {
            cooldownTimer = cooldown;
            durationTimer = duration;
            Activate(xAxis, yAxis);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
        }
        else
        {
            cooldownTimer = 0;
        }

        if (durationTimer > 0)
        {
            durationTimer -= Time.deltaTime;

            if (durationTimer <= 0)
            {
                durationTimer = 0;
                Deactivate();
            }

            // The push is applied per rendered frame with the stored fields, not Use's arguments,
            // so the total push grows with frame rate. It is still applied on the frame the
            // duration runs out, after Deactivate.
            GetComponent<Rigidbody2D>().AddForce(new Vector2(xAxis * forceMultiplier, yAxis * forceMultiplier),
                                                 ForceMode2D.Force); //adds force in pressed direction.

        }
    }

    void Activate(float xAxis, float yAxis)
    {
        AudioManager.instance.audioSources[2].PlayOneShot(AudioManager.instance.afterburner);

        foreach (GameObject pEffectObj in particleEffectObjs)
        {
            pEffectObj.GetComponent<ParticleSystem>().Play();
        }


        //disables the players controls when afterburner is active.
        controller.DisableMovementControls();

        this.xAxis = xAxis;
        this.yAxis = yAxis;

        //this increases the upwards force.
        if (yAxis > 0)
        {
            // Only upward input is boosted. For example, yAxis 0.5 with upForceMultiplier 2
            // becomes 1, then times forceMultiplier 4 gives a force of 4.
            this.yAxis *= upForceMultiplier;
        }

        active = true;
    }

    void Deactivate()
    {
        // A dead player keeps its controls disabled.
        if (!health.dead)
        {
            controller.EnableMovementControls();
        }


        active = false;
    }
}
