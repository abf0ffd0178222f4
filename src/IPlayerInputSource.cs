using UnityEngine;

/// <summary>
/// Where a player's movement and dash input come from: a human's device or the AI.
/// </summary>
public interface IPlayerInputSource
{
    Vector2 GetMovementInput();
    void ZeroOutMovement();
    bool IsDashHeld();
}
