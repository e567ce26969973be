using System.Collections;
using UnityEngine;

public class FreezeManager : MonoBehaviour
{
    static FreezeManager Instance;

    void Awake() => Instance = this;

    // Hit-stop: the game stands still for duration seconds of real time
    public static void FreezeGame(float duration) => Instance.StartCoroutine(Freeze(duration));

    static IEnumerator Freeze(float duration)
    {
        Time.timeScale = 0;
        yield return new WaitForSecondsRealtime(duration);
        Time.timeScale = 1;
    }
}
