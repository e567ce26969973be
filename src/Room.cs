/*
 * Tracks whether a room is cleared, opens its exit door on clearing or at once in the first room,
 * fades the main theme in the last room, and counts living enemies among its children.
 */
using UnityEngine;

public class Room : MonoBehaviour
{
    [System.NonSerialized] public bool cleared;
    public bool openDoorUponClearing = true; 
    public bool showEnemiesRemainingText = true;
    public Transform spawnPoint;
    public Door exitDoor;

    void Awake()
    {
        //opens exit door upon entering first room
        if (transform.GetSiblingIndex() == 0 && GameManager.Instance.currentRoomIndex == 0)
        {
            StartCoroutine(exitDoor.Open(4f));
            // Returning here means a room that is both first and last never fades the theme.
            return;
        }

        //fade out theme on last room
        int lastIndex = transform.parent.childCount - 1;
        if (transform.GetSiblingIndex() == lastIndex && GameManager.Instance.currentRoomIndex == lastIndex)
            GameManager.Instance.StartCoroutine(AudioManager.FadeOut(GameManager.Instance.mainTheme, 2f));
    }

    public void Clear()
    {
        cleared = true;
        if (openDoorUponClearing)
            StartCoroutine(exitDoor.Open(0f));
    }

    public int EnemiesRemaining()
    {
        int count = 0;
        // Includes nested enemies but, by Unity's default, skips inactive ones.
        foreach (Enemy e in transform.GetComponentsInChildren<Enemy>())
        {
            if (!e.dead)
                count++;
        }
        return count;
    }
}
