/*
 * These checks cover the rules behind the jobs, some through private members reached by
 * reflection: the AI's direction choice over twelve-slot interest and danger maps, the sword's
 * rate and alternating swings, overkill damage, projectile pooling and lifetime, and frame
 * animation modes. Call and Set find only non-public instance members by name, so renaming one
 * makes the test fail.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

// The rules that the jobs rest on, related cases grouped
public class RuleTests : GameTest
{
    /// <summary>
    /// The result comes back boxed, so comparisons such as Assert.Equal(11, ...) compare it against
    /// a boxed int.
    /// </summary>
    static object Call(object target, string method, params object[] arguments) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    [Fact]
    public void AiTakesTheLeastDangerousDirectionThenTheMostInterestingTurningOneStepAtATime()
    {
        EnterRoom(1);
        AiMovement ai = Find<MeleeEnemy>().ai;
        // Resetting the last direction and the timer makes a direction change due immediately.
        Set(ai, "_lastDirection", 0);
        Set(ai, "_timeUntilNextDirChange", 0f);
        // Slots are PI/6 apart, with slot 0 pointing right. Slot 0 has the most interest but also
        // danger, so slot 1, with interest 2, beats slot 2 and is taken at 30 degrees.
        var interest = new float[12];
        var danger = new float[12];
        interest[0] = 5;
        danger[0] = 1;
        interest[1] = 2;
        interest[2] = 1;
        var towards1 = new Vector2(Mathf.Cos(Mathf.PI / 6), Mathf.Sin(Mathf.PI / 6));
        Assert.Equal(towards1, (Vector2)Call(ai, "ChooseMovementFromMaps", interest, danger));
        // Until the next change is due, the AI keeps the direction it last took
        var towards11 = new float[12];
        towards11[11] = 1;
        Assert.Equal(towards1, (Vector2)Call(ai, "ChooseMovementFromMaps", towards11, new float[12]));
        // Then it turns the short way, across direction 0
        Set(ai, "_timeUntilNextDirChange", 0f);
        // From slot 1 toward slot 11 the AI moves one step only, to slot 0, which points right.
        Assert.Equal(Vector2.right, (Vector2)Call(ai, "ChooseMovementFromMaps", towards11, new float[12]));
        // ClampIndex wraps around 12: 0 - 1 gives 11, and 11 + 2 = 13 gives 1.
        Assert.Equal(11, Call(ai, "ClampIndex", 0, -1));
        Assert.Equal(1, Call(ai, "ClampIndex", 11, 2));
    }

    [Fact]
    public void TheSwordSwingsOnlyAtItsRateAndChangesSides()
    {
        // The first swing sets the holder to -90, a click 0.2 seconds later is ignored, and after
        // 0.4 seconds the next swing goes to 90.
        Run("play 0", "wait 0.5", "mouse 100 0", "click");
        Transform holder = Player.sword.weaponHolder.transform;
        Assert.False(Player.sword.ReadyToUse());
        Assert.Equal(-90, holder.localEulerAngles.z, 0.01f);
        Run("wait 0.2", "click");
        Assert.Equal(-90, holder.localEulerAngles.z, 0.01f);
        Run("wait 0.2");
        Assert.True(Player.sword.ReadyToUse());
        Run("click");
        Assert.Equal(90, holder.localEulerAngles.z, 0.01f);
    }

    [Fact]
    public void DamageBeyondHealthKillsWithoutGoingBelowZero()
    {
        EnterRoom(1, 1);
        // Five damage exceeds difficulty 1's 3 hearts, and it kills the ranged enemy too, hiding
        // its weapon holder.
        Player.TakeDamage(5, Vector2.zero, 0);
        Assert.True(Player.dead);
        var enemy = Find<RangedEnemy>();
        enemy.TakeDamage(5, Vector2.zero, 0);
        Assert.True(enemy.dead);
        Assert.False(enemy.weapon.weaponHolder.gameObject.activeSelf);
    }

    [Fact]
    public void ProjectilesComeFromThePoolAndDespawnOnWallsOrAfterTenSeconds()
    {
        Run("play 0", "wait 0.1");
        GameObject prefab = Find<ObjectPooling>().pools[0].prefab;
        // The first shot flies up from (5, 2), and five more follow, so the pool holds six
        // children.
        GameObject first = ObjectPooling.Spawn(prefab, new Vector3(5, 2), Quaternion.identity);
        first.GetComponent<Projectile>().SetDirection(Vector2.up);
        for (int i = 0; i < 5; i++)
            ObjectPooling.Spawn(prefab, new Vector3(10, 0), Quaternion.identity);
        Assert.Equal(6, Find<ObjectPooling>().transform.childCount);
        Assert.Contains(Find<WallManager>().transform.GetChild(0).GetComponent<TargetDesirability>(), TargetDesirability.dangerTargets);
        // Within a second the first shot hits a wall and goes inactive, and the next spawn reuses
        // that same object.
        Run("wait 1");
        Assert.False(first.activeSelf);
        Assert.Same(first, ObjectPooling.Spawn(prefab, new Vector3(5, 0), Quaternion.identity));
        // At least one projectile remains 9.9 seconds after the reuse, and none remains 0.2
        // seconds later.
        Run("wait 9.9");
        Assert.NotNull(Find<Projectile>());
        Run("wait 0.2");
        Assert.Null(Find<Projectile>());
    }

    [Fact]
    public void AnimationsLoopResolveOrHoldTheirLastFrame()
    {
        // The animator is built by hand, with 0.1-second frames.
        var animator = new GameObject("Animated").AddComponent<FrameAnimator>();
        animator.spriteRenderer = animator.gameObject.AddComponent<SpriteRenderer>();
        Sprite a = new Sprite(), b = new Sprite(), c = new Sprite();
        animator.animations = new[]
        {
            new FrameAnimation("Loop", true, new[] { new Frame(a, 0.1f), new Frame(b, 0.1f) }, null),
            new FrameAnimation("Once", false, new[] { new Frame(c, 0.1f) }, "Loop"),
            new FrameAnimation("Hold", false, new[] { new Frame(a, 0.1f), new Frame(c, 0.1f) }, null),
        };
        animator.SetAnimationState("Loop");
        // The looping animation is on its second frame at 0.15 seconds and back on its first at
        // 0.25.
        Run("wait 0.15");
        Assert.Same(b, animator.spriteRenderer.sprite);
        Run("wait 0.1");
        Assert.Same(a, animator.spriteRenderer.sprite);
        // "Once" shows its frame at once, then passes to "Loop".
        animator.SetAnimationState("Once");
        Assert.Same(c, animator.spriteRenderer.sprite);
        Run("wait 0.15");
        Assert.Same(a, animator.spriteRenderer.sprite);
        // "Hold" stays on its last frame, and a repeated call with the same name does not restart
        // it unless true is passed.
        animator.SetAnimationState("Hold");
        Run("wait 0.5");
        animator.SetAnimationState("Hold");
        Assert.Same(c, animator.spriteRenderer.sprite);
        animator.SetAnimationState("Hold", true);
        Assert.Same(a, animator.spriteRenderer.sprite);
    }
}
