/*
 * Acts as a single shared audio hub. Awake keeps the first instance and destroys any later
 * GameObject carrying another one. Every AudioSource on this object is collected into
 * audioSources, and each Play method picks a source by fixed index. Mixer levels are set through
 * exposed parameter names. Start clears the lowpass and starts an endless spectator-sound loop
 * when clips exist. Escape toggles the lowpass.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public AudioMixer masterMixer;

    public AudioMixer uiMixer;
    public AudioMixerGroup uiAudioGroup;
    public AudioMixerGroup sfxAudioGroup;
    public AudioMixerGroup crowdAudioGroup;
    public AudioMixerGroup spectatorsAudioGroup;
    public AudioMixerGroup junkshipsAudioGroup;
    public AudioMixerGroup weaponsAudioGroup;

    public bool lowpass;

    public AudioClip killEvent;
    public AudioClip afterburner;
    public AudioClip splat;
    public AudioClip hook;
    public AudioClip chain;
    public AudioClip spikes;
    public AudioClip explosion;
    public AudioClip taunt;

    public AudioSource[] audioSources; //all sources are in same object for easier rebuilding.
    //0 == music
    //1 == sfx
    //2 == crowd

    public AudioClip[] impactSounds;

    public AudioClip[] spectatorSounds;
    public float[] spectatorSoundsDownRange;
    int lastSpecSoundIndex = 0;

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(gameObject);

        // Component order on the object fixes the indices. The code uses up to index 4 (3 for
        // spectators, 4 for impacts), so at least five sources are needed.
        audioSources = GetComponents<AudioSource>();
    }

    private void Start()
    {
        // ToggleLowpassAll flips lowpass whatever it is passed. An inspector value of false
        // therefore becomes true here, and from then on the flag holds the value Escape will pass
        // next, not the current state.
        ToggleLowpassAll(false);

        if (spectatorSounds.Length > 0)
        {
            StartCoroutine(PlaySpectatorSound());
        }
    }

    public AudioClip RandomImpactSound()
    {
        // The integer Range excludes its upper bound, so any index from 0 to Length-1 can come up.
        // An empty array leaves no valid index.
        return impactSounds[UnityEngine.Random.Range(0, impactSounds.Length)];
    }

    IEnumerator PlaySpectatorSound()
    {
        while (true) //You want an infinite loop? I got you fam.
        {
            int rand = UnityEngine.Random.Range(0, spectatorSounds.Length);

            // A repeat of the last clip is redrawn without yielding. With fewer than two clips,
            // repeats are allowed. lastSpecSoundIndex starts at 0, so with two or more clips the
            // first clip played is never index 0.
            if (rand != lastSpecSoundIndex || spectatorSounds.Length < 2)
            {
                lastSpecSoundIndex = rand;

                AudioClip clip = spectatorSounds[rand];

                audioSources[3].PlayOneShot(clip);

                // Element 0 is the shortest and element 1 the longest wait in seconds before the
                // next spectator sound.
                float delay = UnityEngine.Random.Range(spectatorSoundsDownRange[0], spectatorSoundsDownRange[1]);

                yield return new WaitForSeconds(delay);
            }
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            ToggleLowpassAll(lowpass);
    }

    public void SetMasterVolume(float level)
    {
        masterMixer.SetFloat("volumeMaster", level);
    }

    public void SetSfxVolume(float level)
    {
        masterMixer.SetFloat("volumeSfx", level);
    }

    public void SetMusicVolume(float level)
    {
        masterMixer.SetFloat("volumeMusic", level);
    }

    public void ToggleMuteAll(bool value)
    {
        // The level goes to -80 when muted and 0 otherwise. The Set*Volume methods pass their
        // level through unchanged, so callers must supply values in the same units.
        if (value == true)
            masterMixer.SetFloat("volumeMaster", -80);
        else
            masterMixer.SetFloat("volumeMaster", 0);
    }

    public void ToggleLowpassAll(bool value)
    {
        // A 500 cutoff muffles the mix, and 22000 lets almost everything through.
        if (value == true)
            masterMixer.SetFloat("lowpassMaster", 500);
        else
            masterMixer.SetFloat("lowpassMaster", 22000);

        lowpass = !lowpass;
    }

    //Soundbalancer!
    public void PlayMusic()
    {
        audioSources[0].Play();
    }

    public void PlayKillEventSound()
    {
        audioSources[2].PlayOneShot(killEvent, 1f);
    }
    public void PlaySplatSound()
    {
        audioSources[1].PlayOneShot(splat, 0.5f);
    }

    public void PlayHookSound()
    {
        audioSources[1].PlayOneShot(hook, 1f);
    }
    public void PlayImpactSound()
    {
        // Impacts play on source 4 with a random clip and no volume argument.
        audioSources[4].PlayOneShot(RandomImpactSound());
    }

    public void PlayExplosionSound()
    {
        audioSources[1].PlayOneShot(explosion, 1f);
    }

    public void PlayTauntSound()
    {
        audioSources[1].PlayOneShot(taunt, 1f);
    }
}
