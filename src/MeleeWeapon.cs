/*
 * Base for melee weapons. Swing records the time, flips the resting angle to the other side
 * through the WeaponHolder and calls the subclass's CheckHits. ReadyToUse lets callers limit
 * swings to attackRate per second.
 */
using System.Collections;
using UnityEngine;

public abstract class MeleeWeapon : MonoBehaviour
{
    public Character owner;
    public WeaponHolder weaponHolder;
    public float attackRadius;
    public float attackAngle;
    public LayerMask hitMask;
    public float knockback;
    public float recoil;
    [Tooltip("Swings per second")]
    public float attackRate;
    [Tooltip("Angle from the look direction that the weapon rests at, on alternating sides")]
    public float restingAngle;

    private float lastSwingTime = float.NegativeInfinity;

    protected abstract void CheckHits();

    /// <summary>
    /// With attackRate 2, a swing at t=1.0 allows the next one at t=1.5; the starting negative
    /// infinity makes the first swing ready at once.
    /// </summary>
    public bool ReadyToUse() => Time.time - (1f / attackRate) >= lastSwingTime;

    public IEnumerator Swing()
    {
        lastSwingTime = Time.time;

        // The weapon is swung over to the other side
        restingAngle = -restingAngle;
        weaponHolder.SetAngleOffset(restingAngle);

        CheckHits();
        yield break;
    }
}
