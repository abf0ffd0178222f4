/*
 * Region asset holding an inspector-set list of levels, each mapped by index to its win condition.
 * It also keeps best-time and best-score arrays at runtime, which are not saved into the asset.
 * InitializeRecordArrays must run once before SetLevelRecord or GetLevelRecord, or those calls log
 * an error and do nothing. HasValidRecord reads the starting values set by initialization to tell
 * a real record from no record, and the check depends on the win condition.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BLANKLevelRegion", menuName = "Level System/Level Region")]
public class LevelRegionSO : ScriptableObject
{
    [SerializeField]
    private LevelInfo[] _levels = default;

    // Runtime record tracking
    [System.NonSerialized]
    private float[] _levelBestTimes = null;
    [System.NonSerialized]
    private int[] _levelBestScores = null;
    /// <summary>
    /// Guards every record accessor; only InitializeRecordArrays sets it, and nothing here clears
    /// it.
    /// </summary>
    [System.NonSerialized]
    private bool _recordsInitialized = false;

    public int LevelCount => _levels.Length;

    public LevelWinCondition GetLevelWinConditionAtIndex(int index)
    {
        // Index -1 is special-cased to Survive without touching the level array.
        if (index == -1)
        {
            return LevelWinCondition.Survive;
        }

        var level = GetLevelAtIndex(index);
        return level.LevelWinCondition;
    }

    private LevelInfo GetLevelAtIndex(int index)
    {
        if (index < 0 || index >= _levels.Length)
        {
            Debug.LogError($"Index {index} is out of range for levels in {name}. Total levels: {_levels.Length}");
            return null;
        }

        return _levels[index];
    }

    /// <summary>
    /// Initialize runtime record arrays.
    /// </summary>
    public void InitializeRecordArrays()
    {
        if (_recordsInitialized)
        {
            Debug.LogWarning($"Records already initialized for {name}");
            return;
        }

        // Arrays are sized to match _levels so record indices line up with level indices.
        _levelBestTimes = new float[_levels.Length];
        _levelBestScores = new int[_levels.Length];
        
        for (int i = 0; i < _levels.Length; i++)
        {
            LevelWinCondition winCondition = _levels[i].LevelWinCondition;
            
            // Survive and EarnMostPointsTimed start at zero so any positive result reads as a
            // record; other conditions start at 3540, the same value HasValidRecord treats as no
            // record.
            if (winCondition == LevelWinCondition.Survive || winCondition == LevelWinCondition.EarnMostPointsTimed)
            {
                // Higher values are better
                _levelBestTimes[i] = 0f;
                _levelBestScores[i] = 0;
            }
            else
            {
                // Lower times are better, so start with a very high time (59 minutes)
                _levelBestTimes[i] = 3540f; // 59 minutes in seconds
                _levelBestScores[i] = 0; // defeat health conditions don't track scores
            }
        }

        _recordsInitialized = true;
    }

    /// <summary>
    /// Set a record for a specific level.
    /// </summary>
    public void SetLevelRecord(int levelIndex, float time, int score)
    {
        // Writes before initialization are refused because both arrays are still null.
        if (!_recordsInitialized)
        {
            Debug.LogError($"Records not initialized for {name}. Call InitializeRecordArrays() first.");
            return;
        }

        if (levelIndex < 0 || levelIndex >= _levels.Length)
        {
            Debug.LogError($"Invalid level index {levelIndex} for {name}");
            return;
        }

        // Both values are overwritten without comparing them to the stored record.
        _levelBestTimes[levelIndex] = time;
        _levelBestScores[levelIndex] = score;
    }

    /// <summary>
    /// Get the record for a specific level. Returns (time, score) tuple.
    /// </summary>
    public (float time, int score) GetLevelRecord(int levelIndex)
    {
        // Both failure paths return (0f, 0), which looks the same as an empty Survive record.
        if (!_recordsInitialized)
        {
            Debug.LogError($"Records not initialized for {name}. Call InitializeRecordArrays() first.");
            return (0f, 0);
        }

        if (levelIndex < 0 || levelIndex >= _levels.Length)
        {
            Debug.LogError($"Invalid level index {levelIndex} for {name}");
            return (0f, 0);
        }

        return (_levelBestTimes[levelIndex], _levelBestScores[levelIndex]);
    }

    /// <summary>
    /// Check if a level has a valid record
    /// </summary>
    public bool HasValidRecord(int levelIndex)
    {
        // Queries that are uninitialized or out of range report no record without logging.
        if (!_recordsInitialized || levelIndex < 0 || levelIndex >= _levels.Length)
        {
            return false;
        }

        LevelWinCondition winCondition = _levels[levelIndex].LevelWinCondition;
        float time = _levelBestTimes[levelIndex];
        int score = _levelBestScores[levelIndex];

        switch (winCondition)
        {
            case LevelWinCondition.Survive:
                return time > 0f;
            // Example: a ReachPointTotal level still holding 3540f returns false, and after
            // SetLevelRecord(i, 42.5f, 0) it returns true.
            case LevelWinCondition.ReachPointTotal:
            case LevelWinCondition.DefeatNonPlayerHealths:
                return time > 0f && time < 3540f;
            case LevelWinCondition.EarnMostPointsTimed:
                return score > 0;
            default:
                return false;
        }
    }
}
