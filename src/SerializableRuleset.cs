/*
 * Plain data form of a user-made ruleset, written by JsonUtility through its public fields and
 * read by the rest of the game through IRulesetData.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableRuleset : IRulesetData
{
    /// <summary>
    /// Last use is kept as DateTime ticks because JsonUtility does not serialize DateTime; LastUsed
    /// converts both ways, and a value of zero reads back as DateTime.MinValue.
    /// </summary>
    public long lastUsedTicks;
    public string rulesetName;
    public int roundsToPlay;
    public bool randomizePlanetOrder;
    public bool randomizeLevelOrder;
    public int planetRegionNameDataSOIntSelected;
    public int planetRegionNameDataSOIntSelectedEndingRouge;
    public float gameDifficultyMultiplier;
    /// <summary>
    /// New rulesets allow skipping levels and disable powerups unless these fields are changed.
    /// </summary>
    public bool allowSkipLevel = true;
    public bool friendlyFireEnabled;
    public bool powerupsEnabled = false;
    
    /// <summary>
    /// Always true; RulesetManager instead checks the type itself to tell custom rulesets from
    /// predefined ones.
    /// </summary>
    public bool IsCustom => true;
    
    public DateTime LastUsed
    {
        get => new DateTime(lastUsedTicks);
        set => lastUsedTicks = value.Ticks;
    }

    public string RulesetName => rulesetName;
    public int RoundsToPlay => roundsToPlay;
    public bool RandomizePlanetOrder => randomizePlanetOrder;
    public bool RandomizeLevelOrder => randomizeLevelOrder;
    public int PlanetRegionNameDataSOIntSelected => planetRegionNameDataSOIntSelected;
    public int PlanetRegionNameDataSOIntSelectedEndingRouge => planetRegionNameDataSOIntSelectedEndingRouge;
    public float GameDifficultyMultiplier => gameDifficultyMultiplier;
    /// <summary>
    /// Fixed at 1 and not saved, so every custom ruleset uses the same base health.
    /// </summary>
    public int BasePlayerMaxHealth => 1;
    public bool FriendlyFireEnabled => friendlyFireEnabled;
    public bool PowerupsEnabled => powerupsEnabled;

    public bool AllowSkipLevel => allowSkipLevel;
}
