/*
 * Tracks round wins per player and, within a round, points earned from defeating or damaging
 * objects and from timed scoring regions. Point events from NonPlayerHealth, Health and
 * ScoreChangeOverTimeRegion all lead into one awarding method, which clamps points at zero, raises
 * player and team events and checks the level's win condition. When the timer ends or LevelManager
 * reports true for a defeated object, LevelTimerEndedHandler picks the winner, turns on sudden
 * death for a tied timed round, or breaks the tie by scoring times. Round points reset before each
 * scene load; round wins reset only at game start or restart.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoreManager : MonoBehaviour
{
    /// <summary>
    /// Rounds won per player; HandleRoundEnding adds one per win and
    /// DetermineIfPlayerReachedTargetRoundsToWin compares against it.
    /// </summary>
    private int[] _playerScores;
    /// <summary>
    /// Points earned in the current round, never below zero; a team total is the sum of these over
    /// the team's players.
    /// </summary>
    private int[] _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned;
    /// <summary>
    /// Time.time of each player's latest award; a tie for the lead goes to the smallest value, that
    /// is the player who reached the total first.
    /// </summary>
    private float[] _mostRecentTimePointsEarnedPlayer;
    private float[] _mostRecentTimePointsEarnedTeam;
    /// <summary>
    /// -1 means nobody has scored since the last reset.
    /// </summary>
    private int _playerWhoScoredMostRecentPoint = -1;
    private int _teamThatScoredMostRecentPoint = -1;
    /// <summary>
    /// Set when a timed round ends tied; while set, each award re-runs the end-of-round check, so
    /// the next point that breaks the tie ends the round.
    /// </summary>
    private bool _suddenDeathActive = false;
    
    [SerializeField] private ObjectPool scorePopupPool;
    
    /// <summary>
    /// Joins the first PlayerCount round-win totals, e.g. "2 vs 0 vs 1" for three players.
    /// </summary>
    public string PlayerScoresString
    {
        get
        {
            string scoresString = $"{_playerScores[0]}";
            for (int i = 1; i < PlayerManager.Instance.PlayerCount; i++)
            {
                scoresString += $" vs {_playerScores[i]}";
            }
            return scoresString;
        }
    }

    // isSuddenDeathEnabled
    public static event SuddenDeathToggled OnSuddenDeathToggled;
    
    //playerNumber, pointsToAward, previousPointsTotal, newPointsTotal
    public static event NonPlayerHealthPointsAwarded OnNonPlayerHealthPointsAwarded;
    
    //teamNumber, pointsToAward, previousPointsTotal, newPointsTotal
    public static event NonPlayerHealthPointsAwardedTeam OnNonPlayerHealthPointsAwardedTeam;
    
    // winnerTeamOrPlayer
    public static event RoundDefeatedNonPlayerHealthPointsTotalReached OnRoundDefeatedNonPlayerHealthPointsTotalReached;

    private void Start()
    {
        // The arrays are allocated before the handlers are attached, so they exist before any
        // subscribed event can fire.
        InitializeScores();
        PlayerJoinManager.GameStartTriggered += ResetAllScores;
        LevelManager.OnGameRestarted += ResetAllScores;
        PlayerManager.OnTriggerRoundEnd += HandleRoundEnding;
        NonPlayerHealth.OnNonPlayerHealthDefeated += NonPlayerHealthDefeatedAwardPoints;
        // Damage-point events carry an extra dash flag and bind to the four-argument overload,
        // which drops it.
        Health.OnNonPlayerHealthDamageDealtPointsEarned += NonPlayerHealthDefeatedAwardPoints;
        ScoreChangeOverTimeRegion.OnScoreChangeOverTimePointsEarned += NonPlayerHealthDefeatedAwardPoints;
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += ResetRoundSpecificScores;
        LevelTimer.OnRoundTimerEnded += LevelTimerEndedHandler;
    }

    private void OnDestroy()
    {
        PlayerJoinManager.GameStartTriggered -= ResetAllScores;
        LevelManager.OnGameRestarted -= ResetAllScores;
        PlayerManager.OnTriggerRoundEnd -= HandleRoundEnding;
        NonPlayerHealth.OnNonPlayerHealthDefeated -= NonPlayerHealthDefeatedAwardPoints;
        Health.OnNonPlayerHealthDamageDealtPointsEarned -= NonPlayerHealthDefeatedAwardPoints;
        ScoreChangeOverTimeRegion.OnScoreChangeOverTimePointsEarned -= NonPlayerHealthDefeatedAwardPoints;
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= ResetRoundSpecificScores;
        LevelTimer.OnRoundTimerEnded -= LevelTimerEndedHandler;
    }

    private void InitializeScores()
    {
        // Fixed at four players and three teams whatever the number who joined, so loops over
        // these arrays also visit empty slots.
        int playerCount = 4;
        _playerScores = new int[playerCount];
        _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned = new int[playerCount];
        _mostRecentTimePointsEarnedPlayer = new float[playerCount];
        _mostRecentTimePointsEarnedTeam = new float[3];
        _suddenDeathActive = false;
    }

    private void AddScore(int playerIndex, int score)
    {
        if (playerIndex < 0 || playerIndex >= _playerScores.Length)
        {
            Debug.LogError($"Invalid player index {playerIndex}. Cannot add score.");
            return;
        }

        _playerScores[playerIndex] += score;
    }

    private void HandleRoundEnding(int winnerIndex, PlayerTeamMode playerTeamMode)
    {
        if (_suddenDeathActive)
        {
            _suddenDeathActive = false;
            OnSuddenDeathToggled?.Invoke(false);
        }
        
        // A negative winner index, as sent for a stalemate or co-op, ends sudden death but awards
        // no round.
        if (winnerIndex >= 0 && winnerIndex < _playerScores.Length)
        {
            AddScore(winnerIndex, 1);
            Debug.Log($"Round end! New points total: P1 {_playerScores[0]} vs P2 {_playerScores[1]} vs " +
                      $"P3 {_playerScores[2]} vs P4 {_playerScores[3]}");
        }
    }

    public int GetScore(int playerIndex)
    {
        if (playerIndex < 0 || playerIndex >= _playerScores.Length)
        {
            Debug.LogError($"Invalid player index {playerIndex}. Cannot get score.");
            return 0;
        }
        return _playerScores[playerIndex];
    }
    
    public int GetRoundPoints(int playerIndex)
    {
        if (playerIndex < 0 || playerIndex >= _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned.Length)
        {
            Debug.LogError($"Invalid player index {playerIndex}. Cannot get round points.");
            return 0;
        }
        return _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[playerIndex];
    }
    
    public int[] GetPlayerCurrentRankings()
    {
        // Only joined players are ranked, so the result has PlayerCount entries.
        var numplayers = PlayerManager.Instance.PlayerCount;
        var rankings = new int[numplayers];

        // Create pairs of (playerIndex, score)
        var playerScorePairs = new List<(int playerIndex, int score)>();
        for (int i = 0; i < numplayers; i++)
        {
            playerScorePairs.Add((i, _playerScores[i]));
        }

        // Sort by score descending
        playerScorePairs.Sort((a, b) => b.score.CompareTo(a.score));

        // Assign rankings with tie handling
        int currentRank = 1;
        // Equal scores share a rank, and the next distinct score takes its position in the sorted
        // order, e.g. scores 5,3,5,1 sort to players 0,2,1,3 and give ranks 1,3,1,4.
        for (int i = 0; i < playerScorePairs.Count; i++)
        {
            if (i > 0 && playerScorePairs[i].score == playerScorePairs[i - 1].score)
            {
                // Same score as previous player, assign same rank
                rankings[playerScorePairs[i].playerIndex] = rankings[playerScorePairs[i - 1].playerIndex];
            }
            else
            {
                // Different score, assign current rank
                rankings[playerScorePairs[i].playerIndex] = currentRank;
            }
            currentRank++; // Next rank skips based on position, not ties
        }

        return rankings;
    }

    public int DetermineIfPlayerReachedTargetRoundsToWin(int targetScore)
    {
        // Scans from player 0 upward, so when several players reach the target the lowest index is
        // returned; -1 means no one has.
        for (int i = 0; i < _playerScores.Length; i++)
        {
            Debug.Log($"Player {i} has {_playerScores[i]} rounds won. Target score is {targetScore}");
            if (_playerScores[i] >= targetScore)
            {
                Debug.Log($"Player {i} has reached target score of {targetScore}");
                return i;
            }
        }
        return -1;
    }
    
    private void ResetAllScores()
    {
        // Clears round wins as well as round points and scoring times, for a whole new game.
        for (int i = 0; i < _playerScores.Length; i++)
        {
            _playerScores[i] = 0;
            _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[i] = 0;
            _mostRecentTimePointsEarnedPlayer[i] = 0;
            if (i < 3) _mostRecentTimePointsEarnedTeam[i] = 0; // Ensure within bounds
        }
        _playerWhoScoredMostRecentPoint = -1;
        _teamThatScoredMostRecentPoint = -1;
    }
    
    private void ResetRoundSpecificScores()
    {
        // Keeps round wins so they carry across rounds; runs once the screen has faded out before
        // the next scene loads.
        for (int i = 0; i < _playerScores.Length; i++)
        {
            _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[i] = 0;
            _mostRecentTimePointsEarnedPlayer[i] = 0;
            if (i < 3) _mostRecentTimePointsEarnedTeam[i] = 0; // Ensure within bounds
        }
        _playerWhoScoredMostRecentPoint = -1;
        _teamThatScoredMostRecentPoint = -1;
    }

    private void NonPlayerHealthDefeatedAwardPoints(int playerNumber, int pointsToAward, NonPlayerHealth nonPlayerHealth, bool playerDirectlyCausedDamageViaDash)
    {
        NonPlayerHealthDefeatedAwardPoints(playerNumber, pointsToAward, nonPlayerHealth);
    }

    private void NonPlayerHealthDefeatedAwardPoints(int playerNumber, int pointsToAward, NonPlayerHealth nonPlayerHealth)
    {
        // Points are ignored while no round is running, and also when the level has the default
        // win condition while playing versus team mode.
        if ((LevelManager.Instance.CurrentLevelWinCondition == default(LevelWinCondition) &&
            PlayerManager.Instance.IsPlayingVersusTeamMode) ||
            !LevelManager.Instance.RoundInProgress)
        {
            return;
        }
        
        // Recorded before the amount is applied, so even a negative award counts as the latest
        // scoring time.
        _mostRecentTimePointsEarnedPlayer[playerNumber] = Time.time;
        _playerWhoScoredMostRecentPoint = playerNumber;
        
        // Determine team (if enabled)
        int teamNumber = -1;
        // Team bookkeeping happens only in TeamsCompete; otherwise teamNumber stays -1, which
        // skips every team step below.
        if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.TeamsCompete)
        {
            teamNumber = PlayerManager.Instance.GetPlayerTeamNumber(playerNumber);
            _mostRecentTimePointsEarnedTeam[teamNumber] = Time.time;
            _teamThatScoredMostRecentPoint = teamNumber;
        }
        
        int previousPointsTotalPlayer =_playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[playerNumber];
        // Team total before the award, summed over all player slots that GetPlayerTeamNumber
        // places on the same team.
        int previousPointsTotalTeam = 0;
        if (teamNumber >= 0)
        {
            for (int i = 0; i < _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned.Length; i++)
            {
                if (PlayerManager.Instance.GetPlayerTeamNumber(i) == teamNumber)
                {
                    previousPointsTotalTeam += _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[i];
                }
            }
        }
        
        // Clamped at zero, e.g. 2 points plus an award of -5 stores 0; the events still report the
        // raw -5, and the real change is the new total minus the previous one, here -2.
        _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[playerNumber] =
            Mathf.Max(0, _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[playerNumber] + pointsToAward);
        OnNonPlayerHealthPointsAwarded?.Invoke(playerNumber,
            pointsToAward,
            previousPointsTotalPlayer,
            _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[playerNumber]);
        
        
        int newPointsTotalTeam = 0;
        
        if (teamNumber >= 0)
        {
            for (int i = 0; i < _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned.Length; i++)
            {
                if (PlayerManager.Instance.GetPlayerTeamNumber(i) == teamNumber)
                {
                    newPointsTotalTeam += _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[i];
                }
            }
            
            OnNonPlayerHealthPointsAwardedTeam?.Invoke(teamNumber, pointsToAward, previousPointsTotalTeam,
                newPointsTotalTeam);
        }

        // In ReachPointTotal a solo player wins on their own points and a team on its summed
        // points; either way the scoring player's number is sent as the winner.
        if (LevelManager.Instance.CurrentLevelWinCondition == LevelWinCondition.ReachPointTotal)
        {
            if((teamNumber < 0 && _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[playerNumber] >=
                LevelManager.Instance.PointsNeededToWinCurrentLevel) || 
               (teamNumber >= 0 && newPointsTotalTeam >= LevelManager.Instance.PointsNeededToWinCurrentLevel))
            {
                OnRoundDefeatedNonPlayerHealthPointsTotalReached?.Invoke(playerNumber);
            }
        }

        // When LevelManager returns true for this object, the round is resolved at once as if the
        // timer had ended; for region ticks nonPlayerHealth is null.
        if (LevelManager.Instance.HandleNonPlayerHealtDefeated(nonPlayerHealth))
        {
            LevelTimerEndedHandler();
        }
        
        // In sudden death during a competitive timed round, each award re-checks the leaders; a
        // single leader ends the round, and a tie keeps sudden death on.
        if (_suddenDeathActive && 
            LevelManager.Instance.CurrentLevelWinCondition == LevelWinCondition.EarnMostPointsTimed &&
            PlayerManager.Instance.PlayerTeamMode != PlayerTeamMode.FullCoop)
        {
            LevelTimerEndedHandler();
        }
    }

    private void LevelTimerEndedHandler()
    {
        // Co-op has no individual winner, so -1 is sent.
        if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.FullCoop)
        {
            OnRoundDefeatedNonPlayerHealthPointsTotalReached?.Invoke(-1);
            return;
        }
        
        List<int> indexesOfMax;
        // Leaders are player indexes in NoTeamsCompete and team numbers otherwise, so the later
        // steps turn team numbers into a player with GetFirstPlayerOnTeam.
        if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.NoTeamsCompete)
        {
            indexesOfMax = _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned.IndexesOfMax();
        }
        else
        {
            indexesOfMax = IndexesOfMaxScoresTeamsEnabled();
        }

        // A single leader wins outright.
        if (indexesOfMax.Count == 1)
        {
            OnRoundDefeatedNonPlayerHealthPointsTotalReached?.
                Invoke(PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.NoTeamsCompete ?
                    indexesOfMax[0] : 
                    PlayerManager.Instance.GetFirstPlayerOnTeam((PlayerTeam)indexesOfMax[0]));
        }
        else if (LevelManager.Instance.CurrentLevelWinCondition == LevelWinCondition.EarnMostPointsTimed)
        {
            // The flag makes the toggle event fire only once per tie.
            if (!_suddenDeathActive)
            {
                _suddenDeathActive = true;
                OnSuddenDeathToggled?.Invoke(true);
            }
        }
        else
        {
            // A maximum of 0 means nobody scored: a stalemate. With teams the leaders are team
            // numbers, not players, so the players' points are checked.
            if (Mathf.Max(_playerRoundDefeatedNonPlayerHealthCurrentPointsEarned) == 0)
            {
                //stalemate
                OnRoundDefeatedNonPlayerHealthPointsTotalReached?.Invoke(-1);
            }
            else
            {
                // -1 means no tie-break has chosen a winner yet.
                int winningIndex = -1;
                // In DefeatNonPlayerHealths the most recent scorer wins, provided that scorer is
                // among the tied leaders.
                if (LevelManager.Instance.CurrentLevelWinCondition == LevelWinCondition.DefeatNonPlayerHealths)
                {
                    if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.NoTeamsCompete)
                    {
                        if (indexesOfMax.Contains(_playerWhoScoredMostRecentPoint))
                        {
                            winningIndex = _playerWhoScoredMostRecentPoint;
                        }
                    }
                    else
                    {
                        if (indexesOfMax.Contains(_teamThatScoredMostRecentPoint))
                        {
                            winningIndex =
                                PlayerManager.Instance.GetFirstPlayerOnTeam((PlayerTeam)_teamThatScoredMostRecentPoint);
                        }
                    }
                }

                // Otherwise the tie goes to the leader whose latest score came earliest, e.g. two
                // players on 4 points who last scored at 30.2 s and 41.7 s give the win to the
                // first.
                if (winningIndex == -1)
                {
                    //go by score
                    float earliestScoreTime = float.MaxValue;
                    List<int> playersWithEarliestScoreTime = new List<int>();
                    if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.NoTeamsCompete)
                    {
                        foreach (var index in indexesOfMax)
                        {
                            var currentPlayerScoreTime = _mostRecentTimePointsEarnedPlayer[index];
                            // The first leader always beats float.MaxValue, so the candidate list
                            // is never empty when the random pick runs.
                            if (currentPlayerScoreTime < earliestScoreTime)
                            {
                                earliestScoreTime = currentPlayerScoreTime;
                                playersWithEarliestScoreTime.Clear();
                                playersWithEarliestScoreTime.Add(index);
                            }
                            else if (Mathf.Approximately(currentPlayerScoreTime, earliestScoreTime))
                            {
                                // Times equal within float tolerance are kept together and settled
                                // by the random pick below.
                                playersWithEarliestScoreTime.Add(index);
                            }
                        }
                    }
                    else
                    {
                        foreach (var index in indexesOfMax)
                        {
                            var currentTeamScoreTime = _mostRecentTimePointsEarnedTeam[index];
                            if (currentTeamScoreTime < earliestScoreTime)
                            {
                                earliestScoreTime = currentTeamScoreTime;
                                playersWithEarliestScoreTime.Clear();
                                playersWithEarliestScoreTime.Add(index);
                            }
                            else if (Mathf.Approximately(currentTeamScoreTime, earliestScoreTime))
                            {
                                playersWithEarliestScoreTime.Add(index);
                            }
                        }
                    }
                    
                    // Random.Range with int bounds excludes the upper bound, so each tied
                    // candidate is equally likely.
                    winningIndex = playersWithEarliestScoreTime[Random.Range(0, playersWithEarliestScoreTime.Count)];
                    // In this mode the candidate is a team number, which becomes that team's first
                    // player.
                    if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.TeamsCompete)
                    {
                        winningIndex = PlayerManager.Instance.GetFirstPlayerOnTeam((PlayerTeam)winningIndex);
                    }
                }
                
                OnRoundDefeatedNonPlayerHealthPointsTotalReached?.Invoke(winningIndex);
            }
        }
    }

    private List<int> IndexesOfMaxScoresTeamsEnabled()
    {
        var playerCount = _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned.Length; // Number of players
        var teamCount = 3; // Number of possible teams
        int[] teamSums = new int[teamCount];
        for (int i = 0; i < playerCount; i++)
        {
            // Skipping zero-point slots means empty player slots never look up a team number.
            if (_playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[i] > 0)
            {
                teamSums[PlayerManager.Instance.GetPlayerTeamNumber(i)] += _playerRoundDefeatedNonPlayerHealthCurrentPointsEarned[i];
            }
        }

        return teamSums.IndexesOfMax();
    }
    
    /// <summary>
    /// Listeners receive the raw award together with the totals before and after the clamp.
    /// </summary>
    public delegate void NonPlayerHealthPointsAwarded(int playerNumber, int pointsToAward, int previousPointsTotal, int newPointsTotal);
    public delegate void NonPlayerHealthPointsAwardedTeam(int teamNumber, int pointsToAward, int previousPointsTotal, int newPointsTotal);
    /// <summary>
    /// winnerIndex is a player index, or -1 for a stalemate or a co-op result.
    /// </summary>
    public delegate void RoundDefeatedNonPlayerHealthPointsTotalReached(int winnerIndex);

    public delegate void SuddenDeathToggled(bool enable);
}
