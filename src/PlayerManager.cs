/*
 * Keeps one persistent table of joined players keyed by player index. Entries are added when the
 * input manager reports a join, and removed on leave, on controller loss in the main menu, or on
 * exit to the main menu. Each entry links a player's input, first paired device, spawned movement,
 * team, customization and a defeat time, where -1 means still standing. Static events from other
 * systems drive team changes, round resets and defeats. A timed defeat re-checks the round-end
 * rule for the current team mode and can raise OnTriggerRoundEnd with a winner index.
 */
using E7.Introloop;
using Mole.AudioManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using static PlayerManager;

/// <summary>
/// Manages player tracking, input assignment, and missing controller detection.
/// </summary>
public class PlayerManager : MonoBehaviour {
    public static event PlayerJoinComplete OnPlayerJoinComplete;
    public delegate void PlayerJoinComplete(int playerNumber, PlayerInput playerInput);

    public static event PlayerLeftComplete OnPlayerLeftComplete;
    public delegate void PlayerLeftComplete(int playerNumber);

    public static event TriggerRoundEnd OnTriggerRoundEnd;
    public delegate void TriggerRoundEnd(int winnerIndex, PlayerTeamMode playerTeamMode);

    public static event Action TriggerResetPlayerStateBetweenRounds;
    public static event TriggerTeamColorUpdate OnTriggerTeamColorUpdate;
    public delegate void TriggerTeamColorUpdate();


    private PlayerJoinManager _PlayerJoinManager;
    /// <summary>
    /// Cached on first use. Unity's null check also treats a destroyed manager as null, so after a
    /// scene change the property searches the new scene again and logs a warning when none exists.
    /// </summary>
    private PlayerJoinManager JoinManager {
        get {
            if (_PlayerJoinManager == null) {
                _PlayerJoinManager = FindAnyObjectByType<PlayerJoinManager>();
                if (_PlayerJoinManager == null) {
                    Debug.LogWarning("PlayerJoinManager not found in the current scene.");
                }
            }
            return _PlayerJoinManager;
        }
    }
    /// <summary>
    /// The key is the PlayerInput's playerIndex. Entries are reference objects, so handlers change
    /// their fields in place without replacing the dictionary entry.
    /// </summary>
    private readonly Dictionary<int, PlayerData> _playerData = new();

    public int PlayerCount => _playerData.Count;
    /// <summary>
    /// Builds a fresh list on every call and leaves out players whose movement has not been
    /// assigned yet, such as right after joining. The order follows dictionary enumeration.
    /// </summary>
    public List<PlayerMovement> ActivePlayerMovements {
        get {
            List<PlayerMovement> movements = new();
            foreach (PlayerData data in _playerData.Values) {
                if (data.PlayerMovement != null) {
                    movements.Add(data.PlayerMovement);
                }
            }
            return movements;
        }

    }
    /// <summary>
    /// Same filtering as the movement list, but for inputs; entries without a PlayerInput are
    /// skipped.
    /// </summary>
    public List<PlayerInput> ActivePlayerInputs {
        get {
            List<PlayerInput> playerInputs = new();
            foreach (PlayerData data in _playerData.Values) {
                if (data.PlayerInput != null) {
                    playerInputs.Add(data.PlayerInput);
                }
            }
            return playerInputs;
        }
    }


    private PlayerInputManager _playerInputManager;
    private ControlIconDatabase _iconDatabase;


    private PlayerTeamMode _playerTeamMode;
    /// <summary>
    /// Per-player record. DefeatTimestamp holds -1 while the player is undefeated this round and
    /// Time.time once defeated. PlayerTeam starts as TeamA on join.
    /// </summary>
    private class PlayerData {
        public PlayerInput PlayerInput { get; set; }
        public InputDevice InputDevice { get; set; }
        public PlayerMovement PlayerMovement { get; set; }
        public float DefeatTimestamp { get; set; }
        public PlayerTeam PlayerTeam { get; set; }
        public PlayerCustomizationData CustomizationData { get; set; }
    }

    public bool PlayerMovementExists(int playerIndex) {
        return _playerData.TryGetValue(playerIndex, out PlayerData data) && data.PlayerMovement != null;
    }
    /// <summary>
    /// Returns null both for an unknown index and for a known player whose movement is not assigned
    /// yet.
    /// </summary>
    public PlayerMovement GetPlayerMovementAtIndex(int playerIndex) {
        _playerData.TryGetValue(playerIndex, out PlayerData playerData);

        if (playerData != null && playerData.PlayerMovement != null) {
            return playerData.PlayerMovement;
        }
            
        return null;
    }
    /// <summary>
    /// Hands back the input only once the player has a movement assigned; before that, or for an
    /// unknown index, it returns null.
    /// </summary>
    public PlayerInput GetPlayerInputAtIndex(int playerIndex) {
        _playerData.TryGetValue(playerIndex, out PlayerData playerData);
        if (playerData != null && playerData.PlayerMovement != null) {
            return playerData.PlayerInput;
        }
        else {
            return null;
        }
    }

    public static PlayerManager Instance { get; private set; }

    /// <summary>
    /// Delegates to the ControlIconDatabase fetched in Awake from this same GameObject.
    /// </summary>
    public Sprite GetControlIcon(PlayerInput playerInput, ControlAction action) {
        return _iconDatabase.GetIcon(playerInput, action);
    }

    public PlayerTeamMode PlayerTeamMode => _playerTeamMode;
    /// <summary>
    /// True for both competitive modes, whether or not players were split into teams.
    /// </summary>
    public bool IsPlayingVersusTeamMode => _playerTeamMode == PlayerTeamMode.NoTeamsCompete || _playerTeamMode == PlayerTeamMode.TeamsCompete;

    private void Awake() {
        // A second copy destroys its own GameObject and skips all setup, leaving the first
        // instance and its player table in place.
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
        }
        else {
            Instance = this;
            // Persists across scene loads, and OnPlayerJoined parents player objects under this
            // object so they persist with it.
            DontDestroyOnLoad(gameObject);

            _playerInputManager = GetComponent<PlayerInputManager>();
            if (_playerInputManager == null) {
                Debug.LogError("PlayerInputManager component is missing!");
            }
            _iconDatabase = GetComponent<ControlIconDatabase>();
            if (_iconDatabase == null) {
                Debug.LogError("ControlIconDatabase component is missing!");
            }
            // Every subscription below is mirrored in OnDestroy. Adding one here needs the
            // matching removal there, or the static events keep calling a destroyed object.
            _playerInputManager.onPlayerJoined += OnPlayerJoined;
            _playerInputManager.onPlayerLeft += OnPlayerLeft;

            InputSystem.onDeviceChange += OnDeviceChange;

            TeamSelectionSwitchHelper.OnTriggerTeamSelectionSwitchHit += UpdatePlayerTeamNumber;

            PlayerContainer.NewPlayerMovementCreatedForExistingPlayerInput += HandleNewPlayerMovementCreatedForExistingPlayerInput;

            PlayerJoinManager.GameStartTriggered += HandleGameStarting;
            LevelManager.OnGameRestarted += HandleGameStarting;
            LevelManager.TriggerRoundStart += ResetPlayerDefeatStates;

            PlayerHealth.OnTriggerPlayerDeath += HandlePlayerDefeated;
            ScoreManager.OnRoundDefeatedNonPlayerHealthPointsTotalReached += AttemptTriggerEndingRound;

            MainMenuUIManager.OnPlayerTeamModeSelected += AssignInitialPlayerTeamMode;
            PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += HandleGameEnding;
            LevelManager.OnGameEndedExitToMainMenu += HandleGameEnding;
        }
    }
    private void OnDestroy() {
        // A destroyed duplicate never subscribed and never fetched its components, so only the
        // live instance unsubscribes.
        if (Instance != this) { return; }

        _playerInputManager.onPlayerJoined -= OnPlayerJoined;
        _playerInputManager.onPlayerLeft -= OnPlayerLeft;
        InputSystem.onDeviceChange -= OnDeviceChange;

        TeamSelectionSwitchHelper.OnTriggerTeamSelectionSwitchHit -= UpdatePlayerTeamNumber;

        PlayerContainer.NewPlayerMovementCreatedForExistingPlayerInput -= HandleNewPlayerMovementCreatedForExistingPlayerInput;

        PlayerJoinManager.GameStartTriggered -= HandleGameStarting;
        LevelManager.OnGameRestarted -= HandleGameStarting;
        LevelManager.TriggerRoundStart -= ResetPlayerDefeatStates;

        PlayerHealth.OnTriggerPlayerDeath -= HandlePlayerDefeated;
        ScoreManager.OnRoundDefeatedNonPlayerHealthPointsTotalReached -= AttemptTriggerEndingRound;

        MainMenuUIManager.OnPlayerTeamModeSelected -= AssignInitialPlayerTeamMode;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= HandleGameEnding;
        LevelManager.OnGameEndedExitToMainMenu -= HandleGameEnding;
    }

    private void OnPlayerJoined(PlayerInput playerInput) {
        int playerIndex = playerInput.playerIndex;

        // Indexer assignment replaces any existing entry for this index. InputDevice keeps only
        // the first paired device, or null if none is paired, and disconnect matching compares
        // against it.
        _playerData[playerIndex] = new PlayerData {
            PlayerInput = playerInput,
            InputDevice = playerInput.devices.FirstOrDefault(),
            PlayerMovement = null,
            DefeatTimestamp = -1,
            PlayerTeam = PlayerTeam.TeamA,
            CustomizationData = new PlayerCustomizationData()
        };

        // Moving the player object under this persistent manager keeps it alive across scene
        // loads.
        playerInput.transform.SetParent(transform);
        playerInput.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

        PlayerContainer playerContainer = playerInput.GetComponent<PlayerContainer>();

        // When no join manager is found, the lookup returns null; the join is still tracked and
        // announced.
        if (JoinManager != null) {
            JoinManager.OnPlayerJoined(playerContainer, playerIndex);
        }

        // Raised after the entry is stored, so listeners can already query this player by index.
        OnPlayerJoinComplete?.Invoke(playerIndex, playerInput);
    }

    private void OnPlayerLeft(PlayerInput playerInput) {
        int playerIndex = playerInput.playerIndex;
        // A player already dropped by RemovePlayer is no longer in the table. The removal and log
        // are then skipped, but the join manager and listeners are still told.
        if (_playerData.ContainsKey(playerIndex)) {
            _playerData.Remove(playerIndex);
            Debug.Log($"Player {playerIndex} left game.");
        }
        if (JoinManager != null) {
            JoinManager.OnPlayerLeft(playerIndex, this);
        }
        OnPlayerLeftComplete?.Invoke(playerIndex);
    }


    /// <summary>
    /// Handles disconnection of input devices.
    /// If in main menu, player is unassigned if their controller disconnects.
    /// If in gameplay, the player's controller has disconnected and the game should be paused until they reconnect.
    /// </summary>
    private void OnDeviceChange(InputDevice device, InputDeviceChange change) {
        if (change == InputDeviceChange.Disconnected) {
            Debug.Log($"Device disconnected: {device.displayName}");

            UnityEngine.SceneManagement.Scene currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

            // The scene is recognized by its exact name; any other active scene counts as
            // gameplay.
            if (currentScene.name == "MainMenu") {
                int removedPlayerIndex = -1;

                // Matches by deviceId against each player's stored first device, and the first
                // match wins.
                foreach (KeyValuePair<int, PlayerData> entry in _playerData) {
                    if (entry.Value.InputDevice != null && entry.Value.InputDevice.deviceId == device.deviceId) {
                        removedPlayerIndex = entry.Key;
                        break;
                    }
                }

                if (removedPlayerIndex != -1) {
                    // In the menu the player is removed outright, which destroys their input
                    // object and frees their index in the table.
                    RemovePlayer(removedPlayerIndex);
                    return;
                }
                else {
                    Debug.LogWarning("Disconnected device not matched to any tracked player.");
                }
            }
            else {
                Debug.LogWarning($"Controller disconnected during gameplay: {device.displayName}. Auto-pausing game.");

                bool controllerIsAssociatedWithAPlayer = false;
                // Stays -1 when no player owns the device, and the pause is still requested with
                // that -1.
                int playerNumber = -1;

                foreach (KeyValuePair<int, PlayerData> entry in _playerData) {
                    if (entry.Value.InputDevice != null && entry.Value.InputDevice.deviceId == device.deviceId) {
                        controllerIsAssociatedWithAPlayer = true;
                        playerNumber = entry.Key;
                        Debug.Log($"Disconnected controller belonged to Player {entry.Key + 1}. They can reconnect.");
                        break;
                    }
                }

                if (!controllerIsAssociatedWithAPlayer) {
                    Debug.LogWarning("Disconnected device not matched to any active player.");
                }

                // Without a pause manager instance, the disconnect is only logged.
                if (PauseManager.Instance != null) {
                    PauseManager.Instance.TriggerAutoPauseOnControllerDisconnect(playerNumber);
                }
            }
        }
        else if (change == InputDeviceChange.Reconnected) {
            Debug.Log($"Device reconnected: {device.displayName}");

            // Reconnection only logs. It checks every device paired to each PlayerInput, not just
            // the stored first device, and leaves the stored data unchanged.
            foreach (KeyValuePair<int, PlayerData> entry in _playerData) {
                PlayerInput playerInput = entry.Value.PlayerInput;
                if (playerInput != null) {
                    foreach (InputDevice playerDevice in playerInput.devices) {
                        if (playerDevice.deviceId == device.deviceId) {
                            Debug.Log($"Controller for Player {entry.Key + 1} has reconnected successfully!");
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// An unknown index only logs. For a tracked player, input is deactivated and devices unpaired
    /// before the object is destroyed. The entry is dropped even when the PlayerInput is already
    /// gone.
    /// </summary>
    public void RemovePlayer(int playerIndex) {
        if (!_playerData.TryGetValue(playerIndex, out PlayerData data)) {
            Debug.LogWarning($"Attempted to remove player {playerIndex}, but they were not found.");
            return;
        }

        PlayerInput playerInput = data.PlayerInput;
        if (playerInput != null) {
            playerInput.DeactivateInput();
            playerInput.user.UnpairDevicesAndRemoveUser();
            Destroy(playerInput.gameObject);
        }

        _playerData.Remove(playerIndex);
    }
    private void HandleGameEnding() {
        // Loops over a copy of the joined indices, since each removal changes the tracked players.
        foreach (int playerIndex in GetJoinedPlayerIndices()) {
            RemovePlayer(playerIndex);
        }
    }


    /// <summary>
    /// Returns a new list, so callers can remove players while iterating it.
    /// </summary>
    public List<int> GetJoinedPlayerIndices() {
        return _playerData.Keys.ToList();
    }
    /// <summary>
    /// Both joining toggles do nothing if the PlayerInputManager was missing in Awake.
    /// </summary>
    public void EnablePlayerJoining() {
        if (_playerInputManager != null) {
            _playerInputManager.EnableJoining();
        }
    }
    public void DisablePlayerJoining() {
        if (_playerInputManager != null) {
            _playerInputManager.DisableJoining();
        }
    }

    /// <summary>
    /// Unknown indices are ignored, so customization sent for a player not in the table is not
    /// kept.
    /// </summary>
    public void UpdatePlayerCustomizationData(int playerIndex, PlayerCustomizationData data) {
        if (_playerData.ContainsKey(playerIndex)) {
            _playerData[playerIndex].CustomizationData = data;
        }
    }
    /// <summary>
    /// With duplicates allowed, every color is reported free. Otherwise a color is taken when any
    /// tracked player, including the one asking, already has it.
    /// </summary>
    public bool IsColorAvailable(PlayerColor color) {
        if (GameManager.Instance.GameSettingsManager.OverallGameSettings.allowDuplicatePlayerColors) { return true; }

        foreach (PlayerData data in _playerData.Values) {
            if (data.CustomizationData != null && data.CustomizationData.ColorEnum == color) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Walks the unlocked colors in the order the asset returns them and picks the first one no
    /// player holds. Example: unlocked 2, 5, 7 with 2 taken returns 5.
    /// </summary>
    public PlayerColor GetNextAvailableColor(PlayerColorDataSO playerColorDataSO) {
        foreach (IntStringCombo unlockedColorCombo in playerColorDataSO.GetUnlockedAssets()) {
            if (IsColorAvailable((PlayerColor)unlockedColorCombo.number)) {
                return (PlayerColor)unlockedColorCombo.number;
            }
        }
        //If we have no avialable colors...
        Debug.LogError($"Tried to get next avilable colors but no avialble colors found. This should be impossible: {this}");
        return PlayerColor.NotSelected;
    }

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so the index covers the whole list. Example:
    /// four unlocked colors with two taken leave two candidates, and index 0 or 1 is picked.
    /// </summary>
    public PlayerColor GetRandomAvailableColor(PlayerColorDataSO playerColorDataSO) {
        bool allowsDuplicateColors = GameManager.Instance.GameSettingsManager.OverallGameSettings.allowDuplicatePlayerColors;
        IntStringCombo[] availablePlayerColorComboList = playerColorDataSO.GetUnlockedAssets();
        if (allowsDuplicateColors) {
            //return a random color
            int randomIndex = UnityEngine.Random.Range(0, availablePlayerColorComboList.Length);
            return (PlayerColor)availablePlayerColorComboList[randomIndex].number;
        }
        else {
            //return a random color that is unused
            List<PlayerColor> availableColors = new List<PlayerColor>();
            foreach (IntStringCombo unlockedColorCombo in availablePlayerColorComboList) {
                if (IsColorAvailable((PlayerColor)unlockedColorCombo.number)) {
                    availableColors.Add((PlayerColor)unlockedColorCombo.number);
                }
            }
            if (availableColors.Count == 0) {
                Debug.LogError("Tried to get random available color but no available colors found. This should be impossible.");
                return PlayerColor.NotSelected;
            }
            int randomIndex = UnityEngine.Random.Range(0, availableColors.Count);
            return availableColors[randomIndex];
        }
    }


    private void HandleNewPlayerMovementCreatedForExistingPlayerInput(PlayerMovement playerMovement) {
        // The player number must already be in the table from the join, or the indexer throws.
        // Storing the movement here makes it visible to the movement queries.
        _playerData[playerMovement.PlayerNumber].PlayerMovement = playerMovement;

        //Note: We have this coroutine because this NEEDS to occur once 
        //      everything is properly initialized in the player movement
        StartCoroutine(DelayUpdatePlayerTeamNumberOnPlayerMovementCreation(playerMovement));
    }
    /// <summary>
    /// Waits one frame, then reapplies the stored team through UpdatePlayerTeamNumber. That also
    /// recomputes the team mode and raises the color update for the new movement.
    /// </summary>
    private IEnumerator DelayUpdatePlayerTeamNumberOnPlayerMovementCreation(PlayerMovement playerMovement) {
        yield return null;
        UpdatePlayerTeamNumber(playerMovement.PlayerNumber, (int)_playerData[playerMovement.PlayerNumber].PlayerTeam);
    }

    /// <summary>
    /// Unknown players report 0.
    /// </summary>
    public int GetPlayerTeamNumber(int playerNumber) {
        if (!_playerData.TryGetValue(playerNumber, out PlayerData playerData)) { return 0; }
        return (int)playerData.PlayerTeam;
    }
    /// <summary>
    /// Numbers outside 0 to 2 fall back to the name for 0.
    /// </summary>
    public string GetPlayerTeamName(int playerNumber) {
        switch (GetPlayerTeamNumber(playerNumber)) {
            case 0:
                return "Orange";
            case 1:
                return "Blue";
            case 2:
                return "Green";
            default:
                return "Orange";
        }
    }

    /// <summary>
    /// Returns player indicies for a given team. If no players exist on team, returns -1.
    /// </summary>
    /// <param name="playerTeam"></param>
    /// <returns></returns>
    public int GetFirstPlayerOnTeam(PlayerTeam playerTeam) {
        foreach (KeyValuePair<int, PlayerData> entry in _playerData) {
            if (entry.Value.PlayerTeam == playerTeam) {
                return entry.Key;
            }
        }
        return -1;
    }
    /// <summary>
    /// Returns an empty array when nobody is on the team.
    /// </summary>
    public int[] GetAllPlayersOnTeam(PlayerTeam playerTeam) {
        List<int> returnList = new List<int>();
        foreach (KeyValuePair<int, PlayerData> entry in _playerData) {
            if (entry.Value.PlayerTeam == playerTeam) {
                returnList.Add(entry.Key);
            }
        }
        return returnList.ToArray();
    }
    public int[] GetAllPlayers() {
        return _playerData.Keys.ToArray();
    }

    private void UpdatePlayerTeamNumber(int playerNumber, int newTeamIndex) {
        // In FullCoop and Endless every player shares one team, so switch hits are ignored.
        if (_playerTeamMode is PlayerTeamMode.FullCoop or PlayerTeamMode.Endless) { return; }

        // Unknown player numbers are ignored. The int from the switch is cast directly to the team
        // enum.
        _playerData.TryGetValue(playerNumber, out PlayerData playerData);
        if (playerData != null) {
            playerData.PlayerTeam = (PlayerTeam)newTeamIndex;

            //Determine if the player mode should be NoTeamsCompete or TeamsCompete
            int firstTeamIndex = (int)_playerData.Values.First().PlayerTeam;

            // Example: teams A, A, A give NoTeamsCompete, while A, B, A give TeamsCompete. Any
            // single switch hit can flip the mode either way.
            bool areAllTeamsEqual = true;
            foreach (PlayerData data in _playerData.Values) {
                if (data.PlayerTeam != (PlayerTeam)firstTeamIndex) {
                    areAllTeamsEqual = false;
                    break;
                }
            }
            _playerTeamMode = areAllTeamsEqual ? PlayerTeamMode.NoTeamsCompete : PlayerTeamMode.TeamsCompete;
            OnTriggerTeamColorUpdate?.Invoke();
        }
    }

    /// <summary>
    /// Sets the mode chosen in the menu. Later switch hits may move it between NoTeamsCompete and
    /// TeamsCompete, but never out of FullCoop or Endless.
    /// </summary>
    private void AssignInitialPlayerTeamMode(PlayerTeamMode playerTeamMode) {
        _playerTeamMode = playerTeamMode;
    }

    /// <summary>
    /// Runs for both a fresh start and a restart. Joining is closed first, then defeat times are
    /// cleared before listeners reset their own per-player state.
    /// </summary>
    public void HandleGameStarting() {
        DisablePlayerJoining();

        ResetPlayerDefeatStates();  //Defeat Timestamps
        TriggerResetPlayerStateBetweenRounds?.Invoke();
    }
    private void ResetPlayerDefeatStates() {
        //Reset the defeat timestamp between rounds.
        foreach (int playerNumber in _playerData.Keys) {
            // Writing a field on the stored object does not modify the dictionary, so iterating
            // Keys while doing it is allowed.
            _playerData[playerNumber].DefeatTimestamp = -1;
        }
    }

    private void HandlePlayerDefeated(PlayerMovement playerInstance, bool willBeRevived) {
        // Defeats that will be revived neither record a time nor count toward ending the round.
        if (willBeRevived) { return; }

        int playerNumber = playerInstance.PlayerNumber;
        // Only a player whose timestamp is at or below 1 gets a new time, and only then does the
        // round-end check run.
        if (_playerData.ContainsKey(playerNumber) && _playerData[playerNumber].DefeatTimestamp <= 1.0f) {
            _playerData[playerNumber].DefeatTimestamp = Time.time;
            CheckForRoundEnd();
        }
    }
    private void CheckForRoundEnd() {
        // Counts undefeated players and, in TeamsCompete, their distinct teams. Once two teams are
        // seen, the scan stops because that round cannot end yet.
        int remainingPlayersCount = 0;
        int lastRemainingIndex = -1;
        List<PlayerTeam> activeTeams = new();

        foreach (KeyValuePair<int, PlayerData> entry in _playerData) {
            if (entry.Value.DefeatTimestamp <= 0) { // Still active
                remainingPlayersCount++;
                lastRemainingIndex = entry.Key;

                if (_playerTeamMode == PlayerTeamMode.TeamsCompete && !activeTeams.Contains(entry.Value.PlayerTeam)) {
                    activeTeams.Add(entry.Value.PlayerTeam);
                    if (activeTeams.Count > 1) { break; }
                }
            }
        }

        // Example: NoTeamsCompete with players 0, 1, 2 and only player 2 standing gives a count of
        // 1, so DetermineWinner(2) runs. In FullCoop or Endless the round ends only when nobody is
        // left, passing -1.
        if ((_playerTeamMode == PlayerTeamMode.NoTeamsCompete && remainingPlayersCount <= 1)
            || (_playerTeamMode == PlayerTeamMode.TeamsCompete && activeTeams.Count <= 1)
            || (_playerTeamMode is PlayerTeamMode.FullCoop or PlayerTeamMode.Endless && remainingPlayersCount <= 0)) {

            DetermineWinner(lastRemainingIndex);
        }
    }
    private void DetermineWinner(int lastPlayerIndex) {
        int winnerIndex = lastPlayerIndex;

        // -1 means nobody is standing. With one player in total, a level won by eliminating all
        // enemies and a mode other than FullCoop, that lone player is named winner; otherwise the
        // round ends with no winner.
        if (winnerIndex == -1) {
            if (PlayerCount == 1 && LevelManager.Instance.CurrentLevelWinCondition == LevelWinCondition.EliminateAllEnemies && _playerTeamMode != PlayerTeamMode.FullCoop) {
                winnerIndex = _playerData.Keys.First();
                AttemptTriggerEndingRound(winnerIndex);
            }
            else {
                AttemptTriggerEndingRound(-1);
            }
        }
        else {
            // Swaps the winner for any other player whose recorded defeat time is earlier than the
            // current winner's stored time.
            foreach (KeyValuePair<int, PlayerData> entry in _playerData) {
                if (entry.Key != winnerIndex && entry.Value.DefeatTimestamp != -1
                    && entry.Value.DefeatTimestamp < _playerData[winnerIndex].DefeatTimestamp) {
                    winnerIndex = entry.Key;
                }
            }

            AttemptTriggerEndingRound(winnerIndex);
        }

        // Clears all defeat times after every end attempt, including one skipped because no round
        // was in progress.
        ResetPlayerDefeatStates();
    }
    private void AttemptTriggerEndingRound(int winnerIndex) {
        // Round end is raised only while the level reports a round in progress, so calls from
        // defeats, the score manager or manual triggers outside a round do nothing.
        if (LevelManager.Instance.RoundInProgress) {
            OnTriggerRoundEnd?.Invoke(winnerIndex, _playerTeamMode);
        }
    }
    public void TriggerRoundEndManually(int winnerIndex) {
        AttemptTriggerEndingRound(winnerIndex);
    }
    public bool IsAnyPlayerHoldingBackButton() {
        foreach (PlayerData playerData in _playerData.Values) {
            // Relies on every tracked player having a non-null PlayerInput whose actions include
            // one named Cancel.
            InputAction cancelAction = playerData.PlayerInput.actions["Cancel"];
            if (cancelAction.IsPressed()) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An unknown index returns false before the action lookup runs.
    /// </summary>
    public bool IsPlayerHoldingBackButton(int playerIndex) {
        return _playerData.ContainsKey(playerIndex) && _playerData[playerIndex].PlayerInput.actions["Cancel"].IsPressed();
    }

    public bool ArePlayersOnSameTeam(PlayerMovement playerA, PlayerMovement playerB) {
        bool playersAreOnSameTeam;
        // FullCoop treats everyone as allies and NoTeamsCompete treats everyone as rivals. Other
        // modes compare stored teams, which needs both player numbers to be tracked.
        switch (_playerTeamMode) {
            case PlayerTeamMode.FullCoop:
                playersAreOnSameTeam = true;
                break;
            case PlayerTeamMode.NoTeamsCompete:
                playersAreOnSameTeam = false;
                break;
            default:
                playersAreOnSameTeam = _playerData[playerA.PlayerNumber].PlayerTeam == _playerData[playerB.PlayerNumber].PlayerTeam;
                break;
        }
        return playersAreOnSameTeam;
    }
}
