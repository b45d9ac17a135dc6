/*
 * Plays this object's sound at full volume while it touches anything other than its parent,
 * counting collisions and triggers in one shared counter. When the last contact ends, it waits
 * audioCutoffDelay and then sets the volume to zero; the source itself keeps playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CollisionSoundToggle : MonoBehaviour
{
    AudioSource aSource;

    public float audioCutoffDelay;
    int contacts;

    void Awake()
    {
        aSource = GetComponent<AudioSource>();
    }

    IEnumerator DelayedAudioCutoff()
    {
        yield return new WaitForSeconds(audioCutoffDelay);
        aSource.volume = 0;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // A parent transform is required, and contacts with the parent are never counted.
        if (collision.gameObject != transform.parent.gameObject)
        {
            contacts++;
            // Cancels any pending cutoff, so a new contact within the delay keeps the sound on.
            StopAllCoroutines();
            aSource.volume = 1;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject != transform.parent.gameObject)
        {
            contacts++;
            StopAllCoroutines();
            aSource.volume = 1;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        // The delay starts once the last contact other than the parent has ended.
        if (collision.gameObject != transform.parent.gameObject && --contacts == 0)
            StartCoroutine("DelayedAudioCutoff");
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject != transform.parent.gameObject && --contacts == 0)
            StartCoroutine("DelayedAudioCutoff");
    }
}
