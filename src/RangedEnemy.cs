/*
 * Ranged enemy that keeps facing the player and fires its weapon as its whole attack. It only
 * attacks when a sweep toward the player, using the projectile prefab's collider shape, meets no
 * wall. On death it hides its weapon holder.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class RangedEnemy : Enemy
{
    public RangedWeapon weapon;

    protected override void Update()
    {
        base.Update();
        if (!dead)
        {
            lookDirection = (PlayerController.Instance.transform.position - transform.position).normalized;
            // When x is exactly zero, the previous flip is kept.
            if (lookDirection.x > 0)
                spriteRenderer.flipX = false;
            else if (lookDirection.x < 0)
                spriteRenderer.flipX = true;
        }
    }

    protected override IEnumerator Attack()
    {
        weapon.Fire();
        yield break;
    }

    protected override bool AttackConditions()
    {
        Vector2 heading = PlayerController.Instance.transform.position - transform.position;
        float distance = heading.magnitude;
        heading.Normalize();
        if (weapon.projectile.TryGetComponent<CircleCollider2D>(out CircleCollider2D circleCollider))
            return !Physics2D.CircleCast(transform.position, circleCollider.radius, heading, distance, wallMask);
        else if(weapon.projectile.TryGetComponent<BoxCollider2D>(out BoxCollider2D boxCollider))
            return !Physics2D.BoxCast(transform.position, boxCollider.size, Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg, heading, distance, wallMask);
        else
            return false;
    }

    protected override void Die()
    {
        base.Die();
        weapon.weaponHolder.gameObject.SetActive(false);
    }
}
