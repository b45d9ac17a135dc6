/*
 * Kills a spectator when any tagged object other than another spectator enters its trigger or
 * collides with it. On death the pissPS object is hidden and the splatter object shown. The child
 * colliders, rigidbodies and particles are switched on, and the splat sound plays through
 * AudioManager. The children are then detached so they remain after this object is destroyed.
 */
using UnityEngine;

public class Spectator : MonoBehaviour
{

    AudioSource audioSource;
    public GameObject pissPS;
    public GameObject splatter;
    public Animator[] animators;
    public ParticleSystem[] particles;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // These arrays are filled at start, replacing any inspector values, and include this
        // object's own components.
        animators = GetComponentsInChildren<Animator>();
        particles = GetComponentsInChildren<ParticleSystem>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag != "Untagged" && collision.gameObject.tag != "Spectator")
        {
            Die();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag != "Untagged" && collision.gameObject.tag != "Spectator")
        {
            Die();
        }
    }

    public void Die()
    {
        if (pissPS != null)
        {
            pissPS.SetActive(false);
        }
        if (splatter != null)
        {
            splatter.SetActive(true);
        }

        GetComponent<BoxCollider2D>().enabled = false;
        Dismember();
        AudioManager.instance.PlaySplatSound();
        // Detaching before Destroy keeps the child parts and the splatter in the scene after the
        // spectator object is removed.
        transform.DetachChildren();
        Destroy(gameObject);
    }

    private void Dismember()
    {
        Collider2D[] colliders;
        colliders = GetComponentsInChildren<Collider2D>();
        Rigidbody2D[] rigidbodies;
        rigidbodies = GetComponentsInChildren<Rigidbody2D>();


        for (int i = 0; i < animators.Length; i++)
        {
            // Animators on objects tagged Splatter stay enabled so the splatter can still animate,
            // and all the others are disabled.
            if (animators[i].tag != "Splatter")
                animators[i].enabled = false;

        }
        for (int i = 0; i < particles.Length; i++)
        {
            particles[i].Play();
        }

        for (int i = 0; i < colliders.Length; i++)
        {

            colliders[i].enabled = true;

        }

        for (int i = 0; i < rigidbodies.Length; i++)
        {
            rigidbodies[i].simulated = true;
        }
    }


}
