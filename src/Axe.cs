/*
 * A melee swing that damages each player inside a cone in front of the owner and picks a hit or
 * kill sound for each one. If anything was hit, it adds camera shake and a brief freeze once for
 * the whole swing.
 */
using UnityEngine;

public class Axe : MeleeWeapon
{
    // Sounds
    [SerializeField] private AudioClip axe_kill;
    [SerializeField] private AudioClip axe_kill2;
    [SerializeField] private AudioClip axe_kill3;
    private AudioClip lastHitSoundPlayed = null;
    /// <summary>
    /// Remembers the last kill clip so the next kill can leave it out of the choice.
    /// </summary>
    private AudioClip lastKillSoundPlayed = null;


    protected override void CheckHits()
    {
        bool hitByMelee = false;
        float trauma = 0;

        foreach (var c in Physics2D.OverlapCircleAll(owner.transform.position, attackRadius, hitMask))
        {
            Vector2 hitDirection = (c.transform.position - owner.transform.position).normalized;

            // Keeps only targets within half the attack angle on either side of the look
            // direction; with attackAngle 90, that is up to 45 degrees off.
            if (Vector2.Angle(owner.lookDirection, hitDirection) < attackAngle / 2)
            {
                if (c.transform.parent && c.transform.parent.TryGetComponent(out PlayerController player))
                {
                    hitByMelee = true;
                    player.TakeDamage(1,
                        owner.lookDirection, knockback);

                    // Checked after the damage is applied, so this branch separates a surviving
                    // hit from a killing one.
                    if (!player.dead)
                    {
                        trauma = 0.3f;

                        AudioClip clip = player.meleeHitSounds[Random.Range(0, player.meleeHitSounds.Length)];
                        AudioManager.PlayOneShot(clip);
                        lastHitSoundPlayed = clip;
                    }
                    else
                    {
                        // General Kill sound
                        trauma = 0.75f;
                        
                        // Builds the candidate list without the previous kill clip, so after the
                        // first kill the pick is made from the other two.
                        var possClips = new System.Collections.Generic.List<AudioClip>();
                        if (lastKillSoundPlayed != axe_kill)
                            possClips.Add(axe_kill);
                        if (lastKillSoundPlayed != axe_kill2)
                            possClips.Add(axe_kill2);
                        if (lastKillSoundPlayed != axe_kill3)
                            possClips.Add(axe_kill3);
                            
                        AudioClip clip = possClips[Random.Range(0, possClips.Count)];
                        AudioManager.PlayOneShot(clip);
                        lastKillSoundPlayed = clip;
                    }
                }
            }
        }

        // Player feedback
        if (hitByMelee)
        {
            // trauma holds the value from the last player handled in the loop: 0.3 for a survivor
            // or 0.75 for a kill.
            CameraController.Instance.AddTrauma(trauma);
            FreezeManager.FreezeGame(0.1f);
        }
    }

    float Smootherstep(float t)
    {
        return t * t * t * (t * (t * 6 - 15) + 10);
    }
}
