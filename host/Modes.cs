using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Make;

/// <summary>
/// Co-op and endless load the same level scenes as versus ("&lt;Planet&gt;&lt;n&gt;"); what the mode adds to the level:
/// in co-op a CoopRougeManager with a tilemap per round and the final round's boss, in endless a SurviveModeSpawnerRelay
/// with its pool of spawners for each side of the screen and centre stage.
/// </summary>
public static partial class Scenes
{
    /// <summary>Called after BuildLevel: adds the mode's part to the level it built.</summary>
    static partial void BuildModeScene(string name, ref bool built);

    static Data _relayData;
    static SpawnerRelayPoolSO _relayPool;

    static partial void BuildModeScene(string name, ref bool built)
    {
        GameObject level = built ? GameObject.Find(name) : null;
        if (level == null) return;
        PlayerTeamMode mode = PlayerManager.Instance.PlayerTeamMode;
        if (mode == PlayerTeamMode.FullCoop) Coop(level.transform);
        // Waves: a side at 2 s, the centre at 3 s, another side at 2 s once difficulty reaches 1.1, one more at 20 s.
        if (mode == PlayerTeamMode.Endless) Add<SurviveModeSpawnerRelay>(Obj("SurviveModeSpawnerRelay", level.transform), "_spawnerPool", RelayPool(),
            "_injectionTimings", InjectionTimings((2f, 0.5f, false), (3f, 0.5f, true), (2f, 1.1f, false), (20f, 0.5f, false)));
    }

    /// <summary>Three ground layouts (ice, mud, bare) to pick from each round, and a boss worth five points that waits for the final round.</summary>
    static void Coop(Transform root)
    {
        Data data = Data.Current;
        GameObject grid = Obj("Co-op grid", root);
        grid.AddComponent<Grid>();
        var layouts = new Tilemap[3];
        for (int i = 0; i < layouts.Length; i++)
        {
            layouts[i] = Obj("Layout " + (i + 1), grid.transform).AddComponent<Tilemap>();
            if (i < 2)
                for (int x = -2; x <= 2; x++) layouts[i].SetTile(new Vector3Int(x, -2, 0), i == 0 ? data.IceTile : data.MudTile);
        }
        GameObject boss = Enemy("Co-op boss", root, new Vector2(0, 6), 3, false);
        Set(boss.GetComponent<NonPlayerHealth>(), "PlayerPointsScoredForDefeatingThisHealth", 5);
        Add<CoopRougeManager>(Obj("CoopRougeManager", root), "_randomTilemapSelector", Add<RandomTilemapSelector>(grid, "_tilemapOptions", layouts),
            "_finalRoundBossHealthSources", new[] { boss.GetComponent<NonPlayerHealth>() });
    }

    /// <summary>Timings as (seconds, minimum difficulty, centre stage or else any offscreen side).</summary>
    static Array InjectionTimings(params (float seconds, float difficulty, bool centre)[] timings) =>
        Nested(typeof(SurviveModeSpawnerRelay), "SpawnerInjectionTiming", timings.Select(t => new object[]
            { "_minTimeSecondsSinglePlayer", t.seconds, "_minTimeSecondsMultiplayer", t.seconds, "_minDifficulty", t.difficulty }
            .Concat(t.centre ? new object[] { "_allowedLocationTypes", new[] { SpawnLocationType.CenterStage } } : new object[0]).ToArray()).ToArray());

    /// <summary>A burst turret just inside each edge of the view aiming inwards, and a ring turret placed at random near the centre.</summary>
    static SpawnerRelayPoolSO RelayPool()
    {
        if (_relayData == Data.Current) return _relayPool;
        _relayData = Data.Current;
        using (Engine.BuildPrefabs())
        {
            SpawnerPrefabData Entry(GameObject prefab, SpawnLocationType where, Vector2 at, bool specific) => Set(new SpawnerPrefabData(),
                "_spawnerPrefab", prefab, "_spawnLocationType", where, "_useSpecificPosition", specific, "_specificSpawnPosition", at,
                "_minPositionRange", new Vector2(-2, 1), "_maxPositionRange", new Vector2(2, 3));
            GameObject Side(string name, float angle) =>
                Turret<BurstDirectionSpawner>(name, null, Vector2.zero, BulletType.Standard, 1500, "startingAngle", angle, "bulletsPerBurst", 1).gameObject;
            _relayPool = Asset<SpawnerRelayPoolSO>("SpawnerRelayPool", "_spawnerPrefabs", new[]
            {
                Entry(Side("Left spawner", 0), SpawnLocationType.OffscreenLeft, new Vector2(-16.5f, 1), true),
                Entry(Side("Right spawner", 180), SpawnLocationType.OffscreenRight, new Vector2(16.5f, 1), true),
                Entry(Side("Top spawner", 270), SpawnLocationType.OffscreenTop, new Vector2(0, 9.5f), true),
                Entry(Side("Bottom spawner", 90), SpawnLocationType.OffscreenBottom, new Vector2(0, -7.5f), true),
                Entry(Turret<CircularSpawner>("Centre spawner", null, Vector2.zero, BulletType.Standard, 2500, "_bulletCount", 6).gameObject,
                    SpawnLocationType.CenterStage, Vector2.zero, false),
            });
        }
        return _relayPool;
    }
}
