using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Make;
using MinionRegion = GenericSpawner<NonPlayerObjectSpawningCustomData>.SpawnRegion<NonPlayerObjectSpawningCustomData>;
using MinionWeight = GenericSpawner<NonPlayerObjectSpawningCustomData>.WeightedSpawnable<NonPlayerObjectSpawningCustomData>;
using PowerUpRegion = GenericSpawner<PowerUpData>.SpawnRegion<PowerUpData>;

/// <summary>
/// The arena's assets: bullet sprites per type and planet, one power-up per type, terrain tiles, a pooled minion,
/// and the attract/repel field the power-ups switch on each character.
/// </summary>
public partial class Data
{
    public List<BulletTypeSprites> BulletSprites = new List<BulletTypeSprites>();
    public List<PowerUpData> PowerUps = new List<PowerUpData>();
    public TerrainTile IceTile, MudTile;
    public GameObject MinionPrefab;

    partial void ArenaPrefabs()
    {
        foreach (BulletType type in Enum.GetValues(typeof(BulletType)))
            BulletSprites.Add(Asset<BulletTypeSprites>(type + "Sprites", "_bulletType", type, "regionSprites", Enum.GetValues(typeof(PlanetRegionName))
                .Cast<PlanetRegionName>().Select(r => new RegionSpriteMapping { region = r, sprite = BlankSprite(type + " " + r) }).ToList()));
        foreach (PowerUpType type in Enum.GetValues(typeof(PowerUpType)))
        {
            PowerUpTarget target = type switch
            {
                PowerUpType.SlowDown => PowerUpTarget.OneOpponent, PowerUpType.InvertControls => PowerUpTarget.AllOpponents,
                PowerUpType.Shrink => PowerUpTarget.Everyone, _ => PowerUpTarget.Self,
            };
            PowerUps.Add(Asset<PowerUpData>(type.ToString(), "type", type, "target", target, "duration", 6f, "maxStacks", 2));
        }
        IceTile = Asset<TerrainTile>("Ice", "placementPriority", 1, "speedMultiplier", 1.5f, "linearDragMultiplier", 0.2f);
        MudTile = Asset<TerrainTile>("Mud", "placementPriority", 2, "speedMultiplier", 0.5f, "linearDragMultiplier", 3f);

        MinionPrefab = Scenes.Enemy("Minion", null, Vector2.zero, 2, false);
        MinionPrefab.AddComponent<NonPlayerObjectMovement>();

        for (int s = 1; s < Shapes.Data.Length; s++)
        {
            GameObject field = Obj("AttractRepulsor", ShapePrefabs.GetPlayerShapePrefab((PlayerShape)s).transform);
            field.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic; // its own body: bullets in the field don't touch the player
            Scenes.AttractRepulsor(field, 3f, true);
        }
    }
}

/// <summary>
/// What each level holds for the arena jobs: every level has the bullet sprites, walls and a power-up spawner; the first
/// level of each planet (the one a match starts on) has the rest: turrets, an attractor, terrain and difficulty-only
/// turrets on Space, a boss with its dash switch, a sentry and enemies of each movement on Tundra.
/// </summary>
public static partial class Scenes
{
    static partial void ArenaContent(string sceneName, Transform root)
    {
        Data data = Data.Current;
        Add<BulletTypeSpritesManager>(Obj("Bullet sprites", root), "bulletVariants", data.BulletSprites, "_backupDefaultSprite", Data.BlankSprite("Bullet"));
        // Walls round the camera's view (the Wall layer the turrets' aim looks through): bullets bounce and stick on them.
        foreach (var (at, size) in new[] { (new Vector2(0, 10.5f), new Vector2(36, 1)), (new Vector2(0, -8.5f), new Vector2(36, 1)),
                     (new Vector2(-17.5f, 1), new Vector2(1, 20)), (new Vector2(17.5f, 1), new Vector2(1, 20)) })
        {
            GameObject wall = Obj("Wall", root);
            wall.layer = LayerMask.NameToLayer("Wall");
            wall.transform.position = at;
            wall.AddComponent<BoxCollider2D>().size = size;
        }
        PowerUps(root, data);
        if (sceneName == "Space1") Space(root, data);
        if (sceneName == "Tundra1") Tundra(root, data);
    }

    static void PowerUps(Transform root, Data data)
    {
        GameObject go = Obj("Power-ups", root);
        Vector2 min = new Vector2(-15, -7), max = new Vector2(15, 9);
        Add<PowerUpBoundsDefiner>(go, "boundsMin", min, "boundsMax", max);
        var area = Obj("Power-up area", go.transform).AddComponent<BoxCollider2D>();
        area.size = max - min;
        var spawnables = data.PowerUps.Select(p => new GenericSpawner<PowerUpData>.WeightedSpawnable<PowerUpData> { item = p }).ToArray();
        var region = Set(new PowerUpRegion { regionCollider = area },
            "_spawnableObjects", spawnables, "_singlePlayerSpawnableObjects", spawnables);
        Add<PowerUpSpawner>(go, "_timeBetweenSpawnsSeconds", 4f, "_spawnedObjectLifetime", 10f, "_spawnRegions",
            new List<PowerUpRegion> { region }, "movementProbability", 0.5f);
    }

    // ---------- Space: turrets for every bullet type, terrain, difficulty-only objects ----------

    /// <summary>
    /// Turrets aimed past the spawn points (at difficulty 1.0 nothing reaches a player who stays put: the burst turret's bullets
    /// never turn homing there and the sweep's pass too far off), an attractor in the sweep's path, difficulty-only turrets, terrain.
    /// </summary>
    static void Space(Transform root, Data data)
    {
        Turret<BurstDirectionSpawner>("Burst turret", root, new Vector2(-14, 9.5f), BulletType.Standard, 2500, "startingAngle", 270f,
            "bulletsPerBurst", 3, "spreadAngle", 30f, "_enableCadenceScaling", true, "_homingConversionChanceAtMidDifficulty", 0f);
        Turret<CircularSpawner>("Ring turret", root, new Vector2(-16, 9), BulletType.Bouncing, 4000, "_bulletCount", 4, "_bulletSpeed", 4f,
            "_timeSecondsBeforeSelfDestruct", 2.5f, "_scaleSpeed", true, "_scaleLifetime", true);
        Turret<SpreadSpawner>("Sweep turret", root, new Vector2(16, 9), BulletType.Piercing, 700, "_minAngle", 175f, "_maxAngle", 185f,
            "_stepAngle", 5f, "_spreadTravelDirection", SpreadTravelDirection.Pingpong, "_homingConversionChanceAtMidDifficulty", 0.5f);
        Turret<TargettingSpawner>("Sniper turret", root, new Vector2(10, -7), BulletType.Homing, 2000, "detectionRadius", 6f,
            "wallLayer", (LayerMask)LayerMask.GetMask("Wall"), "_timeSecondsBeforeSelfDestruct", 5f, "_isExplosive", true);
        Turret<BurstDirectionSpawner>("Sticky turret", root, new Vector2(-10, -6), BulletType.Sticky, 3000, "startingAngle", 180f, "bulletsPerBurst", 1);
        Turret<SpreadSpawner>("Fragile turret", root, new Vector2(16, -7), BulletType.Fragile, 2500, "_minAngle", 90f, "_maxAngle", 120f, "_stepAngle", 15f);
        GameObject attractor = Obj("Attractor", root);
        attractor.transform.position = new Vector3(10, 8, 0);
        attractor.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        AttractRepulsor(attractor, 2.5f, true);

        // Only at a ruleset multiplier of 1.2 or more; the spawn point's turret only while difficulty is at most 1.0.
        Add<EnableGameObjectOnlyForCertainDifficulty>(Turret<CircularSpawner>("Hard turret", root, new Vector2(4, 9.5f), BulletType.Standard, 3000).gameObject,
            "_difficulty", 1.2f);
        GameObject spawnPoint = Obj("Easy spawn point", root);
        spawnPoint.transform.position = new Vector3(-13, -7, 0);
        Add<DifficultyConditionalSpawning>(spawnPoint, "_conditionType", DifficultyConditionalSpawning.ConditionType.OnlyIfBelowOrEqual);
        Turret<BurstDirectionSpawner>("Easy turret", spawnPoint.transform, new Vector2(-13, -7), BulletType.Standard, 3000, "startingAngle", 90f, "bulletsPerBurst", 1);

        // Ice spreads from the tile layer by priority around the mud it starts on; the skater rolls over both.
        Tilemap ground = root.GetComponentInChildren<GridTilemapHolder>().GroundTilemapForSpecialEffects;
        ground.SetTile(ground.WorldToCell(new Vector3(-7, -2.6f)), data.MudTile);
        GameObject layer = Enemy("Tile layer", root, new Vector2(-7, -2.6f), 0, false);
        layer.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Add<TerrainPlacementComponent>(layer, "availableTiles", new[] { data.IceTile }, "placementIntervalMin", 1f, "placementIntervalMax", 2f,
            "minTilesToPlace", 2, "maxTilesToPlace", 3, "placementParticleEffect", Obj("Tile puff", layer.transform).AddComponent<ParticleSystem>());
        GameObject skater = Enemy("Skater", root, new Vector2(-7.9f, 8), 0, false);
        skater.GetComponent<Rigidbody2D>().mass = 20; // stray bullets don't knock it out of its lane
        Add<NonPlayerObjectMovement>(skater, "_forceMultiplier", 4f, "_startingDirectionAngle", 270f);
        Add<NonPlayerObjectTileEffectHelper>(skater, "_rigidbody", skater.GetComponent<Rigidbody2D>());
    }

    // ---------- Tundra: a boss with its switch, a sentry, enemies of each movement and a minion spawner ----------

    /// <summary>The boss keeps to the top-right corner and the enemies to the edges, away from the spawn points.</summary>
    static void Tundra(Transform root, Data data)
    {
        Vector2 bossAt = new Vector2(13, 7);
        var controller = Enemy<MultiSpawnerController>("Boss", root, bossAt, 0, false);
        GameObject boss = controller.gameObject;
        boss.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var burst = Turret<BurstDirectionSpawner>("Boss burst", boss.transform, bossAt, BulletType.Standard, 1000);
        var ring = Turret<CircularSpawner>("Boss ring", boss.transform, bossAt, BulletType.Bouncing, 1000);
        var spread = Turret<SpreadSpawner>("Boss spread", boss.transform, bossAt, BulletType.Piercing, 1000);
        Type kind = typeof(MultiSpawnerController).GetNestedType("MultiSpawnerTypeOfSpawnerToUseForPattern", System.Reflection.BindingFlags.NonPublic);
        object[] Sequence(params int[] kinds) => new object[] { "_weightOdds", 1f, "_multiSpawnerPatterns",
            Nested(typeof(MultiSpawnerController), "MultiSpawnerPattern", kinds.Select(k => new object[] { "_spawnerType", Enum.ToObject(kind, k) }).ToArray()) };
        // burst then ring; a sweep
        Array sequences = Nested(typeof(MultiSpawnerController), "MultiSpawnerPatternSequenceCollection", Sequence(0, 1), Sequence(2));
        Set(controller, "_burstDirectionSpawner", burst, "_circularSpawner", ring, "_spreadSpawner", spread,
            "_burstDirectionFirePatternParams", new[] { Set(new BurstDirectionExternalFireParams(), "_bulletType", BulletType.Standard, "_startingAngle", 90f) },
            "_circularFirePatternParams", new[] { Set(new CircularExternalFireParams(), "_bulletType", BulletType.Bouncing, "_bulletCount", 8,
                "_bulletSpeed", 4f, "_timeSecondsBeforeSelfDestruct", 1.5f) },
            "_spreadFirePatternParams", new[] { Set(new SpreadExternalFireParams(), "_bulletType", BulletType.Piercing, "_randomizeMinMaxAngleOffset", false,
                "_numBulletsPatternShootsBeforeEnding", 4, "_fireIntervalMs", 400f, "_stepAngle", 20f) },
            "_patternSequenceCollections", sequences);

        // A full dash into the switch turns the boss off and the guard turret on, and back.
        GameObject guard = Turret<BurstDirectionSpawner>("Guard turret", root, new Vector2(-16, 8), BulletType.Standard, 2000, "startingAngle", 0f).gameObject;
        GameObject dashSwitch = Obj("Boss switch", root);
        dashSwitch.transform.position = new Vector3(-5, -2.5f, 0);
        dashSwitch.AddComponent<BoxCollider2D>().isTrigger = true;
        dashSwitch.AddComponent<SpriteRenderer>();
        dashSwitch.AddComponent<Animator>();
        Add<OnOffDashSwitch>(dashSwitch, "_defaultIsOn", true, "_onWhenSwitchOn", new[] { boss }, "_onWhenSwitchOff", new[] { guard });

        // A sentry above player 1 to dash into; the bouncer runs up and down the left side.
        Enemy("Sentry", root, new Vector2(-5, 2.5f), 1, true).GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        GameObject bouncer = Enemy("Bouncer", root, new Vector2(-12, -3), 2, true);
        Add<NonPlayerObjectMovement>(bouncer, "_forceMultiplier", 3f, "_startingDirectionAngle", 90f);
        Transform[] low = { Point("Chase A", root, new Vector2(-15, -6)), Point("Chase B", root, new Vector2(-9, -6)) };
        Transform[] high = { Point("Patrol A", root, new Vector2(-15, 5)), Point("Patrol B", root, new Vector2(-9, 5)) };
        GameObject chaser = Mover("Chaser", root, new Vector2(-15, -6));
        chaser.AddComponent<DamageSource>();
        Add<ChasePlayerMovement>(chaser, "patrolPoints", low, "detectionRadius", 4f, "playerLayer", (LayerMask)LayerMask.GetMask("Player"), "_baseSpeed", 3f);
        Add<PatrolMovement>(Mover("Patroller", root, new Vector2(-15, 5)), "_waypoints", high, "_baseSpeed", 3f);
        GameObject follower = Mover("Path follower", root, new Vector2(9, -3));
        follower.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Add<PathFollower>(follower, "pathPoints", new[] { new Vector2(9, -3), new Vector2(13, -3), new Vector2(13, -6) }, "speed", 2f,
            "movementType", PathFollower.MovementType.Loop);
        int i = 0;
        foreach (RandomMovementController.MovementBehaviorType behaviour in Enum.GetValues(typeof(RandomMovementController.MovementBehaviorType)))
            Add<RandomMovementController>(Mover(behaviour + " mob", root, new Vector2(2 + 2 * i++, -6.5f)), "behaviorType", behaviour,
                "speedRange", new Vector2(2, 3), "enableRandomStopping", false, "patrolCenter", new Vector2(9, -6), "patrolSize", new Vector2(10, 3));

        GameObject spawner = Obj("Minion spawner", root);
        var area = Obj("Minion area", spawner.transform).AddComponent<BoxCollider2D>();
        area.transform.position = new Vector3(10, 3.5f, 0);
        area.size = new Vector2(6, 2);
        var minion = Set(new NonPlayerObjectSpawningCustomData(), "_maxHealth", 1, "_playerPointsScoredForDefeatingThisHealth", 2, "_forceMultiplier", 3f);
        var spawnables = new[] { new MinionWeight { item = minion } };
        Add<NonPlayerObjectSpawner>(spawner, "_nonPlayerObjectPool", Set(Pool("Minion pool", spawner.transform, data.MinionPrefab), "_initialSize", 2),
            "_timeBetweenSpawnsSeconds", 5f, "_spawnedObjectLifetime", 4f, "_maxSpawnables", 2, "_spawnRegions",
            new List<MinionRegion> { Set(new MinionRegion { regionCollider = area }, "_spawnableObjects", spawnables) });
    }

    // ---------- makers ----------

    /// <summary>A non-player object: body, collider, damage, a sprite child carrying the shared material, and health when maxHealth > 0.</summary>
    public static GameObject Enemy(string name, Transform parent, Vector2 at, int maxHealth, bool respawn) => Enemy<NonPlayerObject>(name, parent, at, maxHealth, respawn).gameObject;

    static T Enemy<T>(string name, Transform parent, Vector2 at, int maxHealth, bool respawn) where T : NonPlayerObject
    {
        GameObject go = Placed(name, parent, at);
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        var collider = go.AddComponent<CircleCollider2D>();
        collider.radius = 0.4f;
        collider.sharedMaterial = new PhysicsMaterial2D("Bouncy") { bounciness = 1, friction = 0 }; // moving enemies bounce off walls
        go.AddComponent<DamageSource>();
        if (maxHealth > 0) Add<NonPlayerHealth>(go, "_maxHealth", maxHealth, "_respawnAfterDefeat", respawn, "_respawnCooldownTime", 3f);
        return go.AddComponent<T>();
    }

    /// <summary>An object at that place with a sprite child carrying the shared material.</summary>
    static GameObject Placed(string name, Transform parent, Vector2 at)
    {
        GameObject go = Obj(name, parent);
        go.transform.position = at;
        GameObject sprite = Obj("Sprite", go.transform);
        sprite.AddComponent<SpriteRenderer>().sprite = Data.BlankSprite(name);
        Add<SharedMaterialManager>(sprite, "_baseMaterial", Data.Current.SpriteMaterial);
        return go;
    }

    /// <summary>A turret: a non-player object without body or health, firing its bullet type every interval (ms).</summary>
    static T Turret<T>(string name, Transform parent, Vector2 at, BulletType type, float intervalMs, params object[] fields) where T : Component
    {
        GameObject go = Placed(name, parent, at);
        go.AddComponent<CircleCollider2D>().radius = 0.4f;
        return Set(Add<T>(go, "_bulletType", type, "_fireIntervalMs", intervalMs), fields);
    }

    /// <summary>A body that finds its way (Seeker).</summary>
    static GameObject Mover(string name, Transform parent, Vector2 at)
    {
        GameObject go = Obj(name, parent);
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<CircleCollider2D>().radius = 0.4f;
        go.AddComponent<SpriteRenderer>().sprite = Data.BlankSprite(name);
        go.AddComponent<Seeker>();
        return go;
    }

    static Transform Point(string name, Transform parent, Vector2 at)
    {
        Transform t = Obj(name, parent).transform;
        t.position = at;
        return t;
    }

    /// <summary>A trigger field that pulls (or pushes) the bullets inside it.</summary>
    public static AttractRepulsor AttractRepulsor(GameObject go, float radius, bool attracting)
    {
        var field = go.AddComponent<CircleCollider2D>();
        field.radius = radius;
        field.isTrigger = true;
        return Add<AttractRepulsor>(go, "_isAttracting", attracting, "_absorbParticles", Obj("Absorb", go.transform).AddComponent<ParticleSystem>(),
            "_repelParticles", Obj("Repel", go.transform).AddComponent<ParticleSystem>());
    }
}
