/*
 * Each test drives the game through the base class's command runner with play, wait, hold, mouse,
 * click and press commands, then reads live scene objects and singletons to check one behaviour.
 * The behaviours are starting, moving and aiming, sword hits and deflection, enemy sight and
 * attacks, death and restart, doors and exits, pausing, settings, quitting and walls. xUnit builds
 * a new instance for every test, so the base constructor restarts the engine each time. The
 * assembly turns off parallel runs, so the static state these tests read, such as
 * TargetDesirability's lists and Time.timeScale, is never shared between two tests running at
 * once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// One test a job of shared/jobs.md, numbered as there
public class JobTests : GameTest
{
    [Fact]
    public void Job01_PlayStartsAtTheFirstRoomWithTheDifficultysHealth()
    {
        // Difficulty sets the starting hearts: across these tests difficulty 0 gives 5, 1 gives 3
        // and 2 gives 1.
        Run("play 2");
        Assert.Equal(1, Hearts);
        Assert.Equal(new Vector2(2, 0), (Vector2)Player.transform.position);
        Assert.True(Manager.ambience.isPlaying && Manager.mainTheme.isPlaying && Manager.wakingUp.isPlaying);
        // The fade starts nearly opaque and must be fully clear after 2.1 seconds.
        Assert.True(Manager.fadeImage.color.a > 0.9f);
        Run("wait 2.1");
        Assert.Equal(0, Manager.fadeImage.color.a);
    }

    [Fact]
    public void Job02_KeysMoveAndTheMouseAims()
    {
        // The huge mouse y checks that the cursor is clamped at 540, and the negative x makes the
        // player face left while running right.
        Run("play 1", "wait 0.5", "mouse -300 100000", "hold D 1");
        // Starting at x 2, about 5 units are covered in the one second of holding D.
        Assert.InRange(Player.transform.position.x, 6.5f, 7.5f);
        Assert.Equal(540, Player.cursor.anchoredPosition.y);
        Assert.True(Player.lookDirection.x < 0 && Player.spriteRenderer.flipX);
        Assert.StartsWith("player_run", Player.spriteRenderer.sprite.name);
        Assert.True(Player.footsteps.volume > 0.3f);
        Assert.Equal(Player.transform.position.x, Camera.main.transform.position.x, 0.1f);
        // Once the key is released, the footsteps fall silent and the idle animation returns.
        Run("wait 0.5");
        Assert.Equal(0, Player.footsteps.volume);
        Assert.StartsWith("player_idle", Player.spriteRenderer.sprite.name);
    }

    [Fact]
    public void Job03_TheSwordHurtsAndKillsEnemiesInItsArc()
    {
        var enemy = FightAlone<MeleeEnemy>();
        for (int hits = 0; hits < 3; hits++)
        {
            // Each swing waits until the enemy is within 1.3 units and the sword's cooldown has
            // passed, so a click is never wasted.
            Assert.True(Until(() => Vector2.Distance(enemy.transform.position, Player.transform.position) < 1.3f && Player.sword.ReadyToUse()));
            AimAt(enemy.transform.position);
            Run("click");
            // A hit freezes time and offsets the camera, and 0.2 seconds later normal time
            // resumes.
            Assert.Equal(0, Time.timeScale);
            Assert.NotEqual(Vector3.zero, Camera.main.transform.localPosition);
            Run("wait 0.2");
            Assert.Equal(1, Time.timeScale);
        }
        // Three hits kill the melee enemy, which then turns grey, drops out of the danger targets
        // and hides its weapon.
        Assert.True(enemy.dead);
        Assert.Equal(new Color(0.6f, 0.6f, 0.6f), enemy.spriteRenderer.color);
        Assert.DoesNotContain(enemy.characterDesirability, TargetDesirability.dangerTargets);
        Assert.False(enemy.weapon.gameObject.activeSelf);
    }

    [Fact]
    public void Job04_TheSwordDeflectsAProjectileIntoTheEnemy()
    {
        var enemy = FightAlone<RangedEnemy>();
        enemy.moveSpeed = 0; // a target standing still, that the aim need not lead
        Projectile projectile = null;
        // The lambda assigns the projectile it finds, so the aim and deflection checks below use
        // the same object.
        Assert.True(Until(() => (projectile = Find<Projectile>()) != null && Vector2.Distance(projectile.transform.position, Player.transform.position) < 1.3f));
        AimAt(enemy.transform.position);
        Run("click");
        Assert.True(projectile.wasDeflected);
        Run("wait 0.05");
        // A deflected projectile joins the interest targets.
        Assert.Contains(projectile.targetDesirability, TargetDesirability.interestTargets);
        // A hit enemy takes the white silhouette material, so this shows that the returned shot
        // struck it.
        Assert.True(Until(() => enemy.spriteRenderer.material == ReferenceManager.whiteSilhouette, 2));
    }

    [Fact]
    public void Job05_EnemiesFollowOnceTheySeeThePlayer()
    {
        // EnterRoom does not step into the room, so the enemy stays still for a second until the
        // player walks in and it closes in by more than a unit.
        EnterRoom(1);
        var enemy = Find<MeleeEnemy>();
        Vector2 start = enemy.transform.position;
        Run("wait 1");
        Assert.Equal(start, (Vector2)enemy.transform.position);
        Run("hold D 0.4", "wait 1");
        Assert.True(Vector2.Distance(enemy.transform.position, Player.transform.position) < Vector2.Distance(start, Player.transform.position) - 1);
        // A target that comes later is weighed, and no longer once it has gone
        var shot = ObjectPooling.Spawn(Find<ObjectPooling>().pools[0].prefab, new Vector3(27, 3), Quaternion.identity).GetComponent<Projectile>();
        // The shot is spawned near the enemy and must enter the AI's private interest list within
        // 2 seconds, then leave it within 2 seconds of despawning.
        shot.SetEnemiesWillAvoid();
        Assert.True(Until(() => SeenBy(enemy.ai).Contains(shot.targetDesirability), 2));
        ObjectPooling.Despawn(shot.gameObject);
        Assert.True(Until(() => !SeenBy(enemy.ai).Contains(shot.targetDesirability), 2));
    }

    [Fact]
    public void Job06_TheRangedEnemyTelegraphsAndFiresAPooledProjectile()
    {
        var enemy = FightAlone<RangedEnemy>();
        // While the enemy telegraphs, no projectile exists yet, and one appears within a second.
        Assert.True(Until(() => enemy.attackState == EnemyAttackState.Telegraphing));
        Assert.Null(Find<Projectile>());
        Assert.True(Until(() => Find<Projectile>() != null, 1));
        Projectile projectile = Find<Projectile>();
        // A fired projectile is parented under the pool, and the enemy moves on to recovering.
        Assert.Same(Find<ObjectPooling>().transform, projectile.transform.parent);
        Assert.Equal(EnemyAttackState.Recovering, enemy.attackState);
        // The shot costs one heart, taking 5 down to 4 at difficulty 0, and its object is then
        // deactivated.
        Assert.True(Until(() => Hearts == 4, 3));
        Assert.False(projectile.gameObject.activeSelf);
    }

    [Fact]
    public void Job07_TheAxeEnemySwingsAtThePlayerInReach()
    {
        var enemy = FightAlone<MeleeEnemy>();
        // The test also accepts a heart already lost, in case the swing landed between checks.
        Assert.True(Until(() => enemy.attackState == EnemyAttackState.Attacking || Hearts < 5));
        Assert.True(Vector2.Distance(enemy.transform.position, Player.transform.position) <= enemy.weapon.attackRadius);
        Assert.True(Until(() => Hearts == 4, 1));
    }

    [Fact]
    public void Job08_HurtThenDeadThenRestartedWithR()
    {
        // Difficulty 1 starts with 3 hearts, so 2 means one hit has landed.
        FightAlone<MeleeEnemy>(1);
        Assert.True(Until(() => Hearts == 2));
        // While hurt, the master mixer's lowpass cutoff reads 200 and the projectile detector is
        // off.
        Player.master.GetFloat("Lowpass Cutoff", out float cutoff);
        Assert.Equal(200, cutoff);
        Assert.False(Player.projectileDetector.activeSelf);
        // At death the hearts, cursor and sword are gone and the restart tip shows.
        Assert.True(Until(() => Player.dead));
        Assert.Equal(0, Hearts);
        Assert.StartsWith("player_dead", Player.spriteRenderer.sprite.name);
        Assert.False(Player.cursor.gameObject.activeSelf || Player.sword.gameObject.activeSelf);
        Assert.True(Player.restartingTip.activeSelf);
        // R restarts in the current room at its entry point with the difficulty's full 3 hearts.
        Run("press R", "wait 0.05");
        Assert.False(Player.dead);
        Assert.Equal(1, Manager.currentRoomIndex);
        Assert.Equal(new Vector2(26, 0), (Vector2)Player.transform.position);
        Assert.Equal(3, Hearts);
    }

    [Fact]
    public void Job09_DoorsOpenAndExitsLeadThroughTheRooms()
    {
        // After 3.5 seconds the first door's doorway collider is enabled.
        Run("play 0", "wait 3.5");
        Assert.True(Find<Door>().doorway.GetComponent<BoxCollider2D>().enabled);
        // Walking right for 3.3 seconds reaches room index 1, whose counter shows its 2 enemies.
        Run("wait 1", "hold D 3.3");
        Assert.Equal(1, Manager.currentRoomIndex);
        Assert.Equal("Enemies remaining: 2", Manager.enemiesRemainingText.text);
        Assert.True(Manager.enemiesRemainingText.gameObject.activeSelf);
        Room room = Find<RangedEnemy>().transform.parent.GetComponent<Room>();
        foreach (Enemy enemy in room.GetComponentsInChildren<Enemy>())
            enemy.TakeDamage(3, Vector2.zero, 0);
        // Within 1.5 seconds the room counts as cleared and its exit door sits at local (0, 1, 0).
        Run("wait 1.5");
        Assert.True(room.cleared);
        Assert.Equal(new Vector3(0, 1, 0), room.exitDoor.transform.localPosition);
        // A second ChangeRoomIndex(1) hides the counter and, after 2.1 seconds, leaves the main
        // theme below 0.05 volume.
        Manager.ChangeRoomIndex(1);
        Run("wait 2.1");
        Assert.False(Manager.enemiesRemainingText.gameObject.activeSelf);
        Assert.True(Manager.mainTheme.volume < 0.05f);
    }

    [Fact]
    public void Job10_TheFinalExitSetsThePlayerFree()
    {
        // Walking out of room index 2 shows "You are free" and fades to white, and 8 seconds later
        // the Menu scene returns with music stopped.
        EnterRoom(2);
        Run("wait 1", "hold D 3.5", "wait 4");
        Assert.Equal("You are free", Player.resolutionText.text);
        Assert.Equal(Color.white, Manager.fadeImage.color);
        Run("wait 8");
        Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.False(Manager.mainTheme.isPlaying || Manager.ambience.isPlaying);
    }

    [Fact]
    public void Job11_EscapePausesAndResumes()
    {
        // Pausing stops time and audio, unlocks the cursor and shows the first pause button.
        Run("play 0", "wait 0.5", "press Escape");
        Assert.True(Manager.gamePaused && AudioListener.pause);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Player.pauseMenuMainButtonGroup.transform.GetChild(0).gameObject.activeInHierarchy);
        // Movement keys do nothing while paused, so the player stays at the start position.
        Run("hold D 1");
        Assert.Equal(new Vector2(2, 0), (Vector2)Player.transform.position);
        Run("resume");
        Assert.False(Manager.gamePaused || AudioListener.pause || Player.pauseMenu.activeSelf);
        Assert.Equal(1, Time.timeScale);
        // Escape followed by exit leaves the game for the Menu scene.
        Run("press Escape", "exit");
        Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Job12_SettingsSetTheMixerInDecibelsAndTheMouseSpeed()
    {
        // The settings are set before play starts, and the mixer values follow 20·log10: 0.5 gives
        // about -6.02 dB and 0.1 gives -20 dB.
        Run("sfx 0.5", "music 0.1", "sensitivity 0.5", "play 0", "mouse 100 0");
        AudioMixer mixer = AudioManager.Instance.masterAudioMixer;
        mixer.GetFloat("Sound Effects Volume", out float sfx);
        mixer.GetFloat("Music Volume", out float music);
        Assert.Equal(-6.02f, sfx, 0.01f);
        Assert.Equal(-20f, music, 0.01f);
        // A sensitivity of 0.5 halves the motion, so 100 becomes 50.
        Assert.Equal(50, Player.cursor.anchoredPosition.x, 0.01f);
        // Setting the mouse input and stepping one frame adds another 50, reaching 100.
        Input.mouse = new Vector2(100, 0);
        Engine.Frame(1 / 30f);
        Assert.Equal(100, Player.cursor.anchoredPosition.x, 0.01f);
    }

    [Fact]
    public void Job13_QuitButtonAndEscapeInTheMenuQuit()
    {
        Run("quit");
        Assert.True(Application.quitRequested);
        // The engine is restarted before the menu's Escape path is checked.
        Host.Start();
        Run("press Escape");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void Job14_EveryTileIsAWallThatBlocks()
    {
        Run("play 0", "wait 0.1");
        Transform walls = Find<WallManager>().transform;
        // There are 150 wall tiles, one is on the wall layer at (-0.5, -4.5), and every tile is a
        // danger target.
        Assert.Equal(150, walls.childCount);
        Assert.NotEmpty(Physics2D.OverlapCircleAll(new Vector2(-0.5f, -4.5f), 0.1f, 1 << Scenes.WallLayer));
        Assert.Equal(150, TargetDesirability.dangerTargets.Count(t => t.transform.parent == walls));
        Run("hold A 1");
        // Walking left, the player is stopped by the walls near x 0.5.
        Assert.InRange(Player.transform.position.x, 0.4f, 0.6f);
        int dangers = TargetDesirability.dangerTargets.Count;
        // Leaving and replaying must not add duplicate danger targets.
        Run("press Escape", "exit", "play 0", "wait 0.1");
        Assert.Equal(dangers, TargetDesirability.dangerTargets.Count);
    }
}
