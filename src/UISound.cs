/*
 * Plays interface sounds through one AudioSource fetched in Awake, swapping its clip for each cue.
 * Most cues cut off whatever is playing at once; only the validation sound waits, through a
 * coroutine, until the source falls silent.
 */
using System.Collections;
using UnityEngine;

public class UISound : MonoBehaviour
{
    private AudioSource uiSound_Source;
    public AudioClip validationSoundClip;
    public AudioClip alertSoundClip;
    public AudioClip respawnSoundClip;
    public AudioClip winSoundClip;
    public AudioClip loseSoundClip;
    public AudioClip scoreSoundClip;

    private void Awake()
    {
        uiSound_Source = GetComponent<AudioSource>();
    }

    public void PlayValidationSound()
    {
        StartCoroutine(WaitIfSoundIsPlaying());
    }

    /// <summary>
    /// Checks once per frame, so any cue started during the wait makes it wait longer; the
    /// validation clip then replaces the source's clip.
    /// </summary>
    IEnumerator WaitIfSoundIsPlaying()
    {
        while(uiSound_Source.isPlaying)
            yield return null;

        uiSound_Source.clip = validationSoundClip;
        uiSound_Source.Play();
    }

    public void PlayAlertSound()
    {
        uiSound_Source.clip = alertSoundClip;
        uiSound_Source.Play();
    }

    public void PlayRespawnSound()
    {
        uiSound_Source.clip = respawnSoundClip;
        uiSound_Source.Play();
    }

    public void PlayWinSound()
    {
        uiSound_Source.clip = winSoundClip;
        uiSound_Source.Play();
    }

    public void PlayLoseSound()
    {
        uiSound_Source.clip = loseSoundClip;
        uiSound_Source.Play();
    }

    public void PlayScoreSound()
    {
        uiSound_Source.clip = scoreSoundClip;
        uiSound_Source.Play();
    }
}
