/*
 * Runs the end-of-versus sequence as a coroutine: it places players at fixed spawn points, plays a
 * drum roll, signals the HUD to show rankings and waits for it to finish, then celebrates the
 * first-ranked player with confetti and a victory message before opening the versus-ended UI. The
 * HUD reports completion through a static event that flips _hudRankingsFinishedBeingDisplayed, and
 * a timeout keeps the sequence moving if that never comes.
 */
using System.Collections;
using System.Collections.Generic;
using Mole.AudioManagement;
using UnityEngine;

public class VersusEndedManager : MonoBehaviour
{
    [SerializeField] private VersusEndedUIManager _versusEndedUI;
    [SerializeField] private ParticleSystem _confettiParticleSystem;
    [SerializeField] private List<SpawnPoint> _spawnPoints = new(4);

    private bool _hudRankingsFinishedBeingDisplayed;
    
    public delegate void VersusEndedReadyToDisplayRankings();
    public static event VersusEndedReadyToDisplayRankings OnVersusEndedReadyToDisplayRankings;

    private void Start()
    {
        PlayerHudManager.OnVersusEndedFinishedDisplayingRankings += HudRankingsFinished;
    }

    private void OnDestroy()
    {
        PlayerHudManager.OnVersusEndedFinishedDisplayingRankings -= HudRankingsFinished;
    }

    private void HudRankingsFinished()
    {
        _hudRankingsFinishedBeingDisplayed = true;
    }

    public IEnumerator CoreProcessing()
    {
        // Cleared first so a completion flag left from an earlier run cannot skip this wait.
        _hudRankingsFinishedBeingDisplayed = false;

        List<PlayerMovement> activePlayers = PlayerManager.Instance.ActivePlayerMovements;

        ApplySpawnPoints(activePlayers);

        foreach (PlayerMovement playerMovement in activePlayers)
            playerMovement.SetNameTagVisibility(false);

        MusicLoopingManager.Instance.PlayMusicBasedOnEnum(MusicName.drumRoll, 0.5f);

        yield return Globals.TwoSecWait;
        OnVersusEndedReadyToDisplayRankings?.Invoke();

        // Wait until HUD has finished displaying rankings
        float timer = 0;
        // The timeout allows four ranking intervals and counts unscaled time, so it still expires
        // if the time scale changes.
        float maxTimer = PlayerHudManager.WaitTimeBetweenShowingRankings * 4f;
        while (!_hudRankingsFinishedBeingDisplayed && timer < maxTimer)
        {
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        
        MusicLoopingManager.Instance.PlayMusicBasedOnEnum(MusicName.victory, 0.3f);

        int[] rankings = GameManager.Instance.ScoreManager.GetPlayerCurrentRankings();
        int winnerIndex = -1;
        Color winnerColor = Color.white;

        // rankings[i] belongs to activePlayers[i]; the first index ranked 1 wins, so on a tie the
        // lowest index is chosen, and without any 1 winnerIndex stays -1 and the celebration steps
        // are skipped.
        for (int i = 0; i < rankings.Length && i < activePlayers.Count; i++)
        {
            if (rankings[i] == 1)
            {
                winnerIndex = i;
                winnerColor = activePlayers[i].ShapeColor;
                break;
            }
        }

        if (_confettiParticleSystem != null && winnerIndex >= 0)
        {
            ParticleSystem.MainModule main = _confettiParticleSystem.main;
            main.startColor = winnerColor;
            _confettiParticleSystem.Play();
        }

        if (winnerIndex >= 0)
        {
            string winMessage = LocalizationExtensions.LocalizeRandomNumbered("NoTeamsWin_", LocalizedTable.RoundWinMessages, 4, winnerIndex + 1, 100);

            float originalTimeScale = Time.timeScale;
            // The message plays at half speed; the realtime wait below runs regardless of that
            // scale before the previous scale is restored.
            Time.timeScale = 0.5f;

            yield return LevelManager.Instance.DisplayVictoryMessage(winMessage, winnerColor);

            yield return new WaitForSecondsRealtime(0.5f);

            Time.timeScale = originalTimeScale;
        }
        
        SoundManager.PlaySound(SoundType.CheeringCelebrate);
        yield return Globals.OneSecWait;
        SoundManager.PlaySound(SoundType.CheeringCelebrate);
        yield return Globals.OneSecWait;

        if (winnerIndex >= 0)
        {
            LevelManager.Instance.HideVictoryMessage();
            yield return Globals.OneHalfSecWait;
        }

        // Opens the UI only after the celebration, whether or not a winner was found.
        _versusEndedUI.TriggerOpening();
    }

    private void ApplySpawnPoints(List<PlayerMovement> activePlayers)
    {
        for (int i = 0; i < activePlayers.Count; i++)
        {
            // Players beyond the configured spawn points are placed at the origin with no
            // rotation.
            if (i < _spawnPoints.Count)
            {
                activePlayers[i].transform.SetPositionAndRotation(
                    _spawnPoints[i].position,
                    Quaternion.Euler(0, 0, _spawnPoints[i].rotation));
            }
            else
            {
                Debug.LogWarning($"No spawn point defined for player {i}. Using default position.");
                activePlayers[i].transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            }

            // After the Versus with a more advanced things have been unlocked,
            // if players want to play more, we will start their Build Phase at the
            // position where we put them up here.
            activePlayers[i].SetCurrentLevelSpawnPointToCurrentPosition();

        }
    }
}
