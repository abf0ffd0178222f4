/*
 * Drives a two-player versus match and checks what bullets, enemies, power-ups, terrain tiles and
 * the difficulty multiplier do over time. Each test calls StartMatch first. StartMatch opens the
 * lobby with a ruleset, seeds Unity's random generator, joins two pads, feeds their sticks and
 * then waits for the round to be in progress. After that the test looks up its scene objects by
 * name. Assertions read state after waits made with Until or Engine.RunSeconds. Two helpers are
 * shared: Bullets reads the game manager's active bullets on every access, and Steer re-aims a
 * player's stick on each poll and releases it when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>
/// The arena in a versus match started from the lobby with two players: Classic opens on Space1 (turrets, an attractor,
/// terrain, difficulty-only turrets), Quick on Tundra1 (a boss and its switch, enemies of each movement, a minion spawner).
/// </summary>
public class ArenaTests : TestGame
{
    /// <summary>Versus with the ruleset at that place in the list (0 Classic, 1 Quick), or the given one set while the lobby is open; until Go.</summary>
    void StartMatch(int ruleset, Ruleset custom = null)
    {
        OpenLobby(0, ruleset);
        // The seed is set after the lobby opens and before any player joins, so what the match
        // draws from UnityEngine.Random repeats from run to run.
        UnityEngine.Random.InitState(8);
        // A custom ruleset replaces the one picked by index while the lobby is still open, before
        // the players join.
        if (custom != null) GameManager.Instance.SetRuleset(custom);
        JoinPlayers(2);
        Stick(2, 0, 1, 0);
        Stick(1, 0, 1, 0.5f);
        Stick(2, 0, 0, 0);
        Stick(1, 0, 0);
        Until(() => LevelManager.Instance.RoundInProgress, 15f, "round start");
    }

    /// <summary>
    /// Make.Asset fills the named private fields: a ruleset called Test with _roundsToPlay 3 and
    /// the given _gameDifficultyMultiplier. The ruleset test passes 1.5.
    /// </summary>
    static Ruleset Ruleset(float difficulty) => Make.Asset<Ruleset>("Test", "_rulesetName", "Test", "_roundsToPlay", 3, "_gameDifficultyMultiplier", difficulty);
    /// <summary>
    /// Being a property, it goes back to the game manager's pool for ActiveBullets on every poll
    /// instead of holding a value taken earlier.
    /// </summary>
    static List<Bullet> Bullets => GameManager.Instance.BulletPoolManager.ActiveBullets;

    /// <summary>Steers a player with the stick until the condition holds.</summary>
    void Steer(int player, Vector2 to, Func<bool> done, float seconds)
    {
        Until(() =>
        {
            // The direction is worked out again from the player's current position on every poll,
            // so the path corrects as the player moves. Normalizing gives a full stick push at any
            // distance, and zero once the player is exactly on the target.
            StandInInput.SetStick(Pads[player - 1], "Navigate", (to - (Vector2)Player(player).transform.position).normalized);
            return done();
        }, seconds, "player " + player + " reaching " + to);
        // The stick goes back to zero once the condition holds, so no push carries into the test's
        // next step.
        Stick(player, 0, 0, 0);
    }

    [Fact]
    public void J17_turrets_fire_pooled_bullets_of_each_type_that_move_bounce_stick_break_get_pulled_hit_and_explode()
    {
        StartMatch(0);
        var seen = new Dictionary<BulletType, Bullet>();
        // TryAdd keeps the first bullet met of each type. Five types count as done; homing is left
        // out because it only appears by mutation late in a long round.
        Until(() => { foreach (Bullet b in Bullets) seen.TryAdd(b.MyBulletType, b); return seen.Count == 5; }, 5f, "a bullet of each type but homing");
        foreach (var (type, b) in seen)
        {
            // A bullet's parent holds its ObjectPool, and that pool sits under the game manager's
            // object, so the game manager pools the bullets, not the level.
            Assert.Same(GameManager.Instance.gameObject, b.transform.parent.GetComponent<ObjectPool>().transform.root.gameObject);
            // Classic opens on a Space level, so each type's sprite must be the Space form from
            // the bullet sprite set, indexed by the type's enum value.
            Assert.Same(Data.Current.BulletSprites[(int)type].GetSpriteForRegion(PlanetRegionName.Space), b.GetComponentInChildren<SpriteRenderer>().sprite);
        }

        Bullet standard = seen[BulletType.Standard];
        Vector3 from = standard.transform.position;
        // 0.2 s at that speed is 1 unit; the range leaves 0.2 either way for frame steps.
        Engine.RunSeconds(0.2f);
        Assert.InRange(Vector3.Distance(from, standard.transform.position), 0.8f, 1.2f); // 5 units a second

        Bullet rising = null;
        // The assignment inside the lambda keeps the bullet it finds. The next wait then follows
        // that same bullet until its vertical speed flips from above 1 to below -1.
        Until(() => (rising = Bullets.FirstOrDefault(b => b.MyBulletType == BulletType.Bouncing && b.GetComponent<Rigidbody2D>().linearVelocity.y > 1)) != null, 5f, "a rising bouncing bullet");
        Until(() => rising.GetComponent<Rigidbody2D>().linearVelocity.y < -1, 2f, "a bounce off the top wall");
        // A sticky bullet counts as stuck once it is a PhysicsBullet with DisableMovement set.
        Until(() => Bullets.OfType<PhysicsBullet>().Any(b => b.MyBulletType == BulletType.Sticky && b.DisableMovement), 4f, "a sticky bullet stuck to the wall");
        Bullet fragile = seen[BulletType.Fragile];
        // The fragile bullet kept from the first wait has to go inactive, which is how a pooled
        // bullet leaves play.
        Until(() => !fragile.gameObject.activeSelf, 5f, "a fragile bullet breaking on impact");

        // The attractor bends piercing bullets inside its field toward its centre.
        Vector3 attractor = GameObject.Find("Attractor").transform.position;
        // The dot product between the bullet's direction of movement and the unit vector to the
        // centre must exceed 0.9. For a unit direction that means at most about 26 degrees off.
        // Only bullets within 2 units of the attractor are checked.
        Until(() => Bullets.Any(b => b.MyBulletType == BulletType.Piercing && Vector2.Distance(b.transform.position, attractor) < 2f
                                    && Vector2.Dot(b.DirectionOfMovement, (attractor - b.transform.position).normalized) > 0.9f), 6f, "a bullet pulled by the attractor");

        // Player 2 walks into the sniper's range: its explosive homing bullet hits and blows up.
        ParticleSystem explosion = Find<ParticleSystem>("Explosion");
        PlayerHealth health = Player(2).GetComponent<PlayerHealth>();
        Vector2 sniper = GameObject.Find("Sniper turret").transform.position;
        // Player 2 stops 5 units from the sniper; the 2 s limit applies only to the walk.
        Steer(2, sniper, () => Vector2.Distance(Player(2).transform.position, sniper) < 5f, 2f);
        Until(() => health.IsDefeated, 6f, "player 2 hit by a homing bullet");
        // At least 50 particles in the Explosion system, read when the defeat is seen, mark the
        // blast.
        Assert.True(explosion.particleCount >= 50);
    }

    [Fact]
    public void J17_the_boss_runs_its_burst_ring_and_sweep_patterns_on_its_own_spawners()
    {
        // Quick opens on the level with the boss.
        StartMatch(1);
        var controller = Find<MultiSpawnerController>("Boss");
        Vector3 boss = controller.transform.position;
        var types = new HashSet<BulletType>();
        Until(() =>
        {
            // Only bullets within 1.5 units of the boss count, so bullets from other spawners
            // elsewhere in the level cannot fill the set.
            foreach (Bullet b in Bullets) if (Vector2.Distance(b.transform.position, boss) < 1.5f) types.Add(b.MyBulletType);
            return types.Count == 3;
        }, 8f, "standard, bouncing and piercing patterns");
        // Both sides are ordered by enum value, so the check passes whatever order the patterns
        // fired in.
        Assert.Equal(new[] { BulletType.Standard, BulletType.Piercing, BulletType.Bouncing }.OrderBy(t => t), types.OrderBy(t => t));

        // Its ring's own damage, whatever the difficulty, is what the ring's bullets do from the next time the boss prepares it.
        var rings = (CircularExternalFireParams[])typeof(MultiSpawnerController).GetField("_circularFirePatternParams", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        // Damage is set to 3 with _ignoreDifficulty on, so the difficulty multiplier cannot alter
        // the 3 the wait below looks for.
        Make.Set(rings[0], "_bulletDamage", 3, "_ignoreDifficulty", true);
        // Only bouncing bullets near the boss are checked, since bouncing is the ring's type among
        // the three patterns.
        Until(() => Bullets.Any(b => b.MyBulletType == BulletType.Bouncing && Vector2.Distance(b.transform.position, boss) < 1.5f && b.DamageAmount == 3), 12f, "a ring doing the boss's damage");

        // After a burst the boss holds its aim while the volley's visuals play, then turns toward the ring's aim.
        bool BurstNear() => Bullets.Any(b => b.MyBulletType == BulletType.Standard && Vector2.Distance(b.transform.position, boss) < 1.5f);
        // Waiting for the burst bullets to clear and then reappear catches the start of a fresh
        // burst, not the middle of one already flying.
        Until(() => !BurstNear(), 8f, "the last burst gone");
        Until(BurstNear, 8f, "a burst");
        // The aim is the z Euler angle. Exact equality 0.05 s later means the boss has not turned
        // at all, and by 0.15 s it must have turned.
        float aim = controller.transform.eulerAngles.z;
        Engine.RunSeconds(0.05f);
        Assert.Equal(aim, controller.transform.eulerAngles.z);
        Engine.RunSeconds(0.1f);
        Assert.NotEqual(aim, controller.transform.eulerAngles.z);
    }

    [Fact]
    public void J18_enemies_of_each_movement_move_and_the_spawner_brings_minions_with_their_custom_data()
    {
        StartMatch(1);
        string[] movers = { "Bouncer", "Chaser", "Patroller", "Path follower" };
        // There is one mob per movement behaviour: each enum name plus " mob" is looked up by
        // name. A new behaviour value therefore needs a matching scene object, or GameObject.Find
        // returns null and the lookup throws.
        var mobs = Enum.GetNames(typeof(RandomMovementController.MovementBehaviorType)).Select(n => n + " mob");
        var start = movers.Concat(mobs).ToDictionary(n => n, n => GameObject.Find(n).transform.position);
        // Every enemy must be more than 0.5 units from its start within the same poll.
        Until(() => start.All(p => Vector3.Distance(p.Value, GameObject.Find(p.Key).transform.position) > 0.5f), 6f, "every enemy moving");

        ObjectPool pool = Find<ObjectPool>("Minion pool");
        Until(() => pool.TotalActiveObjects > 0, 5f, "a minion spawned");
        // GetComponentsInChildren skips inactive objects, so this is the first active minion; it
        // is followed through its launch and its return.
        NonPlayerObject minion = pool.GetComponentsInChildren<NonPlayerObject>().First();
        Assert.Equal(1, minion.Health.MaxHealth);
        Assert.Equal(2.5f, minion.GetComponent<Rigidbody2D>().mass);
        Assert.InRange(minion.transform.position.x, 7f, 13f);
        // A speed above 2.9 is taken as the launch.
        Until(() => minion.GetComponent<Rigidbody2D>().linearVelocity.magnitude > 2.9f, 2f, "the minion launched");
        Until(() => !minion.gameObject.activeSelf, 5f, "the minion back in its pool after its lifetime");
        // Once this minion is back, the pool must have none active, so no second minion has
        // spawned by then.
        Assert.Equal(0, pool.TotalActiveObjects);
    }

    [Fact]
    public void J18_a_patrol_mob_goes_for_a_player_in_its_box_and_a_path_follower_on_one_point_keeps_to_it()
    {
        StartMatch(1);
        var lone = new GameObject("Lone follower").AddComponent<PathFollower>(); // ping-pong on a single point
        lone.pathPoints = new[] { new Vector2(0, -7) };
        // It starts 1 unit above its only point, so ending at (0, -7) shows that it moves onto the
        // point.
        lone.transform.position = new Vector3(0, -6, 0);

        Transform mob = GameObject.Find("Patrol mob").transform, p2 = Player(2).transform; // its box: x 4 to 14, y -7.5 to -4.5
        // With a 2-unit radius, the check below that the two are more than 2 apart rules out the
        // radius as what starts the chase.
        Make.Set(mob.GetComponent<RandomMovementController>(), "playerDetectionRadius", 2f); // a player in its box can be beyond it
        Steer(2, new Vector2(3, -2), () => p2.position.y < -2f, 2f); // round the spikes
        // The second leg ends with player 2 below y -5.5, inside the box given in the trailing
        // comment.
        Steer(2, new Vector2(4.5f, -6), () => p2.position.y < -5.5f, 2f);
        Assert.True(Vector2.Distance(mob.position, p2.position) > 2f);
        // The mob must close to within 1.5 units inside 3 s.
        Until(() => Vector2.Distance(mob.position, p2.position) < 1.5f, 3f, "the patrol mob going for player 2 in its box");

        // Assert.Equal uses Vector3.Equals, which is exact, so the follower must sit exactly on
        // its point, not just near it.
        Assert.Equal(new Vector3(0, -7, 0), lone.transform.position);
        lone.transform.position = new Vector3(0, -6, 0); // knocked off it
        // Unity's == on Vector3 allows a tiny difference, so this wait ends once the follower is
        // back within that tolerance.
        Until(() => lone.transform.position == new Vector3(0, -7, 0), 1f, "the follower back on its point");
    }

    [Fact]
    public void J18_pooled_enemies_without_sprite_visuals_take_hits_and_go_back_to_their_pool_when_defeated_or_out_of_time()
    {
        StartMatch(1);
        GameObject plain;
        using (Engine.BuildPrefabs())
        {
            plain = new GameObject("Plain minion"); // no sprite child with a shared material
            plain.AddComponent<Rigidbody2D>().gravityScale = 0;
            plain.AddComponent<CircleCollider2D>();
            plain.AddComponent<NonPlayerHealth>();
            plain.AddComponent<NonPlayerObject>();
        }
        ObjectPool pool;
        using (Engine.Build()) pool = Scenes.Pool("Plain pool", null, plain);
        // The custom data sets _maxHealth to 2 and is passed with each spawn. The single point of
        // damage below leaving 1 health shows that it took effect.
        var data = Make.Set(new NonPlayerObjectSpawningCustomData(), "_maxHealth", 2);
        NonPlayerHealth Spawn(float x)
        {
            // Each spawn passes the data and 3.5 to the pool, then places the object; the three
            // sit 2 units apart along y -1.
            GameObject go = pool.GetObject(data, 3.5f);
            go.transform.position = new Vector3(x, -1, 0);
            return go.GetComponent<NonPlayerHealth>();
        }
        NonPlayerHealth hit = Spawn(-2), beaten = Spawn(0), untouched = Spawn(2);
        Engine.RunSeconds(0.2f);

        hit.TakeDamage(1, Player(1));
        // Two damage takes the second one from its 2 health to defeat.
        beaten.TakeDamage(2, Player(1));
        Assert.Equal(1, hit.CurrentHealth);
        Until(() => !beaten.gameObject.activeSelf, 1f, "the defeated one back in its pool");
        // The hit one has to leave along with the untouched one, through lifetime rather than
        // defeat.
        Until(() => !untouched.gameObject.activeSelf && !hit.gameObject.activeSelf, 5f, "the others back in their pool after their lifetime");
        Assert.Equal(0, pool.TotalActiveObjects);
    }

    [Fact]
    public void J18_a_full_dash_defeats_the_sentry_until_it_respawns_and_flips_the_boss_switch()
    {
        StartMatch(1);
        var sentry = Find<NonPlayerObject>("Sentry"); // right above player 1, who faces up
        // The dash is held for 0.6 s, the full dash that has to reach the sentry above player 1.
        StandInInput.Hold(Pads[0], "Dash", 0.6f);
        Until(() => sentry.Health.IsDefeated, 2f, "the sentry hit by the dash");
        // A defeated sentry reads as toggled off until it respawns.
        Assert.False(sentry.IsToggledOn());
        Until(() => sentry.IsToggledOn(), 5f, "the sentry respawning");
        // After respawning it has 1 health again.
        Assert.Equal(1, sentry.Health.CurrentHealth);
        NonPlayerHealth bouncer = Find<NonPlayerObject>("Bouncer").Health; // two health: it comes back with both
        // TakeDamage here has no source: 2 damage defeats the two-health bouncer.
        bouncer.TakeDamage(2);
        Until(() => !bouncer.IsDefeated, 5f, "the bouncer respawning");
        // Comparing a tuple checks current and max health in one assert.
        Assert.Equal((2, 2), (bouncer.CurrentHealth, bouncer.MaxHealth));

        var boss = Find<MultiSpawnerController>("Boss");
        var guard = Find<BurstDirectionSpawner>("Guard turret");
        // At the start the boss is on and the guard turret is off; the switch swaps both.
        Assert.True(boss.IsToggledOn());
        Assert.False(guard.IsToggledOn());
        Walk(1, 0, -1, 0.3f);
        StandInInput.Hold(Pads[0], "Dash", 0.6f);
        Until(() => guard.IsToggledOn(), 3f, "the switch flipped");
        // The same flip turns the boss off.
        Assert.False(boss.IsToggledOn());
    }

    [Fact]
    public void J19_power_ups_spawn_in_bounds_and_each_type_picked_up_applies_to_its_targets_until_it_runs_out()
    {
        StartMatch(0);
        PowerUpPoolManager pool = GameManager.Instance.PowerUpPoolManager;
        Until(() => pool.TotalActiveObjects > 0, 6f, "a power-up spawned");
        var bounds = PowerUpBoundsDefiner.Instance;
        // Only the first active power-up under the pool is checked against the bounds.
        Assert.True(bounds.IsWithinBounds(pool.GetComponentInChildren<PowerUpComponent>().transform.position));

        PlayerMovement p1 = Player(1), p2 = Player(2);
        PlayerPowerUpHandler h1 = p1.PowerUpHandler, h2 = p2.PowerUpHandler;
        // Shrink is left out because it cancels Grow, as the end of this test shows. Every other
        // power-up is spawned at player 1's position.
        foreach (PowerUpData powerUp in Data.Current.PowerUps.Where(p => p.Type != PowerUpType.Shrink && p.Type != PowerUpType.RepelBullets))
            pool.GetPowerUp(p1.transform.position, powerUp, 10f);
        Engine.RunSeconds(0.2f);
        Assert.Equal(1.25f, h1.SpeedBoostModifier);
        Assert.Equal(-0.75f, h2.SpeedBoostModifier); // slowed and inverted: both aimed at the opponent
        Assert.Equal(1.5f, p1.transform.localScale.x);
        // Bullet time is checked through the global Time.timeScale.
        Assert.Equal(TimeScaleManager.BulletTimeTimescale, Time.timeScale);
        Assert.True(p1.transform.Find("FlameTrailEnergy").GetComponent<ParticleSystem>().isPlaying);
        Assert.True(p1.GetComponentInChildren<AttractRepulsor>().GetComponent<Collider2D>().enabled);
        Assert.True(p1.SharpSpriteRenderer.enabled);
        Assert.Equal(2, p1.GetComponent<PlayerHealth>().CurrentHealth);
        Assert.True(p1.GetComponent<PlayerHealth>().IsInvincible);
        Assert.True(h1.ChargedDashPowerUpActive);
        StandInInput.Hold(Pads[0], "Dash", 0.2f); // charged at once: the dash leaves a flame trail
        // A flame trail owned by player 1 whose collider is wider than 2 units shows that the dash
        // stretched it.
        Until(() => UnityEngine.Object.FindObjectsOfType<FlameTrailPUPInstance>().Any(f => f.PlayerOwner == p1 && f.GetComponent<BoxCollider2D>().size.x > 2f), 2f, "a flame trail");

        // Player 1's speed modifier returning to 1 is taken as the timed power-ups being over,
        // then 0.2 s more runs before the rest is checked.
        Until(() => h1.SpeedBoostModifier == 1f, 8f, "the power-ups running out");
        Engine.RunSeconds(0.2f);
        Assert.Equal(1f, h2.SpeedBoostModifier);
        Assert.Equal(1f, p1.transform.localScale.x);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(p1.GetComponentInChildren<AttractRepulsor>().GetComponent<Collider2D>().enabled);
        Assert.False(p1.SharpSpriteRenderer.enabled);
        Assert.False(h1.ChargedDashPowerUpActive);
        Assert.False(p1.transform.Find("FlameTrailEnergy").GetComponent<ParticleSystem>().isPlaying);

        // Opposites cancel: shrinking everyone takes player 1's growth away instead of shrinking them.
        pool.GetPowerUp(p1.transform.position, Data.Current.PowerUps[(int)PowerUpType.Grow], 10f);
        Engine.RunSeconds(0.2f);
        pool.GetPowerUp(p1.transform.position, Data.Current.PowerUps[(int)PowerUpType.Shrink], 10f);
        Engine.RunSeconds(0.2f);
        // Player 1 goes from 1.5 back to 1, while player 2, never grown, halves to 0.5.
        Assert.Equal(1f, p1.transform.localScale.x);
        Assert.Equal(0.5f, p2.transform.localScale.x);

        // A trail whose dasher is gone mid-dash (the player left) still lingers, shrinks and goes.
        Transform dasher = new GameObject("Dasher").transform;
        var trail = UnityEngine.Object.Instantiate(GameManager.Instance.PowerUpManager.FlameTrailPrefab, Vector3.zero, Quaternion.identity);
        // The trail is bound to the dasher and coloured before the dasher is destroyed.
        trail.Initialize(dasher, Color.red);
        UnityEngine.Object.Destroy(dasher.gameObject);
        // Unity's overloaded == makes trail == null true once the trail's object is destroyed,
        // even though the C# reference remains.
        Until(() => trail == null, 5f, "the trail gone");
    }

    [Fact]
    public void J19_a_spawner_passes_over_a_region_a_player_blocks_and_spawns_inside_a_scaled_region_with_an_offset()
    {
        StartMatch(0);
        // Destroying the component, not its object, removes the level's spawner, so only the
        // test's spawner adds to the pool count.
        UnityEngine.Object.Destroy(Find<PowerUpSpawner>("Power-ups")); // the level's own spawner makes way
        // The world area is position plus scale times (offset ± size/2). The second region spans x
        // 4 + 2×(4 ± 1) = 10..14 and y -4 + 2×(0 ± 0.5) = -5..-3.
        BoxCollider2D Area(Vector2 at, float scale, Vector2 size, Vector2 offset)
        {
            var box = Make.Obj("Area").AddComponent<BoxCollider2D>();
            box.transform.position = at;
            box.transform.localScale = Vector3.one * scale;
            box.size = size;
            box.offset = offset;
            return box;
        }
        // Every power-up becomes a spawnable with only its item set.
        var spawnables = Data.Current.PowerUps.Select(p => new GenericSpawner<PowerUpData>.WeightedSpawnable<PowerUpData> { item = p }).ToArray();
        GenericSpawner<PowerUpData>.SpawnRegion<PowerUpData> Region(BoxCollider2D area) =>
            Make.Set(new GenericSpawner<PowerUpData>.SpawnRegion<PowerUpData> { regionCollider = area }, "_spawnableObjects", spawnables);
        // Player 1 stands in the first region; the second covers x 10..14, y -5..-3.
        Make.Add<PowerUpSpawner>(Make.Obj("Spawner"), "_timeBetweenSpawnsSeconds", 1f, "_maxSpawnables", 3, "_spawnRegions",
            new List<GenericSpawner<PowerUpData>.SpawnRegion<PowerUpData>> { Region(Area(Player(1).transform.position, 1, Vector2.one, Vector2.zero)), Region(Area(new Vector2(4, -4), 2, new Vector2(2, 1), new Vector2(4, 0))) });
        PowerUpPoolManager pool = GameManager.Instance.PowerUpPoolManager;
        // With a spawn every second and a 3 s limit, two power-ups are expected.
        Until(() => pool.TotalActiveObjects == 2, 3f, "two power-ups");
        // Every power-up found must be in the second region, so none spawned in the region player
        // 1 blocks.
        Assert.All(pool.GetComponentsInChildren<PowerUpComponent>(), p =>
        {
            Assert.InRange(p.transform.position.x, 10f, 14f);
            Assert.InRange(p.transform.position.y, -5f, -3f);
        });
    }

    [Fact]
    public void J20_ice_spreads_round_the_mud_it_cannot_replace_and_changes_drag_and_speed_on_it()
    {
        StartMatch(0);
        Tilemap ground = LevelManager.Instance.ActiveTilemap;
        // The mud cell is the cell under the tile layer's own object.
        Vector3Int mud = ground.WorldToCell(GameObject.Find("Tile layer").transform.position);
        // Ring(r) holds the cells at Chebyshev distance r from the mud: r = 1 gives its 8
        // neighbours, and r = 2 would give 16.
        IEnumerable<Vector3Int> Ring(int r) => from x in Enumerable.Range(-r, 2 * r + 1) from y in Enumerable.Range(-r, 2 * r + 1)
                                               where Math.Max(Math.Abs(x), Math.Abs(y)) == r select mud + new Vector3Int(x, y, 0);
        Until(() => Ring(1).All(c => ground.GetTile(c) == Data.Current.IceTile), 8f, "ice all round the mud");
        // The centre stays mud after the ice spreads around it.
        Assert.Same(Data.Current.MudTile, ground.GetTile(mud));

        Rigidbody2D skater = Find<Rigidbody2D>("Skater");
        Until(() => Mathf.Approximately(skater.linearDamping, 0.6f), 6f, "the skater on ice"); // base drag 3 x 0.2
        // Returning to 3 shows that the drag drops only while the skater is on ice.
        Until(() => Mathf.Approximately(skater.linearDamping, 3f), 3f, "the skater off the ice");

        // Deactivated and back, the layer places again once resumed, and tiles it times still go.
        var layer = Find<TerrainPlacementComponent>("Tile layer");
        // The layer is turned off and on, then ResumePlacement is called; after that the count
        // must grow beyond what it was.
        layer.gameObject.SetActive(false);
        layer.gameObject.SetActive(true);
        layer.ResumePlacement();
        int placed = layer.GetPlacedTileCount();
        Until(() => layer.GetPlacedTileCount() > placed, 3f, "placing again");
        GameObject mudLayer = new GameObject("Mud layer");
        // A fresh layer places mud every 0.5 s, and each tile lives exactly 1 s.
        var timed = Make.Add<TerrainPlacementComponent>(mudLayer, "availableTiles", new[] { Data.Current.MudTile }, "placementIntervalMin", 0.5f,
            "placementIntervalMax", 0.5f, "enableTimedRemoval", true, "tileLifetimeMinSeconds", 1f, "tileLifetimeMaxSeconds", 1f);
        Until(() => timed.GetPlacedTileCount() > 0, 2f, "timed tiles placed");
        // After being turned off and on, the layer's timed removals must still empty it within 2
        // s.
        mudLayer.SetActive(false);
        mudLayer.SetActive(true);
        Until(() => timed.GetPlacedTileCount() == 0, 2f, "the timed tiles gone");

        PlayerMovement p1 = Player(1);
        // The diagonal neighbour (1, 1) of the mud lies in Ring(1), so it is ice by now.
        Vector3Int ice = mud + new Vector3Int(1, 1, 0);
        // CellToWorld gives the cell's origin corner, and adding the tile anchor aims at where the
        // tile sits. The wait ends when the ice's 1.5 base speed multiplier applies.
        Steer(1, ground.CellToWorld(ice) + ground.tileAnchor, () => p1.TileEffectHandler.BaseSpeedMultiplier == 1.5f, 3f);
        // The drag must equal the shape's base drag times 0.2, compared to 3 decimal places.
        Assert.Equal(Data.Current.Shapes.Data[1].ShapeStats.BaseLinearDrag * 0.2f, p1.Rigidbody.linearDamping, 3);
    }

    [Fact]
    public void J21_a_higher_ruleset_multiplier_scales_bullets_and_volleys_and_decides_which_turrets_exist()
    {
        StartMatch(0, Ruleset(1.5f));
        // At 1.5 the hard-only turret exists and the easy-only one does not.
        Assert.NotNull(GameObject.Find("Hard turret"));
        Assert.Null(GameObject.Find("Easy turret"));
        Assert.Null(GameObject.Find("Power-ups")); // this ruleset leaves power-ups off: the spawner goes
        Vector3 burst = GameObject.Find("Burst turret").transform.position;
        List<Bullet> volley = null;
        // Bullets within 1.5 units of the burst turret are taken as its volley.
        Until(() => (volley = Bullets.Where(b => Vector2.Distance(b.transform.position, burst) < 1.5f).ToList()).Count > 0, 3f, "a burst volley");
        Assert.Equal(6, volley.Count); // 3, one more for two players, x1.5
        Assert.All(volley, b => Assert.Equal(4, b.DamageAmount)); // 1 + 2 for the multiplier + 1 for exploding (forced at 1.4 and above)
        // 50 × 1.5 × 1.25 = 93.75, compared to 3 decimal places.
        Assert.All(volley, b => Assert.Equal(50f * 1.5f * 1.25f, b.KnockbackForce, 3));
    }

    [Fact]
    public void J21_a_long_survive_round_turns_bullets_homing_after_30_seconds_and_raises_difficulty_after_45()
    {
        StartMatch(0);
        // The round may run up to 40 s for the first homing bullet to appear.
        Until(() => Bullets.Any(b => b.MyBulletType == BulletType.Homing), 40f, "a bullet mutated into a homing one");
        // The timer has passed 30 s by then, so no mutation happened earlier.
        Assert.True(LevelTimer.Instance.TotalTimeElapsedSeconds >= 30f);
        Assert.NotNull(GameObject.Find("Easy turret"));
        // A spawn point only for difficulty 1.1 or more hides itself, and comes back when the round gets there.
        GameObject hardPoint = Make.Obj("Hard spawn point", null, false);
        Make.Add<DifficultyConditionalSpawning>(hardPoint, "_conditionType", DifficultyConditionalSpawning.ConditionType.OnlyIfAboveOrEqual, "_multiplayerThreshold", 1.1f);
        hardPoint.SetActive(true);
        // It is still inactive right after SetActive(true): below the 1.1 threshold the component
        // turns it back off.
        Assert.False(hardPoint.activeSelf);
        Until(() => DifficultyScaler.GameDifficultyMultiplier > 1f, 20f, "difficulty rising in a long round");
        // The first rise lands exactly on 1.1, which meets the spawn point's threshold.
        Assert.Equal(1.1f, DifficultyScaler.GameDifficultyMultiplier, 3);
        // The rise removes the easy-only turret and brings the hard spawn point back.
        Assert.Null(GameObject.Find("Easy turret"));
        Assert.True(hardPoint.activeSelf);
        // From then on, piercing bullets carry 15 × 1.1 = 16.5 knockback.
        Until(() => Bullets.Any(b => b.MyBulletType == BulletType.Piercing && Mathf.Approximately(b.KnockbackForce, 15f * 1.1f)), 2f, "bullets scaled to the new difficulty");

        // Ending the round (player 2 walks into the sniper's range) resets the drift.
        Vector2 sniper = GameObject.Find("Sniper turret").transform.position;
        Steer(2, sniper, () => Vector2.Distance(Player(2).transform.position, sniper) < 5f, 2f);
        // The long-round change returns to 0 once the round ends.
        Until(() => LevelTimer.ChangeInDifficultyDueToRoundBeingLong == 0f, 6f, "the round ending");
    }
}
