/*
 * An enemy that turns to face the player each frame while alive and swings its melee weapon when
 * the player is within the weapon's reach and in line of sight. On death the weapon is hidden.
 */
using System.Collections;
using UnityEngine;

public class MeleeEnemy : Enemy
{
    public MeleeWeapon weapon;

    protected override void Update()
    {
        base.Update();
        if (!dead)
        {
            lookDirection = (PlayerController.Instance.transform.position - transform.position).normalized;
            // When the enemy is directly above or below the player, x is 0 and the last flip is
            // kept.
            if (lookDirection.x != 0)
                spriteRenderer.flipX = lookDirection.x < 0;
        }
    }

    protected override IEnumerator Attack()
    {
        yield return weapon.Swing();
    }

    protected override bool AttackConditions()
    {
        float distance = Vector2.Distance(PlayerController.Instance.transform.position, transform.position);
        return distance <= weapon.attackRadius && LineOfSight();
    }

    protected override void Die()
    {
        base.Die();
        weapon.gameObject.SetActive(false);
    }
}
