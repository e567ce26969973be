/*
 * Fires one pooled projectile from this weapon's position and rotation, aimed along its owner's
 * look direction.
 */
using UnityEngine;

public class RangedWeapon : MonoBehaviour
{
    public GameObject projectile;
    public WeaponHolder weaponHolder;

    public void Fire()
    {
        GameObject spawned = ObjectPooling.Spawn(projectile, transform.position, transform.rotation);
        spawned.GetComponent<Projectile>().SetDirection(weaponHolder.owner.lookDirection);
    }
}
