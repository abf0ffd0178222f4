using UnityEngine;

/// <summary>
/// One achievement: its id (matched against the save data and, with a prefix, Steam), how it is
/// shown in the achievement menu, and the item it unlocks.
/// </summary>
[CreateAssetMenu(fileName = "NewAchievement", menuName = "Achievements/Achievement Definition")]
public class AchievementDefinition : ScriptableObject
{
    public string achievementID;
    public string achievementName;
    public string description;
    public Sprite achievementIcon;
    public AchievementCategory category;
    /// <summary>
    /// Order within the category in the achievement menu.
    /// </summary>
    public int displayOrder;
    public AchievementType type;
    /// <summary>
    /// Progress needed for a ProgressBased achievement.
    /// </summary>
    public int targetValue;

    [Header("Reward")]
    public UnlockableType unlockType;
    public int unlockIndex;
    public string unlockName;

    public string GetLocalizedName() => achievementName;
    public string GetLocalizedDescription() => description;
    public string GetLocalizedUnlockName() => unlockName;
}
