/*
 * Destroys its own GameObject whenever DestroySelf is called.
 */
using UnityEngine;

public class DamageScoreText : MonoBehaviour
{
   public void DestroySelf()
    {
        Destroy(gameObject);
    }
}
