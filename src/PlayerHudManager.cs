/*
 * Drives the in-game player HUD: per-player health slots, team round scores, a sudden-death
 * banner, a single-player best-record readout and timed rank reveals. Start hides every slot and
 * panel, then subscribes to static events on LevelManager, PlayerManager, ScoreManager,
 * VersusEndedManager and PauseMenuUIManager, and OnDestroy removes the same handlers. Joins and
 * leaves show or hide slots by player number, and win-condition setup decides which score panels
 * appear. At round or versus end a coroutine reveals each player's rank in steps and raises this
 * class's own static events, so other listeners can enlarge players or go on once the reveal ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Feedbacks;
using Mole.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class PlayerHudManager : MonoBehaviour
{
    /// <summary>
    /// Seconds between one revealed rank and the next; it is used through WaitForSecondsRealtime,
    /// so the pause still runs when Time.timeScale is 0.
    /// </summary>
    public static readonly float WaitTimeBetweenShowingRankings = 0.6f;
    
    #region Ranking Display Events
    
    public delegate void VersusEndedFinishedDisplayingRankings();
    /// <summary>
    /// Raised once, after the reverse (versus-ended) reveal has walked from last place up to first.
    /// </summary>
    public static event VersusEndedFinishedDisplayingRankings OnVersusEndedFinishedDisplayingRankings;

    public delegate void GrowPlayersInHigherPlaces(List<int> playersInHigherPlaces, float scaleModifier);
    /// <summary>
    /// Raised during the reverse reveal for a player shown at a rank other than first, carrying the
    /// indices of every player ranked strictly better and a scale factor that falls as the rank
    /// number rises (2.5 for second, 2 for third, 1.5 beyond).
    /// </summary>
    public static event GrowPlayersInHigherPlaces OnGrowPlayersInHigherPlaces;
    #endregion
    
    [Header("Player Health UI")]
    [SerializeField] private GameObject _playerHudContainer;
    [SerializeField] private MasterCharacterFaceCollection _masterCharacterFaceCollection;
    /// <summary>
    /// Indexed by player number; joins, leaves, colour updates and rankings all address slots by
    /// that index, so its length bounds the valid player numbers.
    /// </summary>
    [SerializeField] private PlayerHealthContainer[] _playerHealthContainers;
    
    [Header("Team Score UI")]
    [SerializeField] private GameObject _teamRoundScoreMasterContainer;
    [SerializeField] private Image[] _teamRoundScoreContainerImages;
    /// <summary>
    /// Indexed by team number, in step with _teamRoundScoreContainerImages and
    /// Globals.PlayerTeamColors.
    /// </summary>
    [SerializeField] private TextMeshProUGUI[] _teamRoundScoreTexts;
    [SerializeField] private GameObject _suddenDeathContainer;
    [SerializeField] private MMF_Player _suddenDeathFeedback;

    [Header("Single Player Best Record UI")]
    [SerializeField] private GameObject _singlePlayerBestRecordContainer;
    [SerializeField] private TextMeshProUGUI _singlePlayerBestRecordText;

    private void Start()
    {
        for (int i = 0; i < _playerHealthContainers.Length; i++)
        {
            // Each slot is initialized with its index, then hidden through the same path a leaving
            // player takes, so no slot shows until a join event arrives.
            _playerHealthContainers[i].Initialize(i);
            HandlePlayerLeft(playerNumber: i);
        }
        
        for (int i = 0; i < _teamRoundScoreContainerImages.Length; i++)
        {
            _teamRoundScoreMasterContainer.SetActive(false);
            _teamRoundScoreContainerImages[i].gameObject.SetActive(false);
            // Each team score background takes the colour of its team index and stays hidden until
            // HandleTeamColorsUpdated finds a player on that team in team mode.
            _teamRoundScoreContainerImages[i].color = Globals.PlayerTeamColors[i];
        }
        
        // Nothing has fired yet at this point, so the round panels and the sudden-death banner are
        // cleared directly.
        DisableElementsOnRoundEnd();
        ToggleSuddenDeath(false);
        if (_singlePlayerBestRecordContainer != null)
            _singlePlayerBestRecordContainer.SetActive(false);

        // Static events keep their handlers after this object is destroyed, which is why OnDestroy
        // removes each of these subscriptions.
        LevelManager.OnWinConditionInitialized += UpdateHudOnWinConditionInit;
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += DisableElementsOnRoundEnd;
        PlayerManager.OnPlayerJoinComplete += HandlePlayerJoined;
        PlayerManager.OnPlayerLeftComplete += HandlePlayerLeft;
        PlayerManager.OnTriggerTeamColorUpdate += HandleTeamColorsUpdated;
        PlayerManager.OnTriggerRoundEnd += RoundEndedHandler;
        ScoreManager.OnNonPlayerHealthPointsAwardedTeam += UpdateTeamScore;
        ScoreManager.OnSuddenDeathToggled += ToggleSuddenDeath;
        VersusEndedManager.OnVersusEndedReadyToDisplayRankings += VersusEndedDisplayRankings;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += HandleExitToMainMenu;
        LevelManager.OnGameEndedExitToMainMenu += HandleExitToMainMenu;
    }

    private void OnDestroy()
    {
        LevelManager.OnWinConditionInitialized -= UpdateHudOnWinConditionInit;
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= DisableElementsOnRoundEnd;
        PlayerManager.OnPlayerJoinComplete -= HandlePlayerJoined;
        PlayerManager.OnPlayerLeftComplete -= HandlePlayerLeft;
        PlayerManager.OnTriggerTeamColorUpdate -= HandleTeamColorsUpdated;
        PlayerManager.OnTriggerRoundEnd -= RoundEndedHandler;
        ScoreManager.OnNonPlayerHealthPointsAwardedTeam -= UpdateTeamScore;
        ScoreManager.OnSuddenDeathToggled -= ToggleSuddenDeath;
        VersusEndedManager.OnVersusEndedReadyToDisplayRankings -= VersusEndedDisplayRankings;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= HandleExitToMainMenu;
        LevelManager.OnGameEndedExitToMainMenu -= HandleExitToMainMenu;
    }

    private void UpdateHudOnWinConditionInit(LevelWinCondition levelWinCondition, float maxTimerSecondsCurrentLevel)
    {
        // The team score row shows only when teams compete and the level is scored; a Survive
        // level keeps it hidden. The scores are zeroed in either case.
        ResetTeamScoreDisplay(enable:  PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.TeamsCompete
                                       && levelWinCondition != LevelWinCondition.Survive);
        
        UpdateSinglePlayerBestRecordDisplay(levelWinCondition);
    }

    private void UpdateSinglePlayerBestRecordDisplay(LevelWinCondition levelWinCondition)
    {
        // The best record appears only with exactly one player and an assigned container;
        // otherwise the container is hidden if it exists.
        if (PlayerManager.Instance.PlayerCount != 1 || _singlePlayerBestRecordContainer == null)
        {
            if(_singlePlayerBestRecordContainer != null)
                _singlePlayerBestRecordContainer.SetActive(false);
            return;
        }
        
        if (SinglePlayerRecordsManager.HasValidRecord(
                LevelManager.Instance.CurrentRegion,                   
                LevelManager.Instance.CurrentLevelIndex, 
                levelWinCondition))
        {
            LevelRecordData record = SinglePlayerRecordsManager.GetRecord(
                LevelManager.Instance.CurrentRegion,
                LevelManager.Instance.CurrentLevelIndex
            );
            
            string displayText = "";
            
            // Points-based levels show the best score, and every other win condition shows the
            // best time, so 75.5 seconds is shown as 01:15.50.
            if (levelWinCondition == LevelWinCondition.EarnMostPointsTimed)
            {
                displayText = $"{record.bestScore}";
            }
            else
            {
                displayText = FormatTimeForDisplay(record.bestTime) ?? "";
            }
            
            _singlePlayerBestRecordText.text = displayText;
            _singlePlayerBestRecordContainer.SetActive(true);
        }
        else
        {
            _singlePlayerBestRecordContainer.SetActive(false);
        }
    }
    
    private string FormatTimeForDisplay(float seconds)
    {
        // Below one hour the format is minutes, seconds and hundredths (75.5 gives 01:15.50); from
        // 3600 seconds hours are added (3725 gives 01:02:05.00).
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(seconds);
        
        if (seconds >= 3600)
        {
            return timeSpan.ToString(@"hh\:mm\:ss\.ff");
        }
        
        return timeSpan.ToString(@"mm\:ss\.ff");
    }

    /// <summary>
    /// Hides the team score row and the best record; it is subscribed to the full fade-out before a
    /// scene load and also called once from Start.
    /// </summary>
    private void DisableElementsOnRoundEnd()
    {
        _teamRoundScoreMasterContainer.SetActive(false);
        if (_singlePlayerBestRecordContainer != null)
            _singlePlayerBestRecordContainer.SetActive(false);
    }
    
    #region Player Setup Teardown

    private void HandlePlayerJoined(int playerNumber, PlayerInput playerInput)
    {
        // The slot is picked by the player number from the join event, so that number must lie
        // within _playerHealthContainers.
        _playerHealthContainers[playerNumber].gameObject.SetActive(true);
        _playerHealthContainers[playerNumber].RemoveStyling();
    }

    private void HandlePlayerLeft(int playerNumber)
    {
        _playerHealthContainers[playerNumber].gameObject.SetActive(false);
    }
    
    #endregion

    #region Colors

    private void HandleTeamColorsUpdated()
    {
        bool isTeamMode = PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.TeamsCompete;
        // Indexed by team number, so GetPlayerTeamNumber must return 0 to 2; it records which
        // teams have at least one slot assigned.
        bool[] teamHasPlayer = new bool[3];
        
        // Every slot gets coloured, whether or not a player has joined it, and each one marks its
        // team as occupied.
        for (int i = 0; i < _playerHealthContainers.Length; i++)
        {
            var playerTeamNumber = PlayerManager.Instance.GetPlayerTeamNumber(i);
            _playerHealthContainers[i].UpdateTeamColor(isTeamMode, Globals.PlayerTeamColors[playerTeamNumber]);
            teamHasPlayer[playerTeamNumber] = true;
        }

        for (int i = 0; i < teamHasPlayer.Length; i++)
        {
            // A team's score background shows only in TeamsCompete mode and only when some slot
            // belongs to that team.
            _teamRoundScoreContainerImages[i].gameObject.SetActive(isTeamMode && teamHasPlayer[i]);
        }
    }
    #endregion

    #region Score
    
    private void ResetTeamScoreDisplay(bool enable)
    {
        foreach (var text in _teamRoundScoreTexts)
        {
            // Writes 0 into every team's score text; the row's visibility is set separately
            // through enable.
            text.text = $"{0}";
        }
        _teamRoundScoreMasterContainer.SetActive(enable);
    }

    private void UpdateTeamScore(int teamNumber, int pointsToAward, int previousPointsTotal, int newPointsTotal)
    {
        // Only the new total is displayed; the awarded points and the previous total are not used
        // here.
        _teamRoundScoreTexts[teamNumber].text = $"{newPointsTotal}";
    }

    private void ToggleSuddenDeath(bool enable)
    {
        // Hiding plays nothing; the alarm and the optional feedback run only when sudden death
        // turns on.
        _suddenDeathContainer.SetActive(enable);
        if (enable)
        {
            SoundManager.PlaySound(SoundType.WarningAlarm);
            if(_suddenDeathFeedback != null)
                _suddenDeathFeedback.PlayFeedbacks();
        }
    }
    
    #endregion

    #region Round / Versus Won Handling

    private void HandleExitToMainMenu()
    {
        // Leaving for the main menu turns the sudden-death banner off without any sound.
        ToggleSuddenDeath(false);
    }

    private void RoundEndedHandler(int winnerIndex, PlayerTeamMode playerTeamMode)
    {
        // Rankings are revealed only in versus team mode, best rank first; the winner index and
        // mode passed in are not used.
        if (PlayerManager.Instance.IsPlayingVersusTeamMode)
        {
            StartCoroutine(RoundEndedGraduallyShowRankings(processInReverse: false));
        }
    }

    private void VersusEndedDisplayRankings()
    {
        if (PlayerManager.Instance.IsPlayingVersusTeamMode)
        {
            StartCoroutine(RoundEndedGraduallyShowRankings(processInReverse: true));
        }
    }

    private IEnumerator RoundEndedGraduallyShowRankings(bool processInReverse = false)
    {
        var waitTime = new WaitForSecondsRealtime(WaitTimeBetweenShowingRankings);
        yield return null; // wait for a frame so the trigger message from the previous playerHealth can process
        yield return null; // wait for another to be extra safe
        // Rankings are read by player index, and a lower number is a better place, with 1 treated
        // as the winner below. Tied players share a number, so some ranks between min and max can
        // be empty.
        int[] currentRankings = GameManager.Instance.ScoreManager.GetPlayerCurrentRankings();
        int playerCount = PlayerManager.Instance.PlayerCount;

        int maxRank = currentRankings.Max();
        int minRank = currentRankings.Min();
        
        if (!processInReverse)
        {
            // Ranks nobody holds are skipped without sound or pause. With rankings [1,1,3], rank 1
            // shows two players and waits 0.6 s, rank 2 is skipped, and rank 3 shows and waits.
            for (int rank = minRank; rank <= maxRank; rank++)
            {
                bool playerDisplayedRankingUpThisRank = false;
                for (int i = 0; i < playerCount; i++)
                {
                    if (currentRankings[i] == rank)
                    {
                        _playerHealthContainers[i].TriggerDisplayingRanking(rank);
                        playerDisplayedRankingUpThisRank = true;
                    }
                }
                
                if(playerDisplayedRankingUpThisRank)
                {
                    SoundManager.PlaySound(SoundType.EarnPoints);
                    yield return waitTime;
                }
            }
        }
        else
        {
            // Counts down from last place so that the winner is revealed at the end.
            for (int rank = maxRank; rank >= minRank; rank--)
            {
                bool playerDisplayedRankingUpThisRank = false;
                // Rebuilt for each rank as everyone with a smaller rank number, still ahead of the
                // players shown now; for rankings [2,1,3] at rank 3 it holds players 0 and 1.
                List<int> allPlayersInHigherPlaces = new();
                
                for (int i = 0; i < playerCount; i++)
                {
                    if (currentRankings[i] < rank)
                    {
                        allPlayersInHigherPlaces.Add(i);
                    }
                }
                
                for (int i = 0; i < playerCount; i++)
                {
                    if (currentRankings[i] == rank)
                    {
                        _playerHealthContainers[i].TriggerDisplayingRanking(rank);
                        playerDisplayedRankingUpThisRank = true;
                        
                        if (rank == 1)
                        {
                            // First place starts the container's celebration coroutine on this
                            // component instead of raising the grow event.
                            StartCoroutine(_playerHealthContainers[i].VersusEndedWinnerCelebrate());
                        }
                        else
                        {
                            var scaleModifier = rank switch
                            {
                                2 => 2.5f,
                                3 => 2f,
                                _ => 1.5f
                            };
                            
                            // Raised once per player at this rank, so tied players raise it more
                            // than once with the same list.
                            OnGrowPlayersInHigherPlaces?.Invoke(allPlayersInHigherPlaces, scaleModifier);
                        }
                    }
                }
                
                
                
                if (playerDisplayedRankingUpThisRank)
                {
                    SoundManager.PlaySound(SoundType.EarnPoints);
                    // The pause follows only ranks above 2, so second and first place appear back
                    // to back; rankings [3,2,1] wait only after rank 3.
                    if(rank > 2) 
                        yield return waitTime;
                }
            }
            
            OnVersusEndedFinishedDisplayingRankings?.Invoke();
        }
    }

    #endregion
}
