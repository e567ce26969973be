/*
 * Moves a pooled projectile in a straight line and damages characters it touches. Each spawn
 * resets speed and deflection and schedules a despawn after 10 seconds; SetDirection starts the
 * movement, because a zero direction keeps it still. Live players are always hit, enemies only
 * once wasDeflected is set, and any solid collision removes it.
 */
using UnityEngine;

[RequireComponent(typeof(TargetDesirability))]
public class Projectile : MonoBehaviour, IPooledObject
{
    public int damage;
    public float baseSpeed;
    public float knockback;
    public AudioClip[] hitSounds;

    Rigidbody2D rigidbody;
    [Tooltip("Mark TargetDesirability as non-dangerous but repels in opposite direction")]
    public TargetDesirability targetDesirability;
    Vector2 direction;
    float speed;
    [System.NonSerialized] public bool wasDeflected;

    void Awake() => rigidbody = GetComponent<Rigidbody2D>();

    public void OnObjectSpawn()
    {
        targetDesirability.enabled = false;
        wasDeflected = false;
        speed = baseSpeed;
        StartCoroutine(ObjectPooling.Despawn(gameObject, 10f));
    }

    void FixedUpdate()
    {
        // A zero direction marks a stopped or despawning projectile, so it does not move.
        if (direction != Vector2.zero)
            rigidbody.MovePosition(rigidbody.position + direction * speed * Time.fixedDeltaTime);
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Looks for the Character on the collider's parent, so hit colliders must sit one level
        // below the Character's object.
        Character character = collider.transform.parent.GetComponent<Character>();
        if (character != null)
            if (!character.dead) {
                if (character is PlayerController) {
                    character.TakeDamage(damage, direction, knockback);
                    AudioManager.PlayOneShot(hitSounds[Random.Range(0, hitSounds.Length)]);

                    direction = Vector2.zero;
                    ObjectPooling.Despawn(gameObject);
                }
                else if (character is Enemy && wasDeflected) {
                    character.TakeDamage(damage, direction, knockback);
                    AudioManager.PlayOneShot(hitSounds[Random.Range(0, hitSounds.Length)]);

                    direction = Vector2.zero;
                    ObjectPooling.Despawn(gameObject);
                }
            }
    }

    /// <summary>
    /// Repeats the hit check on every physics step while overlapping, so a projectile already
    /// inside an enemy when it is deflected still hits that enemy.
    /// </summary>
    void OnTriggerStay2D(Collider2D collider) => OnTriggerEnter2D(collider); 

    void OnCollisionEnter2D(Collision2D collision)
    {
        targetDesirability.enabled = false;
        direction = Vector2.zero;
        ObjectPooling.Despawn(gameObject);
    }

    public void SetDirection(Vector2 d)
    {
        direction = d;
        transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
    }
    public void SetSpeed(float s) => speed = s;
    public void SetEnemiesWillAvoid() => targetDesirability.enabled = true;
}
