using UnityEngine;

/// <summary>
/// Sets the particle system color to match the player number, which is useful for PvP gameplay situations.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemPlayerColorSetter : MonoBehaviour
{
    /// <summary>
    /// Used as an index into the player list, so 0 means the first player.
    /// </summary>
    [SerializeField, Range(0, 3)]
    private int playerNumber;

    private void Awake()
    {
        var particleSystem = GetComponent<ParticleSystem>();
        if (particleSystem == null)
        {
            Debug.LogError("ParticleSystemPlayerColorSetter: ParticleSystem component not found!");
            return;
        }

        // Default color (fallback)
        Color color = Color.white;
        
        // Check if the PlayerManager is available
        if (PlayerManager.Instance != null)
        {
            // Get player movement from the PlayerManager
            PlayerMovement playerMovement = PlayerManager.Instance.GetPlayerMovementAtIndex(playerNumber);
            if (playerMovement != null)
            {
                color = playerMovement.ShapeColor;
            }
        }
        
        var mainModule = particleSystem.main;
        // Runs only in Awake, so later changes to the player's colour are not picked up.
        mainModule.startColor = color;
    }
}
