using System;

/// <summary>
/// A versus/co-op ruleset, either a predefined Ruleset asset or a custom SerializableRuleset.
/// </summary>
public interface IRulesetData
{
    bool IsCustom { get; }
    DateTime LastUsed { get; set; }
    string RulesetName { get; }
    int RoundsToPlay { get; }
    bool RandomizePlanetOrder { get; }
    bool RandomizeLevelOrder { get; }
    int PlanetRegionNameDataSOIntSelected { get; }
    int BasePlayerMaxHealth { get; }
    bool FriendlyFireEnabled { get; }
    float GameDifficultyMultiplier { get; }
    bool PowerupsEnabled { get; }
    bool AllowSkipLevel { get; }
}
