/*
 * An extension coroutine that moves an AudioSource's volume linearly between two levels over a
 * duration. It then sets the exact end volume, because the loop stops just short of it.
 */
using UnityEngine;
using System.Collections;

public static class Extensions
{
    public static IEnumerator Fade(this AudioSource source, float startVolume, float endVolume, float fadeDuration)
    {
        float timePassed = 0f;
        while(timePassed < fadeDuration)
        {
            source.volume = Mathf.Lerp(startVolume, endVolume, timePassed / fadeDuration);
            timePassed += Time.deltaTime;
            yield return null;
        }
        source.volume = endVolume;
    }

}
