/*
 * A ScriptableObject asset maps each PlanetRegionName to a sprite for one BulletType, kept as an
 * inspector-edited list and copied into a dictionary for lookups. The dictionary is rebuilt in
 * OnEnable and after every inspector edit. Before that rebuild, the list is padded or trimmed so
 * it holds one entry per enum value, with entry i tagged as enum value i.
 */
using UnityEngine;
using System.Collections.Generic;
using Mole.BasicScriptableObjects;

/// <summary>
/// A scriptable object that holds the sprites for each region variant of a given bullet type.
/// </summary>
[CreateAssetMenu(fileName = "BulletTypeSprites", menuName = "General SO/Bullet Type Sprites")]
public class BulletTypeSprites : ScriptableObject
{
    [SerializeField] private BulletType _bulletType;

    [SerializeField]
    private List<RegionSpriteMapping> regionSprites;

    private Dictionary<PlanetRegionName, Sprite> spriteLookup;

    public BulletType BulletType => _bulletType;

    private void OnEnable()
    {
        BuildDictionary();
    }

    private void OnValidate()
    {
        EnsureCorrectRegionListSize();
        BuildDictionary();
    }

    /// <summary>
    /// In the inspector, make sure the number of regions listed matches the number there 
    /// are region names.
    /// </summary>
    private void EnsureCorrectRegionListSize()
    {
        var regionValues = System.Enum.GetValues(typeof(PlanetRegionName));
        while (regionSprites.Count < regionValues.Length)
        {
            // A new entry takes the next index as its region. The loop below reassigns all regions
            // anyway.
            regionSprites.Add(new RegionSpriteMapping { region = (PlanetRegionName)regionSprites.Count});
        }

        while (regionSprites.Count > regionValues.Length)
        {
            regionSprites.RemoveAt(regionSprites.Count - 1);
        }

        // The region is forced to match the list index. With three enum values, entries 0, 1 and 2
        // map to (PlanetRegionName)0, 1 and 2, so any region picked by hand in the inspector is
        // overwritten.
        for (var i = 0; i < regionSprites.Count; i++)
        {
            regionSprites[i].region = (PlanetRegionName)i;
        }
    }

    private void BuildDictionary()
    {
        spriteLookup = new Dictionary<PlanetRegionName, Sprite>();
        foreach (var mapping in regionSprites)
        {
            // The indexer assignment means a duplicate region keeps the later entry's sprite
            // instead of throwing.
            spriteLookup[mapping.region] = mapping.sprite;
        }
    }

    public Sprite GetSpriteForRegion(PlanetRegionName region)
    {
        // A region missing from the dictionary falls back to the Space entry's sprite. A listed
        // region whose sprite was left empty returns null, and the caller must handle that.
        return spriteLookup.TryGetValue(region, out var result) ? result : spriteLookup[PlanetRegionName.Space];
    }
}

[System.Serializable]
public class RegionSpriteMapping
{
    public PlanetRegionName region;
    public Sprite sprite;
}
