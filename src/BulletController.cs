/*
 * Drives one projectile. Start sets the growth step and caches the body and child particle
 * systems. FixedUpdate turns the sprite along the velocity, grows it and adds the lifetime force.
 * Update counts down the owner-ignore time and the lifetime. Collisions damage anything tagged
 * Player, Weapon or Melee, then roll chances to destroy or stick the bullet. DestroyGameObject
 * spawns an explosion carrying the owner and damage, then fades or destroys the bullet and
 * detaches its particles. The destroyed flag lets that teardown run once.
 */
using System;
using UnityEngine;
public class BulletController : MonoBehaviour
{
    public float damage;
    public float secondaryDamage;
    public GameObject explosion;

    /// <summary>
    /// Chances are percentages checked against Random.Range(1, 101), which yields 1 to 100, so 100
    /// always passes and 0 never does.
    /// </summary>
    public int destroyOnCollisionChance = 100;
    public int destroyOtherProjectileChance = 100;

    public int stickToTargetChance = 0;

    public bool destroyOnExplosion = true;

    public GameObject owner;
    Collider2D[] parentColliders;
    bool ignoreOwner = true;
    public float ignoreOwnerTime = 0.5f;

    public float lifeTime = 5.0f;
    public bool hasLifeTime = false;

    public bool growOverLifetime = false;
    public Transform sprite;
    public float startSize = 1.0f;
    public float endSize = 1.0f;
    public float timeWhenFullsize = 1.0f;
    float growStep;

    Rigidbody2D body;
    public Vector3 forceOverLifetime = Vector3.zero;

    bool destroyed = false;

    ParticleSystem[] particleSystems;

    void Start()
    {
        if (growOverLifetime)
        {
            sprite.localScale = new Vector3(startSize, startSize, startSize);
            // This is the growth per physics step. For example, start 1, end 3, full size after 1
            // s and a fixedDeltaTime of 0.02 give 0.04 per step over 50 steps.
            growStep = ((endSize - startSize) / timeWhenFullsize) * Time.fixedDeltaTime;
        }
        Animator anim = GetComponent<Animator>();

        if (anim != null)
        {
            // Any bullet that has an Animator plays this one named state.
            anim.Play("Ani_FlamethrowerFlame");
        }

        body = GetComponent<Rigidbody2D>();

        particleSystems = GetComponentsInChildren<ParticleSystem>();
    }

    void StopIgnoringOwner()
    {
        if (owner != null)
        {
            // Collisions are restored with every collider under the owner's root object, skipping
            // null entries.
            parentColliders = owner.transform.root.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D col in parentColliders)
            {
                if (col != null)
                {
                    Physics2D.IgnoreCollision(GetComponent<Collider2D>(), col, false);

                }
            }
        }
    }

    void StartIgnoringOwner()
    {
        // Turns off collisions between this collider and every collider under the owner's root.
        parentColliders = owner.transform.root.GetComponentsInChildren<Collider2D>();
        Collider2D myCollider = GetComponent<Collider2D>();
        foreach (Collider2D col in parentColliders)
        {
            Physics2D.IgnoreCollision(myCollider, col, true);
        }
    }


    void FixedUpdate()
    {
        Vector2 velo = body.velocity;

        // Atan2 turns the velocity into a heading in degrees, so the sprite faces where it
        // travels. A zero velocity gives 0.
        float angle = Mathf.Atan2(velo.y, velo.x) * Mathf.Rad2Deg;
        Rotate(angle);

        if (growOverLifetime)
        {
            // Only the x scale is compared, and the last step can overshoot endSize by up to one
            // growStep.
            if (sprite.localScale.x < endSize)
            {
                Vector3 scale = new Vector3(sprite.localScale.x + growStep, sprite.localScale.y + growStep, sprite.localScale.z + growStep);
                sprite.localScale = scale;
            }
            else  //once full grown, set to false
            {
                growOverLifetime = false;
            }
        }

        // forceOverLifetime is given in the sprite's local frame, so it turns with the heading. It
        // is scaled by the physics step.
        body.AddForce(sprite.TransformDirection(forceOverLifetime * Time.fixedDeltaTime));
    }

    // Update is called once per frame
    void Update()
    {
        if (ignoreOwner)
        {
            if (ignoreOwnerTime > 0)
            {
                ignoreOwnerTime -= Time.deltaTime;
            }
            else
            {
                StopIgnoringOwner();
            }
        }

        if (hasLifeTime)
        {
            // The test runs before the decrement, so destruction comes on the frame after lifetime
            // drops below zero.
            if (lifeTime < 0 && !destroyed)
            {
                DestroyGameObject();
            }

            lifeTime -= Time.deltaTime;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.tag == "Player" || collision.collider.tag == "Weapon" || collision.collider.tag == "Melee")
        {
            Health health = (collision.collider.gameObject.GetComponentInParent<Health>());
            if (health != null)
            {
                // The damage varies by up to a sixth of secondaryDamage either way. For example,
                // 30 gives a random offset from -5 to 5, so 25 to 35.
                float rand = (UnityEngine.Random.value - 0.5f) * (secondaryDamage / 3);
                health.TakeDamage(secondaryDamage + rand, owner);
            }
        }

        // Against another projectile, both rolls must pass: this bullet's destroyOnCollisionChance
        // and the other's destroyOtherProjectileChance. For example, 100 and 40 destroy this
        // bullet 40% of the time.
        if (UnityEngine.Random.Range(1, 101) <= destroyOnCollisionChance)
        {
            BulletController controller = collision.transform.GetComponent<BulletController>();
            if (controller != null)
            {
                if (UnityEngine.Random.Range(1, 101) <= controller.destroyOtherProjectileChance)
                {
                    DestroyGameObject();
                }
            }
            else
            {
                DestroyGameObject();
            }
        }

        // Sticking needs a tag different from this bullet's. The bullet is parented to what it
        // hit, its physics simulation is switched off and its growth stops.
        if (collision.collider.tag != gameObject.tag && UnityEngine.Random.Range(1, 101) <= stickToTargetChance)
        {
            transform.parent = collision.transform;
            GetComponent<Rigidbody2D>().simulated = false;
            growOverLifetime = false;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "explosion" && destroyOnExplosion)
        {
            // An explosion trigger removes the bullet directly, with no explosion of its own, no
            // fade and no particle detaching.
            Destroy(gameObject);
        }
    }

    void DestroyGameObject()
    {
        if (destroyed == false)
        {
            if (explosion != null)
            {
                // The explosion prefab must carry an ExplosionController, which receives this
                // bullet's owner and damage.
                ExplosionController explosionController = GameObject.Instantiate(explosion, transform.position, Quaternion.identity).GetComponent<ExplosionController>();
                explosionController.owner = owner;
                explosionController.damage = damage;
            }

            destroyed = true;

            Fade fade;
            fade = GetComponent<Fade>();
            if (fade != null)
            {
                // When a Fade component exists, it is only enabled here and this method does not
                // destroy the object.
                fade.enabled = true;
            }
            else
            {
                Destroy(gameObject);
            }

            if (particleSystems != null)
            {
                foreach (ParticleSystem ps in particleSystems)
                {
                    if (ps != null)
                    {
                        ps.Stop();
                        // Unparenting lets the particles outlive the bullet. They are removed 2 s
                        // later.
                        ps.transform.parent = null;
                        Destroy(ps.gameObject, 2f);
                    }
                }
            }
        }
    }

    public void Rotate(float angle)
    {
        // Only the sprite child rotates; the body's own transform is untouched.
        sprite.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }
}
