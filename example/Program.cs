/*
 * Drives the game from typed lines: Main prepares it through Start, prints one status, then passes
 * each input line to Run until the input ends or a quit is requested. Run either calls a menu or
 * pause button or changes the Input state. It then advances the game with Engine.Frame, once or
 * over a stretch of time through Wait. Status clears the record of played sounds, so each line
 * lists only the sounds since the one before.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part: loads the Menu, runs frames at 60 a second and turns typed commands into keyboard,
// mouse and button input, answering each with a status line.
public static class Host
{
    const string Usage = "usage: hold KEY SECONDS | press KEY | mouse DX DY | click | wait SECONDS | play N | quit | sfx V | music V | sensitivity V | resume | exit";

    public static void Main()
    {
        Start();
        Console.WriteLine(Status());
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            Console.WriteLine(Run(line));
    }

    public static void Start()
    {
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene("Menu");
        // One frame is run so the loaded scene has had a frame before the first status reads it.
        Engine.Frame();
    }

    // Runs one command; the status line after it, or the usage line when the command is not known
    public static string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Every word after the command becomes a number, or NaN when it does not parse, so "hold W
        // 2" gives NaN, 2 and the seconds sit at index 1.
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        // A missing word is also NaN, and every comparison with NaN is false, so guards such as >=
        // 0 send such lines to the usage text.
        float Number(int i) => i < numbers.Length ? numbers[i] : float.NaN;
        bool Key(out KeyCode key) => Enum.TryParse(words.ElementAtOrDefault(1), true, out key) && key != KeyCode.None;

        SingletonHelper buttons = UnityEngine.Object.FindObjectOfType<SingletonHelper>();
        PlayerController player = PlayerController.Instance;
        bool paused = player != null && player.pauseMenu.activeInHierarchy;
        bool menu = SceneManager.GetActiveScene().name == "Menu";
        // Each button is offered only in its state: play and quit on the Menu, resume and exit
        // with the pause menu open. Play truncates, so "play 2.7" calls PlayGame(2). Sfx and music
        // need a volume above 0, while sensitivity accepts 0.
        Action button = words.FirstOrDefault() switch
        {
            "play" when menu && Number(0) >= 0 => () => buttons.PlayGame((int)Number(0)),
            "quit" when menu => () => buttons.QuitGame(),
            "sfx" when buttons != null && Number(0) > 0 => () => buttons.SetSoundEffectsVolume(Number(0)),
            "music" when buttons != null && Number(0) > 0 => () => buttons.SetMusicVolume(Number(0)),
            "sensitivity" when buttons != null && Number(0) >= 0 => () => buttons.SetMouseSensitivity(Number(0)),
            "resume" when paused => player.Resume,
            "exit" when paused => player.Exit,
            _ => null,
        };

        switch (words.FirstOrDefault())
        {
            case var _ when button != null:
                button();
                Engine.Frame();
                break;
            case "hold" when Key(out KeyCode key) && Number(1) >= 0:
                // The key stays in the held set for every frame Wait runs; "hold W 0" runs no
                // frame at all.
                Input.held.Add(key);
                Wait(Number(1));
                Input.held.Remove(key);
                break;
            case "press" when Key(out KeyCode key):
                Input.down.Add(key);
                Engine.Frame();
                break;
            // The sum is NaN when either number is missing, so "mouse 3" gives the usage line.
            case "mouse" when !float.IsNaN(Number(0) + Number(1)):
                Input.mouse = new Vector2(Number(0), Number(1));
                Engine.Frame();
                break;
            case "click":
                Input.click = true;
                Engine.Frame();
                break;
            case "wait" when Number(0) >= 0:
                Wait(Number(0));
                break;
            default:
                return Usage;
        }
        return Status();
    }

    // Runs frames while that much game time passes; while the game is paused, real time counts
    static void Wait(float seconds)
    {
        // The 1e-4 slack keeps rounding in the summed frame times from adding one more frame at
        // the end.
        for (float passed = 0; passed < seconds - 1e-4f && !Application.quitRequested;)
        {
            Engine.Frame();
            // While the game is not paused, a hit-stop sets Time.timeScale to 0, so deltaTime is 0
            // and those frames do not count toward the wait.
            passed += GameManager.Instance.gamePaused ? Time.unscaledDeltaTime : Time.deltaTime;
        }
    }

    public static string Status()
    {
        string scene = SceneManager.GetActiveScene().name;
        string status = $"t={Time.time:0.00} {scene}";
        PlayerController player = PlayerController.Instance;
        if (scene == "Game")
        {
            int hearts = player.hearts.Cast<Transform>().Count(h => h.gameObject.activeSelf);
            status += $" room={GameManager.Instance.currentRoomIndex} player={(Vector2)player.transform.position} hearts={hearts}"
                + (player.dead ? " dead" : " alive") + (GameManager.Instance.gamePaused ? " paused" : "");
            // Every Enemy under the parent of the one Room found is listed, dead or alive, so
            // enemies in sibling rooms appear too.
            foreach (Enemy e in UnityEngine.Object.FindObjectOfType<Room>().transform.parent.GetComponentsInChildren<Enemy>())
                status += $" | {e.gameObject.name} {(Vector2)e.transform.position} {(e.dead ? "dead" : "alive")}";
            if (player.resolutionText.text != "")
                status += $" | \"{player.resolutionText.text}\"";
        }
        if (Application.quitRequested)
            status += " | quit";
        status += " | sounds: " + string.Join(", ", AudioSource.played);
        AudioSource.played.Clear();
        return status;
    }
}
