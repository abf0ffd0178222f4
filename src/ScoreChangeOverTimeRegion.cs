/*
 * Awards points at a fixed interval to players standing inside a 2D trigger. Entering starts one
 * repeating coroutine per player slot, and exiting or disabling the region stops it. Each tick
 * raises a static event, which ScoreManager feeds into its normal point awarding with no defeated
 * object attached.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ScoreChangeOverTimeRegion : MonoBehaviour
{
    // playerNumber, pointsToAward, nonPlayerHealth
    public static event ScoreChangeOverTimePointsEarned OnScoreChangeOverTimePointsEarned;
    
    [SerializeField]
    [Min(0.1f)]
    private float _timeIntervalBetweenScoreChanges = 1f;
    
    [SerializeField]
    private int _pointsToEarnPostTimeInterval = 1;

    /// <summary>
    /// One slot per player number from 0 to 3; the enter and exit checks keep indexes inside that
    /// range.
    /// </summary>
    private readonly Task[] _activeTasks = new Task[4]; // Track tasks per player
    private WaitForSeconds _waitForSecondsInstance;
    
    private void Start()
    {
        // The wait object is built once and reused by every tick; a non-positive interval falls
        // back to one second.
        _waitForSecondsInstance = new WaitForSeconds(_timeIntervalBetweenScoreChanges <= 0f ? 1f : _timeIntervalBetweenScoreChanges);
    }

    private void OnDisable()
    {
        foreach (var task in _activeTasks)
        {
            task.StopTask();
        }
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        PlayerMovement playerMovement = other.GetComponent<PlayerMovement>();
        if (playerMovement != null && playerMovement.PlayerNumber >= 0 && playerMovement.PlayerNumber < 4)
        {
            int playerIndex = playerMovement.PlayerNumber;
            // While a loop already runs for this player, entering again does not start a second
            // one, so awards do not stack.
            if (!_activeTasks[playerIndex].IsTaskRunning())
            {
                _activeTasks[playerIndex] = new Task(ScoreOverTimeCoroutine(playerIndex), true);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        PlayerMovement playerMovement = other.GetComponent<PlayerMovement>();
        if (playerMovement != null && playerMovement.PlayerNumber >= 0 && playerMovement.PlayerNumber < 4)
        {
            int playerIndex = playerMovement.PlayerNumber;
            // Stops only this player's loop; other players still inside keep scoring.
            _activeTasks[playerIndex].StopTask();
        }
    }

    private System.Collections.IEnumerator ScoreOverTimeCoroutine(int playerNumber)
    {
        while (true)
        {
            // The first award comes only after one full interval inside the region.
            yield return _waitForSecondsInstance;
            // Passes null because no object was defeated.
            OnScoreChangeOverTimePointsEarned?.Invoke(playerNumber, _pointsToEarnPostTimeInterval, null);
        }
    }
    
    public delegate void ScoreChangeOverTimePointsEarned(int playerNumber, int pointsToAward, NonPlayerHealth nonPlayerHealth);
}
