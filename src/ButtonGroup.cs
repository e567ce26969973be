/*
 * Shows or hides a group of buttons by switching every direct child of this object on or off
 * together.
 */
using UnityEngine;

public class ButtonGroup : MonoBehaviour
{
    public void OpenGroup() => SetButtonsActive(true);
    public void CloseGroup() => SetButtonsActive(false);

    void SetButtonsActive(bool active)
    {
        foreach (Transform button in transform)
            button.gameObject.SetActive(active);
    }
}
