/*
 * Pins fast-moving bodies to the spike with a FixedJoint2D for stickDuration and deals damage on
 * impact. The joints and timers dictionaries share the same GameObject keys. Update counts each
 * timer down and removes the joint and both entries together once it reaches zero. A body that is
 * already pinned cannot be pinned again until then.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentSpike : MonoBehaviour
{
    public float damage = 1f;
    public float stickDuration = 1f;
    public float minSpeed = 2f;
    public float jointForce = 1f;

    Dictionary<GameObject, FixedJoint2D> joints = new Dictionary<GameObject, FixedJoint2D>();
    Dictionary<GameObject, float> timers = new Dictionary<GameObject, float>();

    // Update is called once per frame
    void Update()
    {
        // The keys are copied first because removing from a dictionary while enumerating it
        // throws.
        GameObject[] keys = new GameObject[timers.Count];
        timers.Keys.CopyTo(keys, 0);

        foreach (GameObject key in keys)
        {
            if (timers[key] <= 0)
            {
                // Entries are added to both dictionaries together, so a finished timer normally
                // has a matching joint.
                if (joints.ContainsKey(key))
                {
                    Destroy(joints[key]);
                    joints.Remove(key);
                    timers.Remove(key);
                }
                
            }

            else
            {
                timers[key] -= Time.deltaTime;
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        Rigidbody2D body = collision.collider.attachedRigidbody;
        if (body != null)
        {
            if (!joints.ContainsKey(body.gameObject))
            {
                // Only speed along the spike's local x counts. Hits from the other direction come
                // out negative and never exceed minSpeed.
                float speed = transform.InverseTransformDirection(collision.relativeVelocity).x;

                if (speed > minSpeed)
                {
                    FixedJoint2D joint = body.gameObject.AddComponent<FixedJoint2D>();
                    joint.enableCollision = true;
                    // The anchor is the first contact point in the body's local space, and the
                    // connected anchor is not recalculated.
                    joint.anchor = body.transform.InverseTransformPoint(collision.GetContact(0).point);
                    joint.autoConfigureConnectedAnchor = false;
                    joint.frequency = jointForce;

                    joints.Add(body.gameObject, joint);
                    timers.Add(body.gameObject, stickDuration);

                    Health health = collision.collider.GetComponent<Health>();
                    if (health != null)
                    {
                        // Damage is speed times damage, for example 5 × 1 = 5, with no attacker.
                        // Health is looked up on the hit collider's object, not the rigidbody's.
                        health.TakeDamage(speed * damage, null);
                    }
                }
            }
        }
    }
}
