/*
 * Serializable customization entries: each has an inspector-set Name and an IsUnlocked flag, and
 * subclasses add a sprite, shape stats or a color; FaceSetData adds nothing.
 */
using UnityEngine;

[System.Serializable]
public abstract class AssetData
{
    [field: SerializeField] public string Name { get; private set; }
    /// <summary>
    /// A public field, unlike Name, so code can change it at runtime.
    /// </summary>
    public bool IsUnlocked; // If true, this asset can be customized in the menu
}

[System.Serializable]
public class SpriteData : AssetData
{
    [field: SerializeField] public Sprite Sprite { get; private set; }
}

[System.Serializable]
public class ShapeAndSpriteData : SpriteData
{
    [field: SerializeField] public ShapeStats ShapeStats { get; private set; }

}

[System.Serializable]
public class ColorData : AssetData
{
    [field: SerializeField] public Color Color { get; private set; }
}

[System.Serializable]
public class FaceSetData : AssetData
{

}
