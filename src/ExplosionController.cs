/*
 * Applies an explosion's effects once it exists. Start plays the explosion sound through
 * AudioManager, spawns three particle effects, schedules the explosion object's own removal after
 * destroyTime and shakes the camera. Until that removal, every trigger contact that is not tagged
 * "Bullet" is handled in turn: the contact is pushed away from the centre if it has a Rigidbody2D,
 * a "Spectator" has its child particle effect played, and any Health component takes damage
 * credited to owner.
 */
using UnityEngine;

public class ExplosionController : MonoBehaviour {
    public float force;
    public float objectRestVelocity = 0.5f;
    public float destroyTime;
    public float cameraShakeAmount = 0.1f;
    public float damage;
    public AudioClip explosionSfx;
    public GameObject explosionPS;
    public GameObject smokePS;
    public GameObject sparksPS;
    public GameObject owner;

    private bool framerateToggle = false;
    private float originalAnimationFR = 0;

    void Start() {
        PlayAudio();
        DropParticleSystem();
        // The trigger stays live for destroyTime seconds, so anything entering the area during
        // that window is still pushed and damaged.
        Destroy(gameObject, destroyTime);
        CameraShake.instance.Shake(cameraShakeAmount);
    }

    void ToggleAnimFramerate(bool tmp) {
        var speed = GetComponentInChildren<Animator>().speed;
        GetComponentInChildren<Animator>().runtimeAnimatorController.animationClips[0].frameRate = 
            speed / Time.timeScale;
        Debug.Log(speed + "<-framet timescale-->" + Time.timeScale);
        this.framerateToggle = tmp;
    }

    void PlayAudio() {
        AudioManager.instance.PlayExplosionSound();
    }

    void DropParticleSystem() {
        var go = Instantiate(explosionPS, transform.position, Quaternion.identity);
        // Each effect copy is removed after two seconds, no matter how long the explosion object
        // itself lives.
        Destroy(go, 2f);
        go = Instantiate(smokePS, transform.position, Quaternion.identity);
        Destroy(go, 2f);
        go = Instantiate(sparksPS, transform.position, Quaternion.identity);
        Destroy(go, 2f);
    }

    void OnTriggerEnter2D(Collider2D collision) {
        if (collision.tag != "Bullet") {
            var rb = collision.attachedRigidbody;
            if (rb != null) {
                // Bodies slower than objectRestVelocity get the vertical part of the push
                // direction forced upward. For example, a resting body below and to the left gives
                // direction (-0.6, -0.8), which becomes (-0.6, 0.8) and lifts it off the surface.
                // Moving bodies keep the straight outward direction.
                if (rb.velocity.magnitude > objectRestVelocity) {
                    var dir = ((Vector2)(rb.transform.position - transform.position).normalized);
                    rb.AddForce(dir * force);
                }
                else {
                    var dir = ((Vector2)(rb.transform.position - transform.position).normalized);
                    dir.y = Mathf.Abs(dir.y);
                    rb.AddForce(dir * force);
                }
            }

            if (collision.tag == "Spectator") {
                var psystem = collision.GetComponentInChildren<ParticleSystem>();
                if (psystem != null) {
                    psystem.Play();
                }
            }

            // Damage reaches any collider with Health, with or without a rigidbody, and owner is
            // passed on as the dealer for scoring.
            var health = collision.GetComponent<Health>();
            if (health != null) {
                health.TakeDamage(damage, owner);
            }
        }
    }
}
