/*
 * Resolves one sword swing by finding every collider on hitMask within attackRadius of the owner
 * and keeping those inside a cone around the owner's look direction. Projectiles in the cone are
 * turned along the look direction at 1.5 times their base speed and marked so each is deflected
 * only once. Enemies, found on the collider's parent, take one damage with knockback. Any hit then
 * applies camera shake, recoil against the look direction and a short freeze, once per swing
 * however many targets were struck.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sword : MeleeWeapon
{
    [SerializeField] private GameObject deflectEffect;
    [SerializeField] private AudioClip sword_deflect;
    [SerializeField] private AudioClip sword_kill, sword_kill2, sword_kill3;
    AudioClip lastHitSoundPlayed, lastKillSoundPlayed;

    protected override void CheckHits()
    {
        bool registeredHit = false;
        // When several targets are hit, the shake from the last one processed is used, not the
        // largest.
        float cameraShakeAmount = 0f;

        Collider2D[] colliders = Physics2D.OverlapCircleAll(owner.transform.position, attackRadius, hitMask);
        foreach (Collider2D c in colliders)
        {
            Vector2 dirOwnerToTarget = (c.transform.position - owner.transform.position).normalized;
            // The cone is centred on lookDirection, so an attackAngle of 90 accepts targets within
            // 45 degrees on either side.
            if (Vector2.Angle(owner.lookDirection, dirOwnerToTarget) < attackAngle / 2)
            {
                if (c.TryGetComponent(out Projectile p))
                {
                    if (!p.wasDeflected)
                    {
                        registeredHit = true;
                        cameraShakeAmount = 0.5f;
                        p.wasDeflected = true;
                        p.SetDirection(owner.lookDirection);
                        p.SetSpeed(p.baseSpeed * 1.5f);
                        p.SetEnemiesWillAvoid();
                        Instantiate(deflectEffect, p.transform.position, Quaternion.identity);
                        AudioManager.PlayOneShot(sword_deflect);
                    }
                }
                else if (c.transform.parent != null && c.transform.parent.TryGetComponent(out Enemy enemy))
                {
                    registeredHit = true;
                    enemy.TakeDamage(1, owner.lookDirection, knockback);
                    if (!enemy.dead) {
                        cameraShakeAmount = 0.3f;
                        AudioClip clip = enemy.meleeHitSounds[Random.Range(0, enemy.meleeHitSounds.Length)];
                        AudioManager.PlayOneShot(clip);
                        lastHitSoundPlayed = clip;
                    }
                    else {
                        cameraShakeAmount = 0.75f;

                        // Leaving out the last kill clip means that, with three different clips,
                        // the same one is never picked twice in a row; on the first kill all three
                        // are candidates.
                        List<AudioClip> list = new List<AudioClip>();
                        if (lastKillSoundPlayed != sword_kill)
                            list.Add(sword_kill);
                        if (lastKillSoundPlayed != sword_kill2)
                            list.Add(sword_kill2);
                        if (lastKillSoundPlayed != sword_kill3)
                            list.Add(sword_kill3);

                        AudioClip clip = list[Random.Range(0, list.Count)];
                        AudioManager.PlayOneShot(clip);
                        lastKillSoundPlayed = clip;
                    }
                }
            }
        }

        if (registeredHit)
        {
            CameraController.Instance.AddTrauma(cameraShakeAmount);
            owner.AddKnockback(-owner.lookDirection, recoil);
            FreezeManager.FreezeGame(0.1f);
        }
    }
}
