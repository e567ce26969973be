/*
 * Keeps one game controller alive across scene loads and carries run state between reloads of the
 * Game scene: the health chosen by difficulty, the current room index, the pause flag, mouse
 * sensitivity and the music. A new game, a room change or a restart reloads the whole scene, and
 * the player calls InitializeGame on each load to rebuild the room list and restart the fade and
 * audio. Each frame it reads the current room's enemy count, clears the room once the count
 * reaches zero and updates the counter text. ExitGame returns to the Menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public enum GameState { InMenu, InGame }
public enum FadeType { In, Out }

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy themselves, so this keeps pointing
    /// at the first one.
    /// </summary>
    public static GameManager Instance;

    [Tooltip("Player health for each difficulty")]
    public int[] healthPerDifficulty;
    public float mouseSensitivity;
    public Image fadeImage;
    public Text enemiesRemainingText;
    public AudioSource ambience, wakingUp, mainTheme;

    [System.NonSerialized] public GameState gameState = GameState.InMenu;
    [System.NonSerialized] public bool gamePaused;
    [System.NonSerialized] public int playerBaseHealth;
    [System.NonSerialized] public int currentRoomIndex;
    Room[] rooms;
    float mainThemeVolume;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Captured once, by the first instance only, as the level InitializeGame resets the
            // theme to.
            mainThemeVolume = mainTheme.volume;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        // No rooms before the game scene has loaded, nor once the final exit has left it for the menu
        if (gameState != GameState.InGame || rooms == null || rooms[currentRoomIndex] == null)
            return;

        Room room = rooms[currentRoomIndex];
        int enemiesRemaining = room.EnemiesRemaining();
        // The cleared flag makes Clear run once per room load, even though the count stays zero on
        // later frames.
        if (enemiesRemaining == 0 && !room.cleared)
            room.Clear();

        enemiesRemainingText.gameObject.SetActive(room.showEnemiesRemainingText);
        enemiesRemainingText.text = "Enemies remaining: " + enemiesRemaining;

        // The reload keeps currentRoomIndex, so a restart begins in the same room.
        if (PlayerController.Instance.dead && Input.GetKeyDown(KeyCode.R))
            SceneManager.LoadScene("Game");
    }

    public void PlayGame(int difficulty)
    {
        // The difficulty indexes healthPerDifficulty directly, so 1 picks the second entry.
        playerBaseHealth = healthPerDifficulty[difficulty];
        currentRoomIndex = 0;
        gameState = GameState.InGame;
        SceneManager.LoadScene("Game");
    }

    // Called by the player at every load of the game scene
    public void InitializeGame()
    {
        // The rooms are the children of one parent, in order
        rooms = FindObjectOfType<Room>().transform.parent.GetComponentsInChildren<Room>();

        if (!ambience.isPlaying)
            ambience.Play();
        // The last room fades the theme out: it starts again at its own volume
        if (!mainTheme.isPlaying)
        {
            mainTheme.volume = mainThemeVolume;
            mainTheme.Play();
        }
        // This also holds for restarts in the first room, because R reloads with the index still
        // 0.
        if (currentRoomIndex == 0)
            wakingUp.Play();

        StartCoroutine(Fade(Color.black, FadeType.In, 2f));
    }

    /// <summary>
    /// This is only valid after InitializeGame has filled rooms for the loaded scene.
    /// </summary>
    public Vector3 GetSpawnPosition() => rooms[currentRoomIndex].spawnPoint.position;

    public void ChangeRoomIndex(int change)
    {
        // The new index takes effect after the reload, when the player's Awake asks for the spawn
        // point of that room.
        currentRoomIndex += change;
        SceneManager.LoadScene("Game");
    }

    // In: from opaque to clear. Out: from clear to opaque.
    public IEnumerator Fade(Color color, FadeType type, float duration)
    {
        float timePassed = 0f;
        while (timePassed < duration)
        {
            // With duration 2 and 0.5 s passed, the value is 0.25, giving alpha 0.75 when fading
            // in or 0.25 when fading out. Time.deltaTime is scaled, so the fade stalls while
            // timeScale is 0.
            float percentComplete = timePassed / duration;
            fadeImage.color = new Color(color.r, color.g, color.b, type == FadeType.In ? 1 - percentComplete : percentComplete);

            timePassed += Time.deltaTime;
            yield return null;
        }

        // The loop exits before percentComplete reaches 1, so the end alpha is set exactly here.
        fadeImage.color = new Color(color.r, color.g, color.b, type == FadeType.In ? 0 : 1);
    }

    public void ExitGame()
    {
        gameState = GameState.InMenu;
        ambience.Stop();
        wakingUp.Stop();
        mainTheme.Stop();
        SceneManager.LoadScene("Menu");
    }

    public void QuitGame() => Application.Quit();
    public void SetMouseSensitivity(float value) => mouseSensitivity = value;
}
