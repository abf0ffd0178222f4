using UnityEngine;

/// <summary>
/// this class handles bullets that have fallen off the screen
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class HealthDefeatZone : MonoBehaviour
{
    /// <summary>
    /// -1 means a defeat in this zone scores for nobody; 0 to 3 picks the player who scores.
    /// </summary>
    [SerializeField][Range(-1, 3)] int _playerNumberToScoreFromHealthDefeated = -1;

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Only NonPlayerHealth sources react; anything else entering the zone is ignored.
        if (collision.gameObject.TryGetComponent<NonPlayerHealth>(out NonPlayerHealth nonPlayerHealth))
        {
            nonPlayerHealth.ProcessEnteredHealthDefeatZone(_playerNumberToScoreFromHealthDefeated);
        }
    }
}
