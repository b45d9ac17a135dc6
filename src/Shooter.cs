/*
 * Fires a bullet prefab from a spawn point at most once per reload period and gives it this
 * shooter's damage. The bullet is pushed along the negative local right axis, and the shooter's
 * own rigidbody is pushed along the positive one.
 */
using UnityEngine;

public class Shooter : MonoBehaviour
{
    public float relativeKnockback = 60f;
    public float knockback = 200f;
    public float reloadTime = 1.0f;
    public float bulletForce = 100.0f;
    public float damage = 10f;
    public GameObject bullet;
    public Transform bulletSpawnPoint;
    public Animator gunAnimator;
    float reloadTimer = 0.0f;
    Rigidbody2D body;
    void Start()
    {
        body = GetComponent<Rigidbody2D>();
    }

    public void Shoot()
    {

        // reloadTimer holds the earliest time for the next shot: with reloadTime 1.0, a shot at
        // 3.2 s blocks every call until just after 4.2 s.
        if (Time.time > reloadTimer)
        {
            reloadTimer = Time.time + reloadTime;

            GameObject bulletInst = Instantiate(bullet, bulletSpawnPoint.position, bulletSpawnPoint.rotation);
            Rigidbody2D bulletBody = bulletInst.GetComponent<Rigidbody2D>();
            bulletInst.GetComponent<BulletController>().damage = damage;
            bulletBody.AddForce(transform.right * -bulletForce);
            // The force is applied at the spawn point rather than the centre of mass, so it can
            // also turn the body; the next line adds a straight push.
            body.AddForceAtPosition(transform.right * relativeKnockback, bulletSpawnPoint.position);
            body.AddForce(transform.right * knockback);
            // The animator is optional, and a shooter without one still fires.
            if (gunAnimator != null)
            {
                gunAnimator.SetTrigger("Shoot");
            }
        }
        
    }
}
