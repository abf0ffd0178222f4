/*
 * Defines a preset match ruleset as a ScriptableObject asset filled in the inspector and exposed
 * read-only through IRulesetData. It always reports itself as not custom and gives a base maximum
 * health of 1.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Ruleset", menuName = "Game Data/Ruleset")]
public class Ruleset : ScriptableObject, IRulesetData {
    [SerializeField] private string _rulesetName;
    [SerializeField] private int _roundsToPlay;
    [SerializeField] private bool _randomizePlanetOrder;
    [SerializeField] private bool _randomizeLevelOrder;
    [SerializeField] private int _planetRegionNameDataSOIntSelected;
    [SerializeField] private int _planetRegionNameDataSOIntSelectedEndingRouge;

    /// <summary>
    /// The inspector slider limits the multiplier to between 0.5 and 1.5, with 1 as the default.
    /// </summary>
    [SerializeField, Range(0.5f, 1.5f)] private float _gameDifficultyMultiplier = 1.0f;
    [SerializeField] private bool _friendlyFireEnabled;
    [SerializeField] private bool _allowSkipLevel = true;
    [SerializeField] private bool _allowHealthHandicap;
    [SerializeField] private bool _powerupsEnabled = false;

    /// <summary>
    /// Private and not marked SerializeField, so Unity does not save it in the asset, and LastUsed
    /// lives only in memory.
    /// </summary>
    private long lastUsedTicks;


    public bool IsCustom => false;
    public DateTime LastUsed {
        // Before any set, ticks are 0 and LastUsed reads as DateTime.MinValue.
        get => new DateTime(lastUsedTicks);
        set => lastUsedTicks = value.Ticks;
    }
    public string RulesetName => _rulesetName;

    public int RoundsToPlay => _roundsToPlay;
    public bool RandomizePlanetOrder => _randomizePlanetOrder;
    public bool RandomizeLevelOrder => _randomizeLevelOrder;

    public int PlanetRegionNameDataSOIntSelected => _planetRegionNameDataSOIntSelected;
    public int PlanetRegionNameDataSOIntSelectedEndingRouge => _planetRegionNameDataSOIntSelectedEndingRouge;

    public int BasePlayerMaxHealth => 1;

    public bool FriendlyFireEnabled => _friendlyFireEnabled;
    public float GameDifficultyMultiplier => _gameDifficultyMultiplier;
    public bool PowerupsEnabled => _powerupsEnabled;
    public bool AllowSkipLevel => _allowSkipLevel;
}
