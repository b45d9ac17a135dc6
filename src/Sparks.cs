/*
 * Keeps one spark particle object for each object this body touches while it moves at or above
 * frictionVelocity. A spark is spawned at the first contact point when the collision begins and
 * follows that point while the contact lasts. It is wound down when the body slows below the
 * threshold or the contact ends. The dictionary maps the other object to its spark instance, which
 * is parented to this transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sparks : MonoBehaviour
{
    public GameObject sparksPSObj;
    [SerializeField]
    public Dictionary<GameObject, GameObject> sparkPSObjects = new Dictionary<GameObject, GameObject>();
    Rigidbody2D rb2d;
    public float frictionVelocity = 0.5f;

    void Awake()
    {
        rb2d = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Returns false when no Rigidbody2D was found, so a body without one never makes sparks.
    /// </summary>
    bool CheckVelocity()
    {
        if (rb2d != null && rb2d.velocity.magnitude >= frictionVelocity)
        {
            return true;
        }

        return false;
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        if (CheckVelocity())
        {
            // The key check keeps one spark per colliding object, and objects tagged explosion or
            // Spectator, and this object itself, are skipped.
            if (!sparkPSObjects.ContainsKey(col.gameObject) && col.gameObject.tag != "explosion" && col.gameObject.tag != "Spectator" && col.gameObject != this.gameObject)
            {
                GameObject psInst = (GameObject)Instantiate(sparksPSObj, col.GetContact(0).point, Quaternion.identity, transform);

                sparkPSObjects.Add(col.gameObject, psInst);
            }
        }
    }

    private void OnCollisionStay2D(Collision2D col)
    {
        if (CheckVelocity())
        {
            foreach (KeyValuePair<GameObject, GameObject> entry in sparkPSObjects)
            {
                if (col.gameObject == entry.Key)
                {
                    entry.Value.transform.position = col.GetContact(0).point;
                    return;

                }

            }
        }
        else
        {
            // Below the threshold the spark is stopped and its entry is removed. Returning right
            // after Remove leaves the foreach before it iterates the changed dictionary.
            foreach (KeyValuePair<GameObject, GameObject> entry in sparkPSObjects)
            {
                if (col.gameObject == entry.Key)
                {
                    StopPS(entry.Value);
                    sparkPSObjects.Remove(entry.Key);
                    return;
                }
            }
        }
    }

    private void OnCollisionExit2D(Collision2D col)
    {
        foreach (KeyValuePair<GameObject, GameObject> entry in sparkPSObjects)
        {
            if (col.gameObject == entry.Key)
            {
                StopPS(entry.Value);
                sparkPSObjects.Remove(entry.Key);
                return;
            }
        }
    }

    /// <summary>
    /// Stops any sound at once and sets emission to zero so live particles can fade, then destroys
    /// the object after 2 seconds.
    /// </summary>
    void StopPS(GameObject obj)
    {
        if (obj.GetComponent<AudioSource>() != null)
        {
            obj.GetComponent<AudioSource>().Stop();
        }


        var em = obj.GetComponent<ParticleSystem>().emission;
        em.rateOverTime = new ParticleSystem.MinMaxCurve(0);
        Destroy(obj, 2);
    }
}
