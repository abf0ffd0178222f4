/*
 * A trigger zone that starts a player's periodic health change on entry and stops it on exit.
 * Per-player collider counts live in a static dictionary that every region shares. A player
 * touching several regions, or with several colliders, therefore starts the effect once and stops
 * it only when the last overlap ends.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class HealthChangeOverTimeRegion : MonoBehaviour
{
    [SerializeField] private float _maxTimerBetweenHealthChanges = 1f;
    [SerializeField] private int _healthChangeAmount = -1;
    
    private static Dictionary<PlayerHealth, int> _playerColliderCounts = new();

    private void OnTriggerEnter2D(Collider2D other)
    {
        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
        if (playerHealth != null)
        {
            if (!_playerColliderCounts.ContainsKey(playerHealth))
            {
                _playerColliderCounts[playerHealth] = 0;
            }

            int prevColliderCount = _playerColliderCounts[playerHealth];
            // Example: two colliders entering take the count 0→1, which starts the effect, then
            // 1→2, which does nothing; the effect stops only when exits bring the count back to 0.
            _playerColliderCounts[playerHealth]++;

            if (prevColliderCount == 0)
            {
                Debug.Log("Player entered health change over time region");

                playerHealth.StartHealthChangeOverTime(_maxTimerBetweenHealthChanges, _healthChangeAmount);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
        if (playerHealth != null && _playerColliderCounts.ContainsKey(playerHealth))
        {
            _playerColliderCounts[playerHealth]--;
            if (_playerColliderCounts[playerHealth] <= 0)
            {
                _playerColliderCounts.Remove(playerHealth);
                playerHealth.StopHealthChangeOverTime();
            }
        }
    }

    private void OnDestroy()
    {
        // Rebuilds the shared dictionary without entries whose PlayerHealth was destroyed, which
        // Unity's null check reports as null.
        Dictionary<PlayerHealth, int> updatedPlayerColliderCounts = new();
        foreach (KeyValuePair<PlayerHealth, int> pair in _playerColliderCounts)
        {
            if (pair.Key != null)
            {
                updatedPlayerColliderCounts[pair.Key] = pair.Value;
            }
        }

        _playerColliderCounts = updatedPlayerColliderCounts;
    }
}
