/*
 * Builds the Menu and Game scenes in code: Register creates the shared master mixer and gives both
 * builders to Engine.AddScene, and each builder runs when its scene loads, making objects with
 * Make and filling component fields directly or, for private ones, by name through Set. Game
 * builds in a needed order: managers and the pooled projectile prefab first, then the player,
 * camera and wall tilemap, then three rooms that draw their walls into that tilemap, and last two
 * enemies placed in the middle room. The layer constants tie the colliders to the hit masks made
 * from them. Register must run before either scene loads.
 */
using System;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

// The Menu and Game scenes, built in code with the values a scene would hold. Art and sounds are
// blank placeholders with names.
public static class Scenes
{
    /// <summary>
    /// Masks shift these numbers into bits: 1 &lt;&lt; HitboxLayer is 128, 1 &lt;&lt; WallLayer is
    /// 64, and the sword's hitbox-plus-projectile mask is 128 + 256 = 384.
    /// </summary>
    public const int WallLayer = 6, HitboxLayer = 7, ProjectileLayer = 8;
    /// <summary>
    /// Set by Register and shared across scenes: Menu gives it to the AudioManager and Player gives
    /// it to the player.
    /// </summary>
    static AudioMixer master;

    public static void Register()
    {
        master = new AudioMixer { name = "Master" };
        Engine.AddScene("Menu", Menu);
        Engine.AddScene("Game", Game);
    }

    /// <summary>
    /// x and y are set as localPosition after parenting, so they are relative to parent; e.g.
    /// Make("Heart", hearts, 80, 0) lands 80 units right of the Hearts object.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, params Type[] types)
    {
        var o = new GameObject(name, types);
        o.transform.parent = parent;
        o.transform.localPosition = new Vector3(x, y);
        return o;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };
    static AudioClip[] Clips(string name) => new[] { Clip(name) };

    /// <summary>
    /// The source gets a new clip of that name; volume defaults to 1, and the player's footsteps
    /// pass 0.
    /// </summary>
    static AudioSource Source(GameObject o, string clip, float volume = 1)
    {
        var source = o.AddComponent<AudioSource>();
        source.clip = Clip(clip);
        source.volume = volume;
        return source;
    }

    // A private field that the scene would set
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static void Menu()
    {
        // The canvas and the three audio sources hang on the GameManager's object; the canvas at
        // 960, 540 is the centre of a 1920 by 1080 screen.
        var gameManager = Make("GameManager").AddComponent<GameManager>();
        gameManager.healthPerDifficulty = new[] { 5, 3, 1 };
        gameManager.mouseSensitivity = 1;
        Transform canvas = Make("Canvas", gameManager.transform, 960, 540, typeof(RectTransform)).transform;
        gameManager.fadeImage = Make("Fade", canvas, 0, 0, typeof(RectTransform)).AddComponent<Image>();
        gameManager.enemiesRemainingText = Make("Enemies remaining", canvas, 0, 480, typeof(RectTransform)).AddComponent<Text>();
        gameManager.ambience = Source(gameManager.gameObject, "ambience");
        gameManager.wakingUp = Source(gameManager.gameObject, "waking_up");
        gameManager.mainTheme = Source(gameManager.gameObject, "main_theme");

        var audioManager = Make("AudioManager").AddComponent<AudioManager>();
        audioManager.audioSource = audioManager.gameObject.AddComponent<AudioSource>();
        audioManager.masterAudioMixer = master;

        Make("Menu buttons").AddComponent<SingletonHelper>();
        Make("Quit").AddComponent<QuitGame>();
    }

    static void Game()
    {
        var references = Make("ReferenceManager").AddComponent<ReferenceManager>();
        // Private fields, found by name with Instance | NonPublic; a name with no such field makes
        // GetField return null and the SetValue call throw a NullReferenceException.
        Set(references, "_spritesDefault", new Material { name = "Sprites-Default" });
        Set(references, "_whiteSilhouette", new Material { name = "White silhouette" });
        Set(references, "_redSilhouette", new Material { name = "Red silhouette" });
        Make("FreezeManager").AddComponent<FreezeManager>();
        // The prefab is made before the pool entry that needs it; with size 5, the pool's Awake
        // starts with five inactive clones.
        GameObject projectile = ProjectilePrefab();
        Make("ObjectPooling").AddComponent<ObjectPooling>().pools = new[] { new ObjectPooling.Pool { prefab = projectile, size = 5 } };

        PlayerController player = Player();
        Camera();
        Walls(out Tilemap tilemap);
        Transform rooms = Make("Rooms").transform;
        for (int i = 0; i < 3; i++)
            Room(rooms, i, tilemap);

        // Rooms are added in index order, so child 1 is Room 1, the middle room at x 24.
        Transform fightRoom = rooms.GetChild(1);
        // Local (12, 2.5) in Room 1 is world (36, 2.5); its playerAversionDistance of 4 compares
        // with 0.8 for the axe enemy.
        var ranged = Enemy<RangedEnemy>(fightRoom, 12, 2.5f, 4);
        // Holder returns the child Weapon object, so its WeaponHolder is on the parent.
        GameObject gun = Holder(ranged, 0);
        ranged.weapon = gun.AddComponent<RangedWeapon>();
        ranged.weapon.projectile = projectile;
        ranged.weapon.weaponHolder = gun.transform.parent.GetComponent<WeaponHolder>();
        ranged.avoidsProjectiles = true;
        ranged.attackRate = 0.5f;

        var axeEnemy = Enemy<MeleeEnemy>(fightRoom, 12, -2.5f, 0.8f);
        var axe = Holder(axeEnemy, 60).AddComponent<Axe>();
        // The axe hits only the hitbox layer (mask 128) within 1.3, at rate 1; Melee reads the
        // holder through the weapon's parent, so the axe must already sit on the Weapon child.
        Melee(axe, axeEnemy, 1.3f, 1 << HitboxLayer, 1);
        Set(axe, "axe_kill", Clip("axe_kill"));
        Set(axe, "axe_kill2", Clip("axe_kill2"));
        Set(axe, "axe_kill3", Clip("axe_kill3"));
        axeEnemy.weapon = axe;
        axeEnemy.attackRate = 1;
    }

    static GameObject ProjectilePrefab()
    {
        GameObject projectilePrefab = Engine.Asset(new GameObject("Projectile"));
        projectilePrefab.layer = ProjectileLayer;
        var projectile = projectilePrefab.AddComponent<Projectile>();
        projectilePrefab.AddComponent<Rigidbody2D>();
        projectilePrefab.AddComponent<CircleCollider2D>().radius = 0.2f;
        projectile.damage = 1;
        projectile.baseSpeed = 4;
        projectile.knockback = 5;
        projectile.hitSounds = Clips("projectile_hit");
        // Nothing here adds a TargetDesirability, so this relies on one having arrived with an
        // earlier AddComponent; with none, the next line throws a NullReferenceException.
        projectile.targetDesirability = projectilePrefab.GetComponent<TargetDesirability>();
        projectile.targetDesirability.isProjectile = true;
        projectile.targetDesirability.repelOppositeDirection = true;
        return projectilePrefab;
    }

    // Solid body, sprite, animations and a projectile detector: what the player and the enemies share
    static void Body(Character character, string sprites)
    {
        GameObject o = character.gameObject;
        // The body collider has radius 0.4; the trigger detector below, on the hitbox layer, has
        // 0.45, reaching 0.05 beyond it.
        o.AddComponent<CircleCollider2D>().radius = 0.4f;
        character.spriteRenderer = o.AddComponent<SpriteRenderer>();
        character.projectileDetector = Make("Projectile detector", o.transform);
        character.projectileDetector.layer = HitboxLayer;
        var detector = character.projectileDetector.AddComponent<CircleCollider2D>();
        detector.radius = 0.45f;
        detector.isTrigger = true;

        var animator = o.AddComponent<FrameAnimator>();
        animator.spriteRenderer = character.spriteRenderer;
        // Sprite names join prefix and frame, e.g. player_idle0 or RangedEnemy_run2; at 0.15 s a
        // frame, Idle's two frames take 0.3 s and Run's three take 0.45 s.
        Frame Frame(string name) => new Frame(new Sprite { name = sprites + "_" + name }, 0.15f);
        animator.animations = new[]
        {
            new FrameAnimation("Idle", true, new[] { Frame("idle0"), Frame("idle1") }, null),
            new FrameAnimation("Run", true, new[] { Frame("run0"), Frame("run1"), Frame("run2") }, null),
            new FrameAnimation("Dead", false, new[] { Frame("dead0"), Frame("dead1") }, null),
        };
        // Each concrete type has its own animator field; a Character that is neither a
        // PlayerController nor an Enemy makes the cast throw InvalidCastException.
        if (character is PlayerController player)
            player.animator = animator;
        else
            ((Enemy)character).animator = animator;
    }

    static GameObject Holder(Character owner, float restingAngle)
    {
        // The holder turns restingAngle degrees about z and parents the returned Weapon child,
        // where callers put the weapon component.
        GameObject holder = Make("WeaponHolder", owner.transform);
        holder.AddComponent<WeaponHolder>().owner = owner;
        holder.transform.localEulerAngles = new Vector3(0, 0, restingAngle);
        return Make("Weapon", holder.transform);
    }

    /// <summary>
    /// Must be called once the weapon sits on a Holder's Weapon child: restingAngle is read back
    /// from the holder's rotation, 90 for the sword and 60 for the axe. Attack angle 120, knockback
    /// 8 and recoil 3 are common to both weapons.
    /// </summary>
    static void Melee(MeleeWeapon weapon, Character owner, float radius, int hitMask, float rate)
    {
        weapon.owner = owner;
        weapon.weaponHolder = weapon.transform.parent.GetComponent<WeaponHolder>();
        weapon.restingAngle = weapon.transform.parent.localEulerAngles.z;
        weapon.attackRadius = radius;
        weapon.attackAngle = 120;
        weapon.hitMask = hitMask;
        weapon.knockback = 8;
        weapon.recoil = 3;
        weapon.attackRate = rate;
    }

    static PlayerController Player()
    {
        // The player has its own root canvas; five hearts sit 40 units apart, at x 0 to 160, under
        // a Hearts group 900 left of and 500 above the canvas centre.
        Transform canvas = Make("Canvas", null, 960, 540, typeof(RectTransform)).transform;
        Transform hearts = Make("Hearts", canvas, -900, 500, typeof(RectTransform)).transform;
        for (int i = 0; i < 5; i++)
            Make("Heart", hearts, i * 40, 0, typeof(RectTransform));
        GameObject pauseMenu = Make("Pause menu", canvas, 0, 0, typeof(RectTransform));
        pauseMenu.AddComponent<SingletonHelper>();

        var player = Make("Player").AddComponent<PlayerController>();
        Body(player, "player");
        player.moveSpeed = 5;
        // As with the projectile, TargetDesirability is fetched, not added; the player's range of
        // 30 compares with 1.5 for walls, doorways and enemies.
        player.GetComponent<TargetDesirability>().isPlayerDesirability = true;
        player.GetComponent<TargetDesirability>().rangeOfInfluence = 30;
        player.cursor = (RectTransform)Make("Cursor", canvas, 0, 0, typeof(RectTransform)).transform;
        player.hearts = (RectTransform)hearts;
        player.heartPop = Make("Heart pop", canvas, 0, 0, typeof(RectTransform), typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        player.pauseMenu = pauseMenu;
        player.pauseMenuMainButtonGroup = ButtonGroup(pauseMenu, "Resume", "Settings", "Exit");
        player.pauseMenuSettingsButtonGroup = ButtonGroup(pauseMenu, "Sound effects", "Music", "Mouse sensitivity", "Back");
        player.restartingTip = Make("Restarting tip: press R", canvas, 0, -300, typeof(RectTransform));
        player.restartingTip.SetActive(false);
        player.resolutionText = Make("Resolution", canvas, 0, 0, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        player.volume = Make("Post-process volume").AddComponent<PostProcessVolume>();
        player.volume.profile = new PostProcessProfile();
        player.volume.profile.settings.Add(new DepthOfField());
        player.master = master;
        player.footsteps = Source(player.gameObject, "footsteps", 0);
        player.hurtSounds = Clips("player_hurt");
        player.death = Clip("player_death");
        player.meleeHitSounds = Clips("player_hit");
        player.iFramesDuration = 1;
        player.lowpassHoldDuration = 0.5f;
        player.lowpassFadeDuration = 1;

        var sword = Holder(player, 90).AddComponent<Sword>();
        // The sword's mask takes both hitboxes and projectiles (384), with radius 1.5 and rate 3,
        // against the axe's 1.3 and 1.
        Melee(sword, player, 1.5f, 1 << HitboxLayer | 1 << ProjectileLayer, 3);
        Set(sword, "deflectEffect", Engine.Asset(new GameObject("Deflect effect", typeof(ParticleSystem))));
        Set(sword, "sword_deflect", Clip("sword_deflect"));
        Set(sword, "sword_kill", Clip("sword_kill"));
        Set(sword, "sword_kill2", Clip("sword_kill2"));
        Set(sword, "sword_kill3", Clip("sword_kill3"));
        player.sword = sword;
        return player;
    }

    static ButtonGroup ButtonGroup(GameObject menu, params string[] buttons)
    {
        GameObject group = Make("Buttons", menu.transform, 0, 0, typeof(RectTransform));
        foreach (string button in buttons)
            Make(button, group.transform, 0, 0, typeof(RectTransform));
        return group.AddComponent<ButtonGroup>();
    }

    static void Camera()
    {
        // The virtual camera follows this target, which the controller also holds; the Main Camera
        // below is a child of the virtual camera, tagged so that Camera.main finds it.
        Transform target = Make("Camera target").transform;
        var virtualCamera = Make("Virtual camera").AddComponent<CinemachineVirtualCamera>();
        virtualCamera.Follow = target;
        GameObject main = Make("Main Camera", virtualCamera.transform);
        main.tag = "MainCamera";
        main.AddComponent<Camera>().orthographicSize = 5;
        var controller = main.AddComponent<CameraController>();
        controller.virtualCamera = virtualCamera;
        controller.cameraTarget = target;
        controller.maxXShake = controller.maxYShake = 0.5f;
        controller.maxRotationalShake = 5;
        controller.shakeSpeed = 20;
        controller.traumaLossSpeed = 1.5f;
    }

    static void Danger(GameObject o, float range)
    {
        var danger = o.AddComponent<TargetDesirability>();
        danger.isDangerous = true;
        danger.rangeOfInfluence = range;
    }

    static void Walls(out Tilemap tilemap)
    {
        GameObject walls = Make("Walls");
        tilemap = walls.AddComponent<Tilemap>();
        GameObject wall = Engine.Asset(new GameObject("Wall", typeof(BoxCollider2D)));
        wall.layer = WallLayer;
        Danger(wall, 1.5f);
        walls.AddComponent<WallManager>().prefab = wall;
    }

    // A room 16 by 8 with walls around it, an exit door in the right wall and the exit beyond it
    static void Room(Transform rooms, int index, Tilemap walls)
    {
        // Rooms sit 24 units apart, at x 0, 24 and 48; each is 18 columns wide with its walls, so
        // 6 columns lie between rooms.
        int x0 = index * 24;
        var room = Make("Room " + index, rooms, x0, 0).AddComponent<Room>();
        room.spawnPoint = Make("Spawn point", room.transform, 2, 0).transform;
        // Room 0 is the only room whose door is not set to open on clearing; only Room 1, which
        // holds the enemies, shows the enemies remaining text.
        room.openDoorUponClearing = index > 0;
        room.showEnemiesRemainingText = index == 1;

        // The frame at x 16.5 sits in wall column 16, where the tile loop leaves cells y -1 and 0
        // open; the doorway's 1 by 2 box on the wall layer fills that gap.
        GameObject doorFrame = Make("Door frame", room.transform, 16.5f, 0);
        room.exitDoor = Make("Door", doorFrame.transform).AddComponent<Door>();
        room.exitDoor.openSound = Clip("door_open");
        room.exitDoor.openDuration = 1;
        room.exitDoor.doorway = Make("Doorway", doorFrame.transform);
        room.exitDoor.doorway.layer = WallLayer;
        room.exitDoor.doorway.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
        Danger(room.exitDoor.doorway, 1.5f);

        // A trigger 20 tall at x 19, beyond the right wall; the last room, index 2, is tagged
        // Final Exit and the others Exit.
        GameObject exit = Make("Exit", room.transform, 19, 0);
        exit.tag = index == 2 ? "Final Exit" : "Exit";
        var trigger = exit.AddComponent<BoxCollider2D>();
        trigger.size = new Vector2(1, 20);
        trigger.isTrigger = true;

        // One tile serves every cell. The loop spans x -1 to 16 and y -5 to 4, 18 by 10 cells, and
        // sets only the 52 border cells minus the two door cells, so 50 tiles enclose the 16 by 8
        // interior, x 0 to 15 and y -4 to 3.
        var tile = new Tile();
        for (int x = -1; x <= 16; x++)
            for (int y = -5; y <= 4; y++)
                if ((x == -1 || x == 16 || y == -5 || y == 4) && !(x == 16 && (y == -1 || y == 0)))
                    walls.SetTile(new Vector3Int(x0 + x, y, 0), tile);
    }

    static T Enemy<T>(Transform room, float x, float y, float playerAversionDistance) where T : Enemy
    {
        // The type name is both the object name and the sprite prefix.
        var enemy = Make(typeof(T).Name, room, x, y).AddComponent<T>();
        Body(enemy, typeof(T).Name);
        // TargetDesirability and AiMovement are fetched, not added; they must already be there
        // after AddComponent<T> and Body, or these lines throw.
        enemy.GetComponent<TargetDesirability>().isDangerous = true;
        enemy.GetComponent<TargetDesirability>().rangeOfInfluence = 1.5f;
        enemy.GetComponent<AiMovement>().playerAversionDistance = playerAversionDistance;
        enemy.GetComponent<AiMovement>().frameGapPerMovement = 5;
        enemy.baseHealth = 3;
        enemy.moveSpeed = 2.5f;
        enemy.wallMask = 1 << WallLayer;
        enemy.meleeHitSounds = Clips("enemy_hit");
        enemy.hurtSounds = Clips("enemy_hurt");
        enemy.offScreenSightRange = 0.5f;
        enemy.telegraphTime = 0.5f;
        enemy.recoveryTime = 0.5f;
        enemy.shouldAttack = true;
        return enemy;
    }
}
