/*
 * Keeps one persistent audio object that plays shared one-shot clips and turns 0–1 slider values
 * into decibel levels on two exposed mixer parameters. It also offers a coroutine that ramps a
 * source's volume down over time.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioSource audioSource;
    public AudioMixer masterAudioMixer;
    [System.NonSerialized] public float sfxSliderValue = 1;
    [System.NonSerialized] public float musicSliderValue = 1;

    /// <summary>
    /// The first instance becomes the global Instance and survives scene loads. Any later copy
    /// destroys its own GameObject, so the static PlayOneShot goes through the first one.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void PlayOneShot(AudioClip clip)
    {
        Instance.audioSource.PlayOneShot(clip);
    }

    public void SetSoundEffectsVolume(float value)
    {
        sfxSliderValue = value;
        masterAudioMixer.SetFloat("Sound Effects Volume", VolumeFromValue(value));
    }

    public void SetMusicVolume(float value)
    {
        musicSliderValue = value;
        masterAudioMixer.SetFloat("Music Volume", VolumeFromValue(value));
    }

    private float VolumeFromValue(float value)
    {
        // Converts linear gain to decibels: 1 gives 0 dB, 0.5 gives about -6 dB and 0.1 gives -20
        // dB.
        return Mathf.Log10(value) * 20;
    } 

    public static IEnumerator FadeOut(AudioSource source, float duration)
    {
        var startingVolume = source.volume;
        var timePassed = 0f;

        while(timePassed < duration)
        {
            source.volume = Mathf.Lerp(startingVolume, 0, timePassed / duration);
            timePassed += Time.deltaTime;
            yield return null;
        }
    }
}
