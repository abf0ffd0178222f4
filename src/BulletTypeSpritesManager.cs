/*
 * A scene singleton builds a lookup from BulletType to BulletTypeSprites asset in Awake. It
 * answers sprite requests by bullet type and region. When either the type lookup or the region
 * lookup yields nothing, it logs an error and returns a backup sprite.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is responsible for managing the different bullet sprites for each 
/// individual bullet type.
/// </summary>
public class BulletTypeSpritesManager : MonoBehaviour
{
    public static BulletTypeSpritesManager Instance;

    [SerializeField] private List<BulletTypeSprites> bulletVariants;

    private Dictionary<BulletType, BulletTypeSprites> variantLookup;
    
    [SerializeField] private Sprite _backupDefaultSprite;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        variantLookup = new Dictionary<BulletType, BulletTypeSprites>();
        foreach (var variant in bulletVariants)
        {
            // If two assets share a bullet type, the one later in the list wins.
            variantLookup[variant.BulletType] = variant;
        }
    }

    public Sprite GetBulletSprite(BulletType type, PlanetRegionName region)
    {
        if (variantLookup.TryGetValue(type, out var spriteCollection))
        {
            // A null here means the asset has an empty sprite for this region, or for its Space
            // fallback.
            if (spriteCollection.GetSpriteForRegion(region) == null)
            {
                Debug.LogError($"No Sprite found for bullet type {type} in region {region}");
                return _backupDefaultSprite;
            }

            return spriteCollection.GetSpriteForRegion(region);
        }
        
        // Reached when no asset in the list was registered for this bullet type.
        Debug.LogError($"No Sprite variant collection found for bullet type {type} in region {region}");
        return _backupDefaultSprite;
    }
}
