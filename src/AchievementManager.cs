using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the achievement definitions and their unlocked state and progress, which come from the
/// encrypted save read through AchievementPersistence. Lives on the GameManager object, whose Awake
/// calls Initialize.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    public static AchievementManager Instance { get; private set; }

    /// <summary>
    /// Raised with the definition of an achievement when it becomes unlocked.
    /// </summary>
    public static event Action<AchievementDefinition> OnAchievementUnlocked;

    [SerializeField] private List<AchievementDefinition> _achievementDefinitions = new List<AchievementDefinition>();

    private UnlockSaveData _saveData;

    /// <summary>
    /// Loads the save (a missing or unreadable file starts fresh), gives every definition a save
    /// entry, then has the UnlockManager on the same object apply the unlocks from that save.
    /// </summary>
    public void Initialize()
    {
        // Set first: UnlockManager looks definitions up through Instance while applying unlocks.
        Instance = this;

        _saveData = AchievementPersistence.LoadUnlockData() ?? new UnlockSaveData();

        foreach (AchievementDefinition definition in _achievementDefinitions)
        {
            if (definition != null && GetSaveEntry(definition.achievementID) == null)
            {
                _saveData.achievements.Add(new AchievementSaveData(definition.achievementID));
            }
        }

        UnlockManager unlockManager = GetComponent<UnlockManager>();
        if (unlockManager != null)
        {
            unlockManager.InitializeUnlocks(_saveData);
        }
    }

    /// <summary>
    /// All definitions, by category and then display order.
    /// </summary>
    public List<AchievementDefinition> GetAllAchievementsSorted()
    {
        return _achievementDefinitions
            .Where(definition => definition != null)
            .OrderBy(definition => (int)definition.category)
            .ThenBy(definition => definition.displayOrder)
            .ToList();
    }

    /// <summary>
    /// Null for an id that no definition has.
    /// </summary>
    public AchievementDefinition GetAchievementDefinition(string achievementID)
    {
        return _achievementDefinitions.FirstOrDefault(definition => definition != null && definition.achievementID == achievementID);
    }

    public bool IsAchievementUnlocked(string achievementID)
    {
        return GetSaveEntry(achievementID)?.isUnlocked ?? false;
    }

    public int GetAchievementProgress(string achievementID)
    {
        return GetSaveEntry(achievementID)?.currentProgress ?? 0;
    }

    private AchievementSaveData GetSaveEntry(string achievementID)
    {
        if (_saveData == null || _saveData.achievements == null)
        {
            return null;
        }

        return _saveData.achievements.Find(entry => entry.achievementID == achievementID);
    }
}
