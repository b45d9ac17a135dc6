using UnityEngine;

public class Ram : MonoBehaviour
{
    public float minSpeed = 1;
    public float damage = 5;
    public string[] noSoundCollisionTags;
    
    private void OnCollisionEnter2D(Collision2D collision)
    {
        bool playSound = true;
        // Collisions with any listed tag stay silent. Every other collision plays the sound,
        // including those that deal no damage.
        for (int t = 0; t < noSoundCollisionTags.Length; t++)
        {
            if (collision.gameObject.tag == noSoundCollisionTags[t])
            {
                playSound = false;
                break;
            }
        }

        if (playSound)
        {
            AudioManager.instance.PlayImpactSound();
        }
        
        // The sound test uses the other GameObject's tag, while the damage test uses the tag of
        // the specific collider that was hit.
        if (collision.collider.tag == "Player")
        {
            // ram damage applies when moving fast and is based on relative velocity
            float currentVelocity = collision.relativeVelocity.magnitude;
            // A dead rammer deals no damage, and slow touches at or below minSpeed deal none
            // either.
            if (currentVelocity > minSpeed && !GetComponent<Health>().dead)
            {
                Health otherHealth = collision.collider.GetComponent<Health>();
                Afterburner answeringAfterburnerStatus = GetComponent<Afterburner>();
                Afterburner otherAfterburnerStatus = collision.collider.GetComponent<Afterburner>();
            
                // Attacker afterburner + defender not afterburning = hit
                // Attacker afterburner + defender afterburning = hit
                // Attacker no afterburner + defender not afterburning = hit
                // Attacker no afterburner + defender afterburning = miss
                
                if ((answeringAfterburnerStatus.active && !otherAfterburnerStatus.active) || (answeringAfterburnerStatus.active && otherAfterburnerStatus.active) || (!answeringAfterburnerStatus.active && !otherAfterburnerStatus.active))
                {
                    // Damage is relative speed times damage, divided by the target's armor. For
                    // example, speed 10, damage 5 and armor 2 give 25. The attacker's player
                    // object is credited.
                    otherHealth.TakeDamage((currentVelocity * damage)/otherHealth.armor, this.gameObject.GetComponent<PlayerController>().currentPlayer);
                }
            }
        }
    }
}
