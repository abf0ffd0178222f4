using System;
using UnityEngine;

/// <summary>
/// Individual level record data with best time and score
/// </summary>
[Serializable]
public class LevelRecordData
{
    public float bestTime;
    public int bestScore;

    public LevelRecordData()
    {
        bestTime = 0f;
        bestScore = 0;
    }

    public LevelRecordData(float time, int score)
    {
        bestTime = time;
        bestScore = score;
    }
}

/// <summary>
/// Records data for a specific planet region
/// </summary>
[Serializable]
public class PlanetRecordsData
{
    public PlanetRegionName planetRegion;
    public LevelRecordData[] levelRecords;

    public PlanetRecordsData()
    {
        planetRegion = PlanetRegionName.Space;
        levelRecords = new LevelRecordData[0];
    }

    public PlanetRecordsData(PlanetRegionName region, int levelCount)
    {
        planetRegion = region;
        levelRecords = new LevelRecordData[levelCount];
        // Every slot is filled, so the array holds no null entries.
        for (int i = 0; i < levelCount; i++)
        {
            levelRecords[i] = new LevelRecordData();
        }
    }
}

/// <summary>
/// Save data for single player level records
/// </summary>
[Serializable]
public class SinglePlayerRecordsSaveData
{
    public PlanetRecordsData[] planetRecords;

    public SinglePlayerRecordsSaveData()
    {
        planetRecords = new PlanetRecordsData[0];
    }

    public SinglePlayerRecordsSaveData(int planetCount)
    {
        // The elements are left null, so the caller must fill each one.
        planetRecords = new PlanetRecordsData[planetCount];
    }
}
