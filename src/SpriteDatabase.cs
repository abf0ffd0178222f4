/*
 * Stores an editor-assigned sprite array as an asset and returns the sprite at an index, or null
 * with a warning.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SpriteDatabase", menuName = "General SO/SpriteDatabase")]
public class SpriteDatabase : ScriptableObject
{
    [SerializeField] private Sprite[] _sprites;

    public Sprite GetSprite(int index)
    {
        // Negative or too-large indexes and empty slots all reach the warning.
        if (index >= 0 && index < _sprites.Length && _sprites[index] != null)
        {
            return _sprites[index];
        }

        Debug.LogWarning($"No sprite found for index: {index}. Check your SpriteDatabase.");
        return null;
    }
}
