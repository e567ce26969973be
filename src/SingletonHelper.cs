/*
 * Forwards menu and settings calls to the GameManager and AudioManager singletons, giving scene
 * objects plain instance methods to bind to.
 */
using UnityEngine;

public class SingletonHelper : MonoBehaviour
{
    public void PlayGame(int difficulty) => GameManager.Instance.PlayGame(difficulty);
    public void QuitGame() => GameManager.Instance.QuitGame();
    public void SetMouseSensitivity(float value) => GameManager.Instance.SetMouseSensitivity(value);
    public void SetSoundEffectsVolume(float value) => AudioManager.Instance.SetSoundEffectsVolume(value);
    public void SetMusicVolume(float value) => AudioManager.Instance.SetMusicVolume(value);
}
