using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "New Terrain Tile", menuName = "Tiles/TerrainTile")]
public class TerrainTile : UnityEngine.Tilemaps.Tile
{
    public PhysicsMaterial2D physicsMaterial; // set in inspector
    public float speedMultiplier = 1.0f;
    public float dashSpeedMultiplier = 1.0f;

    /// <summary>
    /// Multiplies the material's base drag; 1 leaves it as is.
    /// </summary>
    public float linearDragMultiplier = 1.0f;  // base drag from material will be multiplied by this

    /// <summary>
    /// Zero vector leaves tiles with no push.
    /// </summary>
    public Vector2 conveyorForce = Vector2.zero; // zero means no conveyor effect

    [Header("Placement Priority")]
    public int placementPriority = 0;     // high numbers draw on top
}
