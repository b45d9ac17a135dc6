/*
 * Timed spike ability: Use starts it once the cooldown has run out, enabling the spike colliders
 * and sprites and multiplying the sibling Ram's damage. While it is active, each newly touched
 * object gets a FixedJoint2D on this object, pinning it in place. Update counts both timers down
 * and calls Deactivate whenever the duration has elapsed. Deactivate divides the damage back,
 * destroys the joints and hides the spikes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spikes : MonoBehaviour, ISpecialComponent {
    public float ramDamageMultiplier = 2.0f;
    public float cooldown = 5.0f;
    public float duration = 1.0f;
    public float jointForce = 1f;
    public Collider2D[] colliders;
    public SpriteRenderer[] spikeSprites;
    private float cooldownTimer;
    private float durationTimer;
    private List<FixedJoint2D> joints = new List<FixedJoint2D>();
    // List for storing all objects that we have collided with. We want to prevent creating a joint
    // for every collision point.
    private List<GameObject> collidedObjects = new List<GameObject>();
    /// <summary>
    /// Guards the damage multiply and divide so that each happens once per active period.
    /// </summary>
    private bool active = false;
    private Ram ram;

    void Start() {
        EnableColliders(false);
        ram = GetComponent<Ram>();
    }

    void Update() {
        if (cooldownTimer > 0) {
            cooldownTimer -= Time.deltaTime;
        }
        
        if (durationTimer > 0) {
            durationTimer -= Time.deltaTime;
        } else { 
            // Runs every frame once the duration has elapsed, including while idle; the active
            // flag stops the damage division from repeating.
            Deactivate();
        }
    }

    public void Use(float xAxis, float yAxis) {
        if (cooldownTimer <= 0) {
            Activate();
            // The cooldown starts at activation, so with cooldown 5 and duration 1 the spikes are
            // down for 4 seconds before they can be reused.
            cooldownTimer = cooldown;
        }
    }

    private void Activate() {
        AudioManager.instance.audioSources[1].PlayOneShot(AudioManager.instance.spikes);
        durationTimer = duration;
        EnableColliders(true);
        EnableSprites(true);

        if (!active) {
            // A re-trigger while still active, possible when cooldown is shorter than duration,
            // does not stack: damage 10 with multiplier 2 stays 20, not 40.
            ram.damage *= ramDamageMultiplier;
        }
        active = true;
    }

    // Remove any stored joints and turn off colliders until cooldown is finished.
    private void Deactivate() {
        if (active) {
            ram.damage /= ramDamageMultiplier;
        }

        foreach (FixedJoint2D joint in joints) {
            Destroy(joint);
        }
        joints.Clear();
        collidedObjects.Clear();

        active = false;
        EnableColliders(false);
        EnableSprites(false);
    }

    private void EnableColliders(bool enable) {
        for (int i = 0; i < colliders.Length; i++) {
            colliders[i].enabled = enable;
        }
    }

    private void EnableSprites(bool enable) {
        for (int i = 0; i < spikeSprites.Length; i++) {
            spikeSprites[i].enabled = enable;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision) {
        // The spikes should impale whatever was hit (if the spikes were active with the ram's chassis)
        if (active && !collidedObjects.Contains(collision.gameObject)) {
            Rigidbody2D body = collision.gameObject.GetComponent<Rigidbody2D>();
            // The joint is added even when the hit object has no Rigidbody2D; with no connected
            // body it pins this object to a point in the world.
            FixedJoint2D joint = gameObject.AddComponent<FixedJoint2D>();
            joint.autoConfigureConnectedAnchor = true;
            if (body != null) {
                joint.connectedBody = body;
            } 
            joint.anchor = Vector2.zero;
            // A frequency of 0 makes the joint fully rigid rather than springy.
            joint.frequency = 0f;
            joint.enableCollision = true;
            joints.Add(joint);
            collidedObjects.Add(collision.gameObject);
        }
    }
}
