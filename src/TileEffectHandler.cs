using UnityEngine;

/// <summary>
/// A reusable component that handles TerrainTile effects for both player and enemy entities.
/// Responsible for managing effects when entities step on different tiles.
/// </summary>
public class TileEffectHandler
{
    private PlayerMovement _playerMovement;
    private Rigidbody2D _rigidbody;
    private TerrainTile _currentTile;
    private float _baseLinearDrag;
    private PhysicsMaterial2D _physicsMaterial;

    // Properties for accessing rigidbody
    private Rigidbody2D RigidbodyToUse => _playerMovement != null ? _playerMovement.Rigidbody : _rigidbody;
    
    /// <summary>
    /// Enemies built through the Rigidbody2D constructor always use 1, so bullet time never changes
    /// their drag.
    /// </summary>
    private float BulletTimeMultiplier => _playerMovement != null ? _playerMovement.PowerUpHandler.BulletTimeBaseMultiplier : 1.0f;

    // Effect multipliers that can be accessed by others
    private float _baseSpeedMultiplier = 1.0f;
    private float _dashSpeedMultiplier = 1.0f;
    private float _linearDragMultiplier = 1.0f;

    // Public properties to access effect values
    public float BaseSpeedMultiplier => _baseSpeedMultiplier;
    public float DashSpeedMultiplier => _dashSpeedMultiplier;
    public float LinearDragMultiplier => _linearDragMultiplier;
    public PhysicsMaterial2D PhysicsMaterial => _physicsMaterial;

    public TileEffectHandler(PlayerMovement playerMovement, float baseLinearDrag)
    {
        _playerMovement = playerMovement;
        _baseLinearDrag = baseLinearDrag;
        ResetToDefault();
    }

    public TileEffectHandler(Rigidbody2D rigidbody, float baseLinearDrag)
    {
        _rigidbody = rigidbody;
        _baseLinearDrag = baseLinearDrag;
        ResetToDefault();
    }

    /// <summary>
    /// Updates the tile effect handler with new base drag values (e.g., when power-ups expire)
    /// </summary>
    public void UpdateBaseLinearDrag(PlayerMovement playerMovement, float baseLinearDrag)
    {
        // Only the player this handler was built for updates the base; otherwise the call does
        // nothing.
        if (_playerMovement == playerMovement)
        {
            _baseLinearDrag = baseLinearDrag;
            // Immediately apply the new base drag
            RigidbodyToUse.linearDamping = _baseLinearDrag;
        }
    }

    /// <summary>
    /// Updates the current tile effects by checking for a TerrainTile at the entity's position
    /// </summary>
    public void UpdateTileEffects(Vector3 position)
    {
        
        // Throws if no LevelManager instance exists, unlike TerrainPlacementComponent, which
        // checks for null.
        var tilemap = LevelManager.Instance.ActiveTilemap;
        if (tilemap == null)
        {
            return;
        }
        
        // Convert the world position to tilemap coordinates
        Vector3Int cell = tilemap.WorldToCell(position);

        // Try to get a TerrainTile at the entity's position
        _currentTile = tilemap.GetTile<TerrainTile>(cell);


        // Update effects based on the tile
        if (_currentTile != null)
        {
            // Update speed multipliers
            _baseSpeedMultiplier = _currentTile.speedMultiplier;
            _dashSpeedMultiplier = _currentTile.dashSpeedMultiplier;



            // Update linear drag if needed
            if (_currentTile.linearDragMultiplier != _linearDragMultiplier)
            {
                _linearDragMultiplier = _currentTile.linearDragMultiplier;

                // Apply the linear drag value to the rigidbody with bullet time multiplier
                RigidbodyToUse.linearDamping = _baseLinearDrag * _linearDragMultiplier * BulletTimeMultiplier;
            }

            

            // Apply conveyor force if present
            if (_currentTile.conveyorForce != Vector2.zero)
            {
                // Reapplied every update while on the tile; scaling by mass below makes it act as
                // an acceleration the same for any body mass.
                ApplyConveyorForce(_currentTile.conveyorForce);
            }

            // Apply physics material if changed
            if (_currentTile.physicsMaterial != _physicsMaterial)
            {
                _physicsMaterial = _currentTile.physicsMaterial;
                // Setting a tile with no material clears the body's material too.
                RigidbodyToUse.sharedMaterial = _currentTile.physicsMaterial;
            }
        }
        else
        {
            // If no TerrainTile, reset to defaults
            ResetToDefault();
        }
    }

    /// <summary>
    /// Resets all multipliers to their default values
    /// </summary>
    public void ResetToDefault()
    {
        _baseSpeedMultiplier = 1.0f;
        _dashSpeedMultiplier = 1.0f;
   

        // Reset linear drag to default with bullet time multiplier
        if (_linearDragMultiplier != 1.0f)
        {
            _linearDragMultiplier = 1.0f;
            // Writes drag only when leaving a modified tile, so repeated resets while off tiles
            // cost nothing.
            RigidbodyToUse.linearDamping = _baseLinearDrag * BulletTimeMultiplier;
        }

        // Reset physics material to default
        if (_physicsMaterial != null)
        {
            // Clears the body material to null, not back to any material the body had before.
            _physicsMaterial = RigidbodyToUse.sharedMaterial = null;
        }
    }

    /// <summary>
    /// Updates the rigidbody drag based on bullet time status change
    /// </summary>
    public void HandleBulletTimeStatusChange(bool useDefault)
    {
        // Passing true removes the bullet-time factor but keeps the tile multiplier.
        RigidbodyToUse.linearDamping = _baseLinearDrag * _linearDragMultiplier * (useDefault ? 1.0f : BulletTimeMultiplier);
    }

    /// <summary>
    /// Applies conveyor force to the rigidbody
    /// </summary>
    private void ApplyConveyorForce(Vector2 conveyorForce)
    {
        if (conveyorForce != Vector2.zero)
        {
            // Apply force based on the conveyor belt settings
            RigidbodyToUse.AddForce(conveyorForce * RigidbodyToUse.mass, ForceMode2D.Force);
        }
    }
} 
