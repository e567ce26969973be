/*
 * Base for moving, damageable actors. It caches its physics and targeting components, tracks
 * health and a decaying knockback vector, and on damage either plays a hit flash with shake and
 * freeze, or a death flash followed by Die.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(TargetDesirability))]
public class Character : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public GameObject projectileDetector;
    public int baseHealth;
    public float moveSpeed;


    // Components
    [System.NonSerialized] public Rigidbody2D rigidbody;
    [System.NonSerialized] public TargetDesirability characterDesirability;


    protected const float knockbackRecoveryRate = 30;
    protected Vector2 wishdir;
    protected Vector2 knockback;
    [System.NonSerialized] public Vector2 lookDirection;
    protected int health;
    [System.NonSerialized] public bool dead;


    protected virtual void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        characterDesirability = GetComponent<TargetDesirability>();
        health = baseHealth;
    }

    public void AddKnockback(Vector2 direction, float amount)
    {
        // Adds the push, then rescales the sum to the larger of the new amount and the old
        // magnitude. For example, (3,0) plus (0,1)*2 gives (3,2), which is scaled back to length
        // 3.
        float maxMagnitude = Mathf.Max(amount, knockback.magnitude);
        knockback += direction * amount;
        knockback = knockback.normalized * maxMagnitude;
    }

    protected void DoKnockbackRecovery()
    {
        // The lerp factor is 30 times the frame time. At 60 fps this halves knockback on each
        // call, and at 30 fps or slower the factor clamps to 1 and clears it.
        knockback = Vector2.Lerp(knockback, Vector2.zero, knockbackRecoveryRate * Time.deltaTime);
    }

    public void SetHealth(int value)
    {
        health = value;
    }

    public virtual void TakeDamage(int amount, Vector2 impactDirection, float knockbackAmount)
    {
        health -= amount;
        // Clamped so health stays at zero or above and the health == 0 check below also catches
        // overkill.
        if (health < 0)
            health = 0;
        AddKnockback(impactDirection, knockbackAmount);

        if (health == 0)
        {
            StartCoroutine(DeathEffect());
            Die();
        }
        else
            StartCoroutine(DamageTakenEffect());
    }

    protected virtual void Die()
    {
        dead = true;
        projectileDetector.SetActive(false);
    }

    public virtual IEnumerator DamageTakenEffect()
    {
        // Swaps to a white silhouette material for 0.2 seconds, then restores the default sprite
        // material.
        spriteRenderer.material = ReferenceManager.whiteSilhouette;
        CameraController.Instance.AddTrauma(0.4f);
        FreezeManager.FreezeGame(0.1f);
        yield return new WaitForSeconds(0.2f);
        spriteRenderer.material = ReferenceManager.spritesDefault;
    }

    public virtual IEnumerator DeathEffect()
    {
        spriteRenderer.material = ReferenceManager.redSilhouette;
        yield return new WaitForSeconds(0.2f);
        spriteRenderer.material = ReferenceManager.spritesDefault;
    }
}
