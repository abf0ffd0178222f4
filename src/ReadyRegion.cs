/*
 * Tints a child hologram material and reports players entering or leaving this trigger to a
 * PlayerJoinManager by player number. The material starts white, turns green when any player
 * enters and goes back to white when any player leaves.
 */
using UnityEngine;

public class ReadyRegion : MonoBehaviour
{
    [SerializeField] 
    private PlayerJoinManager _uiManager;
    
    private SharedMaterialManager _sharedMaterialManager;
    
    
    void Start()
    {
        _sharedMaterialManager = GetComponentInChildren<SharedMaterialManager>();
        
        _sharedMaterialManager.SharedMaterial.ChangeHologramColor(Color.white);
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        TriggerHelper(other, true);
    }
    
    private void OnTriggerExit2D(Collider2D other)
    {
        TriggerHelper(other, false);
    }

    private void TriggerHelper(Collider2D other, bool isEntering)
    {
        if (other.TryGetComponent(out PlayerMovement pm))
        {
            // The colour follows the latest enter or exit, not a count of players inside, and
            // colliders without PlayerMovement are ignored.
            _sharedMaterialManager.SharedMaterial.ChangeHologramColor(isEntering ? Color.green : Color.white);
            if (_uiManager != null)
            {
                _uiManager.UpdatePlayerRegion(pm.PlayerNumber, isEntering);
            }
        }
    }
}
