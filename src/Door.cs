/*
 * A coroutine that opens a door after an optional delay. It plays a sound, slides the door up one
 * unit in local space over openDuration, and frees the doorway partway through the move.
 */
using System.Collections;
using UnityEngine;

public class Door : MonoBehaviour
{
    public GameObject doorway;

    public AudioClip openSound;
    public float openDuration;

    public IEnumerator Open(float delay = 0)
    {
        if(delay != 0)
            yield return new WaitForSeconds(delay);

        AudioManager.PlayOneShot(openSound);

        var openedDoor = false;
        float timePassed = 0;
        while (timePassed < openDuration)
        {
            transform.localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, 1, 0), timePassed / openDuration);
            
            // Past the halfway point, disables the doorway's collider and targeting component a
            // single time, guarded by openedDoor.
            if(timePassed > openDuration * 0.5f && openedDoor == false)
            {
                openedDoor = true;
                doorway.GetComponent<BoxCollider2D>().enabled = false;
                doorway.GetComponent<TargetDesirability>().enabled = false;
            }

            timePassed += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = new Vector3(0, 1, 0);
    }
}
