/*
 * Update decides whether the enemy starts following the player and launches an attack coroutine
 * when allowed. FixedUpdate moves the rigidbody by knockback plus a step from AiMovement, but only
 * while attackState is None, so an attack freezes steering. QueueAttack steps attackState through
 * Telegraphing, Attacking and Recovering back to None. Subclasses supply Attack and
 * AttackConditions; because the default conditions return false, a plain Enemy never attacks. On
 * death its desirability components leave the shared target lists.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AiMovement))]
public class Enemy : Character
{
    protected Vector2 moveDirection = Vector2.zero;

    [System.NonSerialized] public EnemyAttackState attackState;

    public LayerMask wallMask;
    public FrameAnimator animator;

    public AudioClip[] meleeHitSounds;
    public AudioClip[] hurtSounds;

    public float attackRate;
    public float offScreenSightRange;
    public float telegraphTime;
    public float recoveryTime;
    public bool shouldAttack;
    public bool avoidsProjectiles;


    // Critical
    [System.NonSerialized] public AiMovement ai;


    // Private
    private float lastAttackTime;
    private bool followPlayer;

    protected override void Awake()
    {
        base.Awake();
        ai = GetComponent<AiMovement>();
    }

    protected virtual void Update()
    {
        // followPlayer only ever turns on here, so once the enemy is near the camera view with a
        // clear line of sight, it keeps chasing after losing sight.
        if (!followPlayer)
            followPlayer = DistanceFromCameraView() <= offScreenSightRange && LineOfSight();

        if (shouldAttack && !dead && !PlayerController.Instance.dead && followPlayer && attackState == EnemyAttackState.None && ReadyToUse(lastAttackTime, attackRate) && AttackConditions())
            StartCoroutine(QueueAttack());

        DoKnockbackRecovery();


        // Updates animation state
        if (animator != null)
            SetAnimationState();
    }

    protected virtual void FixedUpdate()
    {

        Vector2 aiMvmt = new Vector2(0, 0);

        // Lets the Ai decide if the character moves or not
        if (!dead && ai != null && attackState == EnemyAttackState.None)
        {
            if (followPlayer || ai.willWander)
            {
                // Both slots run from 0 to 4, and the time slot changes once per second. An enemy
                // wanders in three of every five seconds, offset by its seed: with aiUniqueness 3,
                // it moves when movementSkips is 3, 2 or 1 and idles at 0 and 4.
                var movementSkips = (int)(Time.time % 5);
                var aiUniqueness = (int)(ai.seed % 5);

                if (followPlayer && !PlayerController.Instance.dead)
                {
                    // Following ignores the time slots, so a chasing enemy steers on every physics
                    // step.
                    aiMvmt = ai.GetAiMovement(rigidbody.position, false);
                }
                else if (aiUniqueness == movementSkips)
                {
                    aiMvmt = ai.GetAiMovement(rigidbody.position, true);
                }
                else if (aiUniqueness % 5 == (movementSkips + 1) % 5)
                {
                    aiMvmt = ai.GetAiMovement(rigidbody.position, true);
                }
                else if (aiUniqueness % 5 == (movementSkips + 2) % 5)
                {
                    aiMvmt = ai.GetAiMovement(rigidbody.position, true);
                }
            }
        }

        // knockback is scaled by the step time here, while aiMvmt already comes back as a per-step
        // displacement.
        rigidbody.MovePosition(rigidbody.position + knockback * Time.fixedDeltaTime + aiMvmt);

        // The Ai method returns a movement multiplied by moveSpeed,
        // so it is normalized to get the move direction
        moveDirection = aiMvmt.normalized;
    }


    private IEnumerator QueueAttack()
    {
        attackState = EnemyAttackState.Telegraphing;
        // The cooldown is stamped at the start of the telegraph, so attackRate counts from the
        // windup.
        lastAttackTime = Time.time;

        yield return new WaitForSeconds(telegraphTime);

        // Dying during the telegraph cancels the attack and returns the state to None.
        if(dead)
        {
            attackState = EnemyAttackState.None;
            yield break;
        }

        attackState = EnemyAttackState.Attacking;
        // Yielding the Attack enumerator runs it as a nested coroutine, so recovery begins only
        // after it ends.
        yield return Attack();

        attackState = EnemyAttackState.Recovering;
        yield return new WaitForSeconds(recoveryTime);

        attackState = EnemyAttackState.None;
    }

    private float DistanceFromCameraView()
    {
        Vector2 cameraCenter = Camera.main.transform.position;

        // This is the distance outside the view rectangle, whose half-width is orthographicSize
        // times aspect. With size 5, aspect 2 and an enemy 13 units right of centre, distanceX is
        // 3; inside the view, both parts clamp to 0.
        float distanceX = Mathf.Max(Mathf.Abs(transform.position.x - cameraCenter.x) - Camera.main.orthographicSize * Camera.main.aspect, 0);
        float distanceY = Mathf.Max(Mathf.Abs(transform.position.y - cameraCenter.y) - Camera.main.orthographicSize, 0);
        return Mathf.Sqrt(distanceX * distanceX + distanceY * distanceY);
    }


    protected bool LineOfSight()
    {
        Vector2 toPlayer = PlayerController.Instance.transform.position - transform.position;
        float distance = toPlayer.magnitude;
        toPlayer.Normalize();
        // Any wallMask hit between the enemy and the player blocks sight.
        return !Physics2D.Raycast(transform.position, toPlayer, distance, wallMask);
    }

    public override void TakeDamage(int amount, Vector2 impactDirection, float knockbackAmount)
    {
        base.TakeDamage(amount, impactDirection, knockbackAmount);
        // The hurt sound plays only if the enemy survived the hit.
        if (!dead)
            AudioManager.PlayOneShot(hurtSounds[Random.Range(0, hurtSounds.Length)]);
    }

    protected override void Die()
    {
        base.Die();

        attackState = EnemyAttackState.None;
        spriteRenderer.color = new Color(0.6f, 0.6f, 0.6f, 1);

        // Removing these components from both static lists stops other AIs from reacting to the
        // corpse.
        TargetDesirability[] allAssociatedDesirableTargets = gameObject.GetComponents<TargetDesirability>();
        foreach(TargetDesirability desirableTarget in allAssociatedDesirableTargets)
        {
            TargetDesirability.dangerTargets.Remove(desirableTarget);
            TargetDesirability.interestTargets.Remove(desirableTarget);
        }
    }

    // Ensures that enemy has waited long enough before performing action
    // Intakes and verifies time against last use time and usage rate provided
    private bool ReadyToUse(float lastUseTime, float useRate)
    {
        // An attackRate of 0.5 means a 2 second wait; a rate of 0 makes the wait infinite.
        return Time.time - (1f / useRate) >= lastUseTime;
    }

    protected virtual void SetAnimationState()
    {
        // Dead is checked first, so a dead enemy with leftover movement still shows Dead.
        if (dead)
            animator.SetAnimationState("Dead", false);
        else if (moveDirection == Vector2.zero)
            animator.SetAnimationState("Idle", false);
        else
            animator.SetAnimationState("Run", false);
    }

    protected virtual IEnumerator Attack()
    {
        yield break;
    }

    // Weather or not the chosen enemy can currently attack (in range / view etc)
    //
    // Default is false to avoid issues since most enemies should not attack. 
    protected virtual bool AttackConditions()
    {
        return false;
    }
}
