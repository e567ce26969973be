using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a fresh engine with the example's Menu loaded, and plays through the example's commands
public abstract class GameTest
{
    /// <summary>
    /// Every test gets its own engine, so no state carries over from the test before
    /// </summary>
    protected GameTest() => Host.Start();

    protected static string Run(params string[] commands)
    {
        // Stays null when no commands are given; otherwise it holds the status of the last command
        // only
        string status = null;
        foreach (string command in commands)
            status = Host.Run(command);
        return status;
    }

    protected static PlayerController Player => PlayerController.Instance;
    protected static GameManager Manager => GameManager.Instance;
    /// <summary>
    /// Counts only the heart icons that are active, so hidden ones are lost health
    /// </summary>
    protected static int Hearts => Player.hearts.Cast<Transform>().Count(h => h.gameObject.activeSelf);
    // The interest targets that the AI weighs, those within its reach
    protected static List<TargetDesirability> SeenBy(AiMovement ai) =>
        (List<TargetDesirability>)typeof(AiMovement).GetField("_personalInterest", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ai);
    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    // Plays on until the condition holds, for at most that many seconds of game time
    protected static bool Until(Func<bool> condition, float seconds = 10)
    {
        // Steps of 0.02 s, so 10 seconds is at most 500 waits; the condition is checked once more
        // after the loop so that the last step counts
        for (float t = 0; t < seconds && !condition(); t += 0.02f)
            Run("wait 0.02");
        return condition();
    }

    protected static void EnterRoom(int index, int difficulty = 0)
    {
        Run($"play {difficulty}");
        Manager.ChangeRoomIndex(index);
        Run("wait 0.05");
    }

    // The fight room with only this enemy left in it, stepped into so that it sees the player
    protected static T FightAlone<T>(int difficulty = 0) where T : Enemy
    {
        EnterRoom(1, difficulty);
        // Only enemies of other types are turned off; Find returns one T, and any other T in the
        // room stays active
        foreach (Enemy other in Find<T>().transform.parent.GetComponentsInChildren<Enemy>().Where(e => !(e is T)))
            other.gameObject.SetActive(false);
        Run("hold D 0.4");
        return Find<T>();
    }

    // Moves the mouse so that the cursor points at the target
    protected static void AimAt(Vector2 target)
    {
        // Turns the world offset from the camera into screen pixels, then takes off where the
        // cursor already is. For example, a screen 1080 high with size 5 gives 108 pixels a unit
        Vector2 move = (target - (Vector2)Camera.main.transform.position) * (Screen.height / 2f / Camera.main.orthographicSize) - Player.cursor.anchoredPosition;
        // Invariant, so the numbers keep a decimal point whatever the culture
        Run(FormattableString.Invariant($"mouse {move.x} {move.y}"));
    }
}
