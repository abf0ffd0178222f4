using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem.UI;

/// <summary>
/// Owns Time.timeScale for pause, round end and bullet time; each handler overwrites whatever scale
/// the others set.
/// </summary>
public class TimeScaleManager : MonoBehaviour
{
    public static float BulletTimeTimescale => 0.4f;

    // We will pause the game at 0f to avoid certain issues with the player
    // and other paused objects (like, the bullets) from colliding
    private float _timescaleBeforePausing = 1f;

    private void Awake()
    {
        PauseManager.UnpauseGameTriggered += HandleUnpause;
        PauseManager.PauseGameTriggered += HandlePause;

        PlayerManager.OnTriggerRoundEnd += HandleRoundEnded;

        PlayerPowerUpHandler.BulletTimeStarted += HandleBulletTimePowerUpStatusChange;
        PowerUpManager.BulletTimeEnded += HandleBulletTimePowerUpStatusChange;
    }

    private void OnDestroy()
    {
        PauseManager.UnpauseGameTriggered -= HandleUnpause;
        PauseManager.PauseGameTriggered -= HandlePause;

        PlayerManager.OnTriggerRoundEnd -= HandleRoundEnded;

        PlayerPowerUpHandler.BulletTimeStarted -= HandleBulletTimePowerUpStatusChange;
        PowerUpManager.BulletTimeEnded -= HandleBulletTimePowerUpStatusChange;
    }

    private void HandleUnpause()
    {
        // Only restores when still paused, so an unpause after something else already set a
        // positive scale leaves that scale alone.
        if (Time.timeScale <= 0)
        {
            Time.timeScale = _timescaleBeforePausing;
        }
    }

    private void HandlePause(MultiplayerEventSystem eventSystem)
    {
        // Saved so unpausing during bullet time returns to 0.4 rather than 1.
        _timescaleBeforePausing = Time.timeScale;
        Time.timeScale = 0f;
    }

    private void HandleRoundEnded(int winnerIndex, PlayerTeamMode playerTeamMode)
    {
        Time.timeScale = 0.2f;
    }

    private void HandleBulletTimePowerUpStatusChange(PlayerPowerUpHandler powerUpHandler, bool bulletTimeStarted)
    {
        if (Time.timeScale <= 0)
        {
            // A bullet-time change while paused is deferred until the scale turns positive,
            // otherwise it would unpause the game.
            StartCoroutine(DelayHandleBulletTimePowerUpStatusChange(bulletTimeStarted));
            return;
        }

        CoreBulletTimePowerUpStatusChange(bulletTimeStarted);
    }

    private IEnumerator DelayHandleBulletTimePowerUpStatusChange(bool bulletTimeStarted)
    {
        while (Time.timeScale <= 0)
            yield return null;
        CoreBulletTimePowerUpStatusChange(bulletTimeStarted);
    }

    // This method is in case we pause the game the instant that the bullet time power up is used
    // That way, we can finish the bullet time AFTER unpausing
    private void CoreBulletTimePowerUpStatusChange(bool bulletTimeStarted)
    {
        // If we're in between rounds, do not start bullet time
        if (!LevelManager.Instance.RoundInProgress)
            return;

        // Ending bullet time always returns to 1, which also overrides the 0.2 round-end scale if
        // a round were still in progress.
        Time.timeScale = bulletTimeStarted ? BulletTimeTimescale : 1f;
    }
}
