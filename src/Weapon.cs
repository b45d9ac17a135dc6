/*
 * Runs the player's gun. Shoot spends ammo from a clip, spawns projectiles with owner, damage and
 * ignored colliders set, applies recoil to the gun and its parent, plays sound, particles and
 * animation, and ejects a shell. Reloading follows one of two modes chosen by continuousReload: a
 * full refill after clipReload seconds once Shoot is pressed on an empty clip, or a gradual refill
 * in fixed steps driven by Update. reloadTimer is both the reload deadline and the per-shot
 * fire-rate gate. Harpoons launch in two stages across consecutive loop iterations or Shoot calls,
 * tracked through lastShot.
 */
using UnityEngine;

public class Weapon : MonoBehaviour {
    public GameObject bullet;
    public GameObject shell;
    public GameObject shellSpawn;
    public float damage = 10f;
    public float secondaryDamage = 10f;
    public float reloadTime = 1f;
    public int clipSize = 1;
    public float clipReload = 3f;
    public int bulletCount = 1;
    public int bulletsPerShot = 1;
    public float chargeTime;
    public bool continuousReload = false;
    public float continuousReloadCooldown = 1f;
    public int continuousReloadBulletCount = 1;
    public float camShakeAmount = 0f;
    public float relativeKnockback = 60;
    public float knockback = 200;
    public float bulletForce = 100;
    public float shellForce = 10;
    public Transform bulletSpawnPoint;
    public float mass = 0.2f;
    public float minBulletForceMultiplier = 1f;
    private GameObject lastShot;
    public Animator animator;
    // The little bullet sprites that appear in the health hud
    public SpriteRenderer[] bulletSprites;
    /// <summary>
    /// An absolute Time.time deadline: shots are allowed only after it, and in clip mode the refill
    /// happens only after it.
    /// </summary>
    private float reloadTimer;
    private float continuousReloadTimer;
    private int ammo;
    private bool reloading;
    private Rigidbody2D body;
    private Rigidbody2D parentBody;
    private Collider2D[] colliders;
    private PlayerController controller;

    private AudioSource audioSource;
    public AudioClip shootSfx;
    public bool loopingShoot;
    private GameObject previousBullet;

    void Start() {
        body = transform.GetComponent<Rigidbody2D>();
        // The weapon must have a parent transform; the parent's Rigidbody2D takes the main
        // knockback in Shoot.
        parentBody = transform.parent.GetComponent<Rigidbody2D>();
        if (body != null) {
            body.mass = mass;
        }
        controller = GetComponentInParent<PlayerController>();

        // Store player's colliders in a list so that the bullets we shoot will ignore them.
        colliders = controller.transform.root.GetComponentsInChildren<Collider2D>();

        audioSource = GetComponent<AudioSource>();

        ammo = clipSize;
    }

    void Update() {
        // Clip mode refills only after a Shoot on an empty clip has set reloading and the
        // clipReload deadline has passed, so without that extra press no refill happens.
        if(!continuousReload) { if (ammo <= 0 && Time.time > reloadTimer && reloading) {
            ammo = clipSize;
            UpdateBulletSprites();
            reloading = false;
        } }
        else {
            if (continuousReloadTimer > 0) {
            continuousReloadTimer -= Time.deltaTime;
            } else { if (ammo < clipSize - continuousReloadBulletCount) {
                ammo += continuousReloadBulletCount;
            } else { ammo = clipSize; }
            // The step interval spreads clipReload over the clip: clipReload 3, clipSize 6 and
            // step 2 give 1 second per step. Shoot overwrites it with continuousReloadCooldown, so
            // firing delays the next refill.
            continuousReloadTimer = (clipReload / clipSize) * continuousReloadBulletCount;
            UpdateBulletSprites();
            }
        }
    }

    // Called when the animation for shooting ends to stop the sound
    public void StopShooting() {
        if (audioSource != null && loopingShoot) {
            // Disabling the AudioSource stops the looping shot sound; Shoot enables it again to
            // resume.
            audioSource.enabled = false;

            ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
            // Every child particle system is silenced, as Shoot plays all of them.
            for (int i = 0; i < particles.Length; i ++) {
                var emission = particles[i].emission;
                // Only the emission rate is zeroed, so particles already emitted finish their
                // lifetime.
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            }
        }
    }

    // Called by player when the controller's fire button is pressed.
    public void Shoot() {
        // On an empty clip this press only arms the clip reload (in clip mode) and fires nothing.
        if (ammo <= 0) {
            if (!continuousReload && !reloading) {
                reloadTimer = Time.time + clipReload;
                reloading = true;

                if (loopingShoot) {
                    audioSource.enabled = false;
                }
            } 
        } else if (Time.time > reloadTimer) {
            if (bullet != null && bulletSpawnPoint != null) {
                ammo--;
                UpdateBulletSprites();
                CameraShake.instance.Shake(camShakeAmount);

                if (continuousReload) {
                    continuousReloadTimer = continuousReloadCooldown;
                }

                if (audioSource != null) {
                    if(loopingShoot) {
                        
                        // For looping sounds the source is only enabled, not restarted;
                        // StopShooting disables it again.
                        audioSource.enabled = true;

                    } else {
                        audioSource.enabled = true;
                        audioSource.Play();
                    }
                }

                var particles = GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particles.Length; i ++) {
                    particles[i].Play();
                    if(loopingShoot) {
                        var emission = particles[i].emission;
                        // Looping weapons keep emitting at rate 10 until StopShooting sets the
                        // rate back to 0.
                        emission.rateOverTime = new ParticleSystem.MinMaxCurve(10f);
                    } 
                }
                
                // Runs bulletsPerShot times per Shoot, while ammo drops by only one.
                for (int i = 1; i <= bulletsPerShot; i++) {
                    // Instantiate the bullet seperately for harpoon because we need to
                    // keep the instance to call its ShootMethodfirst.
                    if (lastShot == null) {
                        // Each spawned projectile pushes the fire-rate gate reloadTime seconds
                        // past now.
                        reloadTimer = Time.time + reloadTime;
                        // Instantiate the bullet
                        GameObject shot = Instantiate(bullet, 
                            bulletSpawnPoint.position, 
                            bulletSpawnPoint.rotation);
                        Rigidbody2D shotBody = shot.GetComponent<Rigidbody2D>();
                        BulletController controller = shot.GetComponent<BulletController>();
                        Collider2D shotCollider = shot.GetComponent<Collider2D>();

                        if (controller != null) {
                            controller.damage = damage;
                            controller.secondaryDamage = secondaryDamage;
                            // Set the bullet owner to the controller that shot it.
                            controller.owner = transform.root.gameObject.GetComponent<PlayerController>().currentPlayer;
                            // Rotates bullet because bullet prefab was made facing UP.
                            controller.Rotate(transform.rotation.eulerAngles.z - 180);
                        }
                        
                        // Harpoons should be shot separately, since they're 2 parts.
                        Harpoon harpoon = shot.GetComponent<Harpoon>();
                        // First harpoon stage: part 0 is launched and the instance is kept in
                        // lastShot, so the next iteration or next Shoot launches part 1 from it
                        // instead of spawning a new projectile.
                        if (harpoon != null) {
                            harpoon.Shoot(-transform.right * bulletForce, 
                            bulletSpawnPoint.position, 
                            0, 
                            transform.parent.GetComponent<Collider2D>());
                            lastShot = shot;
                        } else {
                            // AddForce to the bullet to launch it out of the gun at
                            // velocity=transform's right axis times the bulletForce.
                            float calculatedForce = bulletForce * (Mathf.Lerp(1f, minBulletForceMultiplier, 1-((float)ammo/(float)clipSize)));
                            // The force lerps from bulletForce toward bulletForce times
                            // minBulletForceMultiplier as the clip empties, using ammo after this
                            // shot. With clipSize 4, ammo now 2 and multiplier 0.5, t is 0.5 and
                            // the factor is 0.75.
                            shotBody.AddForce(-transform.right * calculatedForce, ForceMode2D.Impulse);
                        }

                        // Multiburst prevented colliding.
                        if (previousBullet != null) {
                            Collider2D previousCollider = previousBullet.GetComponent<Collider2D>();
                            if (previousCollider != null && shotCollider != null) {
                                // Only the immediately preceding projectile is ignored, which may
                                // come from an earlier Shoot.
                                Physics2D.IgnoreCollision(previousCollider, shotCollider);
                            }
                        }

                        previousBullet = shot;

                        // Ignore the shooter's own colliders.
                        if (colliders != null && shotCollider != null) {
                            foreach (Collider2D c in colliders) {
                                if (c != null) {
                                    Physics2D.IgnoreCollision(c, shotCollider, true);
                                }
                            }
                        }
                    } else {
                        // Shooting the harpoon's second projectile.
                        Harpoon harpoon = lastShot.GetComponent<Harpoon>();
                        if (harpoon != null) {
                            harpoon.Shoot(-transform.right * bulletForce, 
                            bulletSpawnPoint.position, 
                            1, 
                            transform.parent.GetComponent<Collider2D>());
                            // Clearing lastShot lets the next iteration or Shoot spawn a fresh
                            // harpoon.
                            lastShot = null;
                        }                        
                    }
                }

                // Knockback for dem dopes
                if (body != null) {
                    // Recoil pushes along +right while projectiles leave along -right. The weapon
                    // gets relativeKnockback and its parent gets knockback, and both are skipped
                    // if the weapon has no Rigidbody2D.
                    body.AddForce(transform.right * relativeKnockback, ForceMode2D.Impulse);
                    parentBody.AddForce(transform.right * knockback, ForceMode2D.Impulse);
                }

                if (animator != null) {
                        // Play animation
                        animator.SetTrigger("Shoot");
                    }
            }

            // Spawn shell
            if (shell != null) {
                // The shell spawns on every Shoot that passes the fire-rate gate, even when no
                // bullet was fired. It needs shellSpawn set and a Rigidbody2D on the shell prefab.
                GameObject spawnedShell = Instantiate(shell, shellSpawn.transform.position, shellSpawn.transform.rotation);
                Rigidbody2D shellBody = spawnedShell.GetComponent<Rigidbody2D>();
                Collider2D c = spawnedShell.GetComponent<Collider2D>();  

                shellBody.AddForce(transform.right * shellForce, ForceMode2D.Impulse);
                StartIgnoringOwner(c);    
            }
        }
    }

    private void UpdateBulletSprites() {
        // Sprites stay as they are once the player's Health reports dead; otherwise sprite i is
        // shown only when i < ammo, so ammo 2 shows sprites 0 and 1.
        if (!controller.GetComponent<Health>().dead) {
            for (int i = 0; i < bulletSprites.Length; i ++) {
                if (i < ammo) {
                    bulletSprites[i].enabled = true;
                } else {
                    bulletSprites[i].enabled = false;
                }
            }
        }
    }

    // Make sure that bullets and shells shot will ignore the player.
    private void StartIgnoringOwner(Collider2D c) {
        // Uses the colliders gathered in Start, covering every collider under the player's root.
        foreach (Collider2D owner in colliders)
        {
            if (c != null && owner != null) {
                Physics2D.IgnoreCollision(c, owner, true);
            }
        }
    }
}
