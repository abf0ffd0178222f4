/*
 * Keeps single-player best times and scores in the LevelRegionSO assets and persists them to one
 * JSON file under the persistent data path. Initialize must run once first, because it stores the
 * region array that every other call indexes by (int)PlanetRegionName. LoadRecords copies file
 * entries into the regions. SaveRecords rebuilds the whole snapshot from the regions and
 * overwrites the file, so the regions hold the live records. TryUpdateRecord changes only the
 * in-memory region, so a later SaveRecords call is needed to keep a new record.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Manages saving and loading of single-player level records across all planets.
/// Handles persistence to disk for personal best times and scores.
/// </summary>
public static class SinglePlayerRecordsManager
{
    #region Fields

    /// <summary>
    /// Array slot i must hold the region whose PlanetRegionName value is i, since loading, saving
    /// and lookups all map enum values to indices this way.
    /// </summary>
    private static LevelRegionSO[] _allLevelRegions;
    /// <summary>
    /// The snapshot written to disk, rebuilt on each save.
    /// </summary>
    private static SinglePlayerRecordsSaveData _saveData;
    private static bool _isInitialized = false;

    private static readonly string SaveFilePath = Path.Combine(Application.persistentDataPath, "SinglePlayerRecords.json");

    /// <summary>
    /// Save and default building always loop over exactly this many planet slots. Slots past the
    /// end of the region array, or with a null region, are never assigned.
    /// </summary>
    private const int PLANET_COUNT = 6;

    #endregion

    #region Initialization

    /// <summary>
    /// Initialize the manager with references to all level regions.
    /// Must be called before any Save/Load operations.
    /// </summary>
    public static void Initialize(LevelRegionSO[] allLevelRegions)
    {
        // A second call is ignored even with a different array, so the first array stays in use.
        if (_isInitialized)
        {
            Debug.LogWarning("SinglePlayerRecordsManager already initialized. Skipping.");
            return;
        }

        // The array reference is stored, not copied, and it must not be null because the loop
        // below walks it.
        _allLevelRegions = allLevelRegions;
        
        // Initialize all region arrays to proper sizes
        foreach (LevelRegionSO region in _allLevelRegions)
        {
            if (region != null)
            {
                region.InitializeRecordArrays();
            }
        }

        _isInitialized = true;
        Debug.Log("SinglePlayerRecordsManager initialized.");
    }

    #endregion

    #region Save/Load

    /// <summary>
    /// Load all records from disk and apply to LevelRegionSOs.
    /// </summary>
    public static void LoadRecords()
    {
        if (!_isInitialized)
        {
            Debug.LogError("SinglePlayerRecordsManager not initialized. Call Initialize() first.");
            return;
        }

        if (File.Exists(SaveFilePath))
        {
            try
            {
                string json = File.ReadAllText(SaveFilePath);
                // Malformed JSON throws and lands in the catch below. A null result skips the
                // apply step and logs nothing.
                _saveData = JsonUtility.FromJson<SinglePlayerRecordsSaveData>(json);

                // Apply loaded data to level regions
                if (_saveData != null && _saveData.planetRecords != null)
                {
                    foreach (var planetData in _saveData.planetRecords)
                    {
                        int regionIndex = (int)planetData.planetRegion;
                        
                        // Entries whose planet value falls outside the region array are skipped
                        // silently.
                        if (regionIndex >= 0 && regionIndex < _allLevelRegions.Length)
                        {
                            LevelRegionSO region = _allLevelRegions[regionIndex];
                            
                            if (region != null && planetData.levelRecords != null)
                            {
                                // Records are matched to levels by their position in the saved
                                // array, so reordering a region's levels moves its saved records.
                                for (int i = 0; i < planetData.levelRecords.Length; i++)
                                {
                                    LevelRecordData recordData = planetData.levelRecords[i];
                                    region.SetLevelRecord(i, recordData.bestTime, recordData.bestScore);
                                }
                            }
                        }
                    }

                    Debug.Log($"Loaded single player records from {SaveFilePath}");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to load single player records: {e.Message}");
                // Only the in-memory snapshot is reset here. The regions keep their current values
                // and the file on disk is left as it was.
                InitializeDefaultSaveData();
            }
        }
        else
        {
            // No save file exists, create default
            InitializeDefaultSaveData();
            Debug.Log("No existing single player records found. Initialized with defaults.");
        }
    }

    /// <summary>
    /// Save all current records to disk.
    /// </summary>
    public static void SaveRecords()
    {
        if (!_isInitialized)
        {
            Debug.LogError("SinglePlayerRecordsManager not initialized. Cannot save.");
            return;
        }

        try
        {
            // Starts from a fresh snapshot each time, so anything removed from the regions is also
            // dropped from the file.
            _saveData = new SinglePlayerRecordsSaveData(PLANET_COUNT);

            // Collect data from all level regions
            for (int planetIndex = 0; planetIndex < PLANET_COUNT; planetIndex++)
            {
                if (planetIndex < _allLevelRegions.Length)
                {
                    LevelRegionSO region = _allLevelRegions[planetIndex];
                    
                    if (region != null)
                    {
                        int levelCount = region.LevelCount;
                        PlanetRecordsData planetData = new PlanetRecordsData((PlanetRegionName)planetIndex, levelCount);

                        for (int levelIndex = 0; levelIndex < levelCount; levelIndex++)
                        {
                            var (bestTime, bestScore) = region.GetLevelRecord(levelIndex);
                            planetData.levelRecords[levelIndex] = new LevelRecordData(bestTime, bestScore);
                        }

                        _saveData.planetRecords[planetIndex] = planetData;
                    }
                }
            }

            // Pretty-printed JSON, and WriteAllText replaces the whole file.
            string json = JsonUtility.ToJson(_saveData, true);
            File.WriteAllText(SaveFilePath, json);

            Debug.Log($"Saved single player records to {SaveFilePath}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to save single player records: {e.Message}");
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Try to update a record if the new attempt is better.
    /// Returns true if a new record was set.
    /// </summary>
    public static bool TryUpdateRecord(PlanetRegionName region, int levelIndex, LevelWinCondition winCondition, float time, int score)
    {
        if (!_isInitialized)
        {
            Debug.LogError("SinglePlayerRecordsManager not initialized. Cannot update record.");
            return false;
        }

        int regionIndex = (int)region;
        if (regionIndex < 0 || regionIndex >= _allLevelRegions.Length)
        {
            Debug.LogWarning($"Invalid region index: {regionIndex}");
            return false;
        }

        LevelRegionSO regionSO = _allLevelRegions[regionIndex];
        if (regionSO == null)
        {
            Debug.LogWarning($"LevelRegionSO is null for region {region}");
            return false;
        }

        if (levelIndex < 0 || levelIndex >= regionSO.LevelCount)
        {
            Debug.LogWarning($"Invalid level index: {levelIndex} for region {region}");
            return false;
        }

        // A new record replaces both stored values with this attempt's time and score. For
        // example, in Survive a longer time also overwrites the score, even if that score is
        // lower.
        var (currentTime, currentScore) = regionSO.GetLevelRecord(levelIndex);
        bool isNewRecord = false;

        // Determine if this is a new record based on win condition
        switch (winCondition)
        {
            case LevelWinCondition.Survive:
                // Survival: longer time is better
                if (time > currentTime)
                {
                    isNewRecord = true;
                }
                break;

            case LevelWinCondition.ReachPointTotal:
            case LevelWinCondition.DefeatNonPlayerHealths:
                // These are timed races/battles: lower time is better
                if (currentTime == 0 || time > 0 && time < currentTime)
                {
                    isNewRecord = true;
                }
                break;

            case LevelWinCondition.EarnMostPointsTimed:
                // Timed point scoring: higher score is better
                if (score > currentScore)
                {
                    isNewRecord = true;
                }
                break;
        }

        // Win conditions without a case leave isNewRecord false and never store anything.
        if (isNewRecord)
        {
            regionSO.SetLevelRecord(levelIndex, time, score);
            Debug.Log($"New record! {region} Level {levelIndex}: Time={time:F2}s, Score={score}");
        }

        return isNewRecord;
    }

    /// <summary>
    /// Get a specific record.
    /// </summary>
    public static LevelRecordData GetRecord(PlanetRegionName region, int levelIndex)
    {
        if (!_isInitialized)
        {
            Debug.LogError("SinglePlayerRecordsManager not initialized.");
            // Invalid input returns a blank record rather than throwing, so callers cannot tell a
            // bad index from an empty record.
            return new LevelRecordData();
        }

        int regionIndex = (int)region;
        if (regionIndex < 0 || regionIndex >= _allLevelRegions.Length)
        {
            return new LevelRecordData();
        }

        LevelRegionSO regionSO = _allLevelRegions[regionIndex];
        if (regionSO == null || levelIndex < 0 || levelIndex >= regionSO.LevelCount)
        {
            return new LevelRecordData();
        }

        var (bestTime, bestScore) = regionSO.GetLevelRecord(levelIndex);
        return new LevelRecordData(bestTime, bestScore);
    }

    /// <summary>
    /// Check if a level record exists and is valid.
    /// </summary>
    public static bool HasValidRecord(PlanetRegionName region, int levelIndex, LevelWinCondition winCondition)
    {
        // A blank record from a bad index goes through the same checks as a stored one.
        var record = GetRecord(region, levelIndex);

        switch (winCondition)
        {
            case LevelWinCondition.Survive:
                return record.bestTime > 0;

            case LevelWinCondition.ReachPointTotal:
            case LevelWinCondition.DefeatNonPlayerHealths:
                // Times at or above 3540 count as invalid here: 3539.9 passes, and 3540 does not.
                return record.bestTime > 0 && record.bestTime < 3540f;

            case LevelWinCondition.EarnMostPointsTimed:
                return record.bestScore > 0;

            default:
                return false;
        }
    }

    #endregion

    #region Debug Helpers

    /// <summary>
    /// Reset all records to default values. Use for testing.
    /// </summary>
    public static void DebugResetAllRecords()
    {
        if (!_isInitialized)
        {
            Debug.LogError("SinglePlayerRecordsManager not initialized. Cannot reset.");
            return;
        }

        // SaveRecords rebuilds the file from the regions, so the regions are cleared to the default
        // (0, 0) records first.
        InitializeDefaultSaveData();
        foreach (LevelRegionSO region in _allLevelRegions)
        {
            // The null test sits in the loop condition, so null regions are skipped without a
            // separate branch.
            for (int i = 0; region != null && i < region.LevelCount; i++)
            {
                region.SetLevelRecord(i, 0f, 0);
            }
        }
        // Writes the zeroed regions to disk, replacing any saved records.
        SaveRecords();

        Debug.Log("All single player records have been reset.");
    }

    /// <summary>
    /// Fills the snapshot with blank records for each region that exists, without touching the
    /// region assets.
    /// </summary>
    private static void InitializeDefaultSaveData()
    {
        _saveData = new SinglePlayerRecordsSaveData(PLANET_COUNT);

        // Initialize with all default values
        for (int i = 0; i < PLANET_COUNT; i++)
        {
            if (i < _allLevelRegions.Length)
            {
                LevelRegionSO region = _allLevelRegions[i];
                if (region != null)
                {
                    int levelCount = region.LevelCount;
                    _saveData.planetRecords[i] = new PlanetRecordsData((PlanetRegionName)i, levelCount);

                    for (int j = 0; j < levelCount; j++)
                    {
                        _saveData.planetRecords[i].levelRecords[j] = new LevelRecordData();
                    }
                }
            }
        }
    }

    #endregion
}
