/*
 * Each frame, rotates to the owner's look direction plus the starting z rotation; for example,
 * looking down (-90) with an offset of 45 gives -45.
 */
using UnityEngine;

public class WeaponHolder : MonoBehaviour
{
    public Character owner;
    float angleOffset;

    void Awake() => angleOffset = transform.localEulerAngles.z;

    void Update()
    {
        float angle = Mathf.Atan2(owner.lookDirection.y, owner.lookDirection.x) * Mathf.Rad2Deg;
        transform.localRotation = Quaternion.Euler(0, 0, angle + angleOffset);
    }

    public void SetAngleOffset(float angle) => angleOffset = angle;
}
