using UnityEngine;

[CreateAssetMenu(fileName = "PlayerShapePrefabsSO", menuName = "Player Customization/PlayerShapePrefabsHolder")]
public class PlayerShapePrefabsSO : ScriptableObject
{
  [SerializeField] private PlayerMovement[] _playerShapePrefabs = default;

  // Careful as this returns a reference to our prefab, not instantiated or cloned, so modifying it will modify the prefab, use with caution
  public PlayerMovement GetPlayerShapePrefab(PlayerShape shape)
  {
    int index = (int)shape;
    // Index 0 is rejected along with out-of-range values, and anything invalid falls back to index
    // 1, so the array needs at least two entries.
    if (index <= 0 || index >= _playerShapePrefabs.Length)
    {
      Debug.LogError(string.Format("Unable to find player shape for enum value {0} in PlayerShapePrefabsSO: {1}", shape, this));
      index = 1;
    }

    return _playerShapePrefabs[index];
  }
}
