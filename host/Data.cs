/*
 * Builds, once per boot, the data assets and prefabs the rest of the game reads through
 * Data.Current. Create publishes the new instance before Fill runs. Fill makes assets in an order
 * the later ones depend on: planets and level regions, shapes with their eyes and hats, colours,
 * face sets, unlock lists, rulesets, character faces, achievements, music and power-up sprites,
 * and it ends with the Prefabs partial. SoundClips and BulletPools are built on demand for the
 * scenes that need them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using E7.Introloop;
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using static Make;

/// <summary>
/// The game's data assets and prefabs, the smallest set that lets every job run: made once per boot.
/// </summary>
public partial class Data
{
    public static Data Current { get; private set; }

    public static void Create()
    {
        // Assigned before Fill, so code reached from Fill that reads Data.Current finds this
        // instance rather than null or an earlier boot's.
        Current = new Data();
        using (Engine.BuildPrefabs()) Current.Fill();
    }

    /// <summary>
    /// A 4 by 4 texture at 4 pixels per unit with a centred pivot, so each blank sprite covers one
    /// world unit square; only the name tells them apart.
    /// </summary>
    public static Sprite BlankSprite(string name)
    {
        Sprite s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f);
        s.name = name;
        return s;
    }

    /// <summary>
    /// 44100 samples on one channel at 44100 Hz gives a one-second mono clip, created up front
    /// rather than streamed.
    /// </summary>
    public static AudioClip BlankClip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    public AudioMixer Mixer = new AudioMixer();
    public PlanetRegionNameDataSO Planets;
    public List<LevelRegionSO> LevelRegions = new List<LevelRegionSO>();
    public PlayerShapeDataSO Shapes;
    public PlayerColorDataSO Colors;
    public PlayerFaceSetDataSO FaceSets;
    public MasterCharacterFaceCollection Faces;
    public List<PlayerShapeDataSO> EyesPerShape = new List<PlayerShapeDataSO>();
    public List<PlayerShapeDataSO> HatsPerShape = new List<PlayerShapeDataSO>();
    public DefaultUnlocksConfigSO DefaultUnlocks, DemoUnlocks;
    public List<AchievementDefinition> Achievements = new List<AchievementDefinition>();
    public List<Ruleset> Rulesets = new List<Ruleset>();
    public AssetReference[] MusicReferences;
    public SpriteDatabase PowerUpSprites;
    public GameObject PowerUpPrefab, ScorePopupPrefab, PlayerPrefab, AchievementSlotPrefab, RulesetEntryPrefab;
    public FlameTrailPUPInstance FlameTrailPrefab;
    public Dictionary<BulletType, GameObject> BulletPrefabs = new Dictionary<BulletType, GameObject>();

    /// <summary>Two planets with two levels each are unlocked in the demo; every region has an entry, as LevelManager indexes them by enum value.</summary>
    public static readonly LevelWinCondition[][] Levels =
    {
        new[] { LevelWinCondition.Survive, LevelWinCondition.ReachPointTotal },
        new[] { LevelWinCondition.EarnMostPointsTimed, LevelWinCondition.DefeatNonPlayerHealths },
        new[] { LevelWinCondition.Survive }, new[] { LevelWinCondition.Survive }, new[] { LevelWinCondition.Survive }, new[] { LevelWinCondition.Survive },
    };

    /// <summary>
    /// Makes count instances of T, allowing a non-public parameterless constructor, and sets on
    /// instance i the name/value pairs that fields(i) returns.
    /// </summary>
    static T[] Entries<T>(int count, Func<int, object[]> fields) where T : class =>
        Enumerable.Range(0, count).Select(i => Set((T)Activator.CreateInstance(typeof(T), true), fields(i))).ToArray();

    void Fill()
    {
        // Entry i pairs (PlanetRegionName)i with planetNames[i], so this order must follow the
        // enum's values.
        string[] planetNames = { "Space", "Tundra", "Factory", "Lava", "Spider", "Bouncy", "Random" };
        Planets = Asset<PlanetRegionNameDataSO>("Planets", "assetDataArray",
            Entries<PlanetRegionNameData>(planetNames.Length, i => new object[] { "PlanetRegion", (PlanetRegionName)i, "Name", planetNames[i] }));
        // One LevelRegionSO per row of Levels, named Region0 onward, with a LevelInfo per win
        // condition; Region1, for example, gets EarnMostPointsTimed and then
        // DefeatNonPlayerHealths.
        for (int p = 0; p < Levels.Length; p++)
            LevelRegions.Add(Asset<LevelRegionSO>("Region" + p, "_levels",
                Levels[p].Select(c => Set(new LevelInfo(), "_levelWinCondition", c)).ToArray()));

        string[] shapes = Enum.GetNames(typeof(PlayerShape)); // index = PlayerShape value, None (0) never unlocked
        Shapes = Asset<PlayerShapeDataSO>("Shapes", "assetDataArray", Entries<ShapeAndSpriteData>(shapes.Length, i => new object[]
            { "Name", shapes[i], "Sprite", BlankSprite(shapes[i]), "ShapeStats", Asset<ShapeStats>(shapes[i] + "Stats") }));
        // Six colours, Colour0 (white) to Colour5; unlock lists and achievements refer to them by
        // these indexes.
        Color[] colors = { Color.white, Color.red, Color.blue, Color.green, Color.yellow, Color.magenta };
        Colors = Asset<PlayerColorDataSO>("Colors", "assetDataArray",
            Entries<ColorData>(colors.Length, i => new object[] { "Name", "Colour" + i, "Color", colors[i] }));
        FaceSets = Asset<PlayerFaceSetDataSO>("FaceSets", "assetDataArray", Entries<FaceSetData>(3, i => new object[] { "Name", "Faces" + i }));
        // Eyes and hats are kept per shape, one list entry per PlayerShape value, each with three
        // choices.
        for (int s = 0; s < shapes.Length; s++)
        {
            EyesPerShape.Add(Asset<PlayerShapeDataSO>("Eyes" + s, "assetDataArray", Entries<ShapeAndSpriteData>(3, i => new object[] { "Name", "Eyes" + i, "Sprite", BlankSprite("Eyes" + i) })));
            HatsPerShape.Add(Asset<PlayerShapeDataSO>("Hats" + s, "assetDataArray", Entries<ShapeAndSpriteData>(3, i => new object[] { "Name", "Hat" + i, "Sprite", BlankSprite("Hat" + i) })));
        }
        // Unlock lists hold indexes into the arrays above. Each achievement below unlocks an item
        // that the demo lists leave out and the full defaults include: hat 2, colour 5 and planet
        // 2.
        DemoUnlocks = Asset<DefaultUnlocksConfigSO>("DemoUnlocks", "defaultPlanetRegions", new List<int> { 0, 1 }, "defaultShapes", new List<int> { 1, 2, 3 },
            "defaultColors", new List<int> { 1, 2, 3, 4 }, "defaultFaceSets", new List<int> { 1, 2 }, "defaultEyes", new List<int> { 1, 2 }, "defaultHats", new List<int> { 0, 1 });
        DefaultUnlocks = Asset<DefaultUnlocksConfigSO>("DefaultUnlocks", "defaultPlanetRegions", new List<int> { 0, 1, 2 }, "defaultShapes", new List<int> { 1, 2, 3, 4 },
            "defaultColors", new List<int> { 1, 2, 3, 4, 5 }, "defaultFaceSets", new List<int> { 0, 1, 2 }, "defaultEyes", new List<int> { 0, 1, 2 }, "defaultHats", new List<int> { 0, 1, 2 });

        // Rulesets must exist before the faces below, which index them modulo Rulesets.Count; with
        // an empty list that modulo would throw. Quick's 1.2 multiplier is the value at which
        // Space's hard turret is enabled.
        Rulesets.Add(Asset<Ruleset>("Classic", "_rulesetName", "Classic", "_roundsToPlay", 3, "_gameDifficultyMultiplier", 1f, "_powerupsEnabled", true));
        Rulesets.Add(Asset<Ruleset>("Quick", "_rulesetName", "Quick", "_roundsToPlay", 1, "_gameDifficultyMultiplier", 1.2f, "_allowSkipLevel", true, "_planetRegionNameDataSOIntSelected", 1));
        // Three character face sets; rougeRuleset cycles through the rulesets, so with two of them
        // face 0 gets Classic, face 1 Quick and face 2 Classic.
        Faces = Asset<MasterCharacterFaceCollection>("Faces", "allCharacterFaces", Enumerable.Range(0, 3).Select(i => new CharacterFaceSet
        {
            characterName = (CharacterName)i, defaultFace = BlankSprite("Face" + i), happyFace = BlankSprite("Happy" + i), hitFace = BlankSprite("Hit" + i),
            rougeRuleset = Rulesets[i % Rulesets.Count],
        }).ToArray());

        Achievements.Add(Asset<AchievementDefinition>("FirstWin", "achievementID", "FIRST_WIN", "achievementName", "First win", "description", "Win a versus match.",
            "category", AchievementCategory.Competitive, "displayOrder", 1, "unlockName", "Hat", "unlockType", UnlockableType.PlayerHat, "unlockIndex", 2));
        Achievements.Add(Asset<AchievementDefinition>("Survivor", "achievementID", "SURVIVOR", "achievementName", "Survivor", "description", "Survive ten endless waves.",
            "category", AchievementCategory.Challenge, "displayOrder", 1, "type", AchievementType.ProgressBased, "targetValue", 10, "unlockName", "Colour", "unlockType", UnlockableType.PlayerColor, "unlockIndex", 5));
        Achievements.Add(Asset<AchievementDefinition>("Tourist", "achievementID", "TOURIST", "achievementName", "Tourist", "description", "Play every planet.",
            "category", AchievementCategory.Completion, "displayOrder", 1, "unlockName", "Planet", "unlockType", UnlockableType.PlanetRegion, "unlockIndex", 2));
        foreach (AchievementDefinition a in Achievements) a.achievementIcon = BlankSprite(a.name + "Icon");

        // Slot 0 of MusicReferences stays null. Each later MusicName gets a key of the form
        // music/<name>, an AssetReference to that key, and an IntroloopAudio with a blank clip
        // registered under the same key.
        int music = Enum.GetValues(typeof(MusicName)).Length;
        MusicReferences = new AssetReference[music];
        for (int i = 1; i < music; i++)
        {
            string key = "music/" + (MusicName)i;
            MusicReferences[i] = new AssetReference(key);
            IntroloopAudio audio = ScriptableObject.CreateInstance<IntroloopAudio>();
            audio.name = ((MusicName)i).ToString();
            audio.AudioClip = BlankClip(audio.name);
            Addressables.Register(key, audio);
        }

        // One blank sprite per PowerUpType, in the enum's name order and named after each type.
        PowerUpSprites = Asset<SpriteDatabase>("PowerUpSprites", "_sprites", Enum.GetNames(typeof(PowerUpType)).Select(BlankSprite).ToArray());
        // Called last, once every asset above exists.
        Prefabs();
    }

    /// <summary>
    /// One SoundManager.SoundClip per SoundType, each with a blank clip named after its type, built
    /// by name through Nested and returned as an Array.
    /// </summary>
    public Array SoundClips() => Nested(typeof(SoundManager), "SoundClip",
        ((SoundType[])Enum.GetValues(typeof(SoundType))).Select(t => new object[] { "soundType", t, "clip", BlankClip(t.ToString()) }).ToArray());

    /// <summary>
    /// One BulletTypePool per entry of BulletPrefabs, each owning a new pool named after its type,
    /// such as StandardBullets, under parent.
    /// </summary>
    public object BulletPools(Transform parent)
    {
        Array pools = Nested(typeof(BulletPoolManager), "BulletTypePool",
            BulletPrefabs.Select(pair => new object[] { "bulletType", pair.Key, "pool", Scenes.Pool(pair.Key + "Bullets", parent, pair.Value) }).ToArray());
        // Nested yields an Array whose element type is only known at run time, so a List of that
        // type is made by reflection and filled. The result can then be assigned to a field of
        // that list type; with no bullet prefabs the list is empty.
        var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(pools.GetType().GetElementType()));
        foreach (object pool in pools) list.Add(pool);
        return list;
    }

    partial void Prefabs();
}
