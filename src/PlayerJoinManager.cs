/*
 * Runs the join screen. Joined players are placed at per-slot spawn points and their join prompts
 * are hidden; once every joined player stands in a ready region, a countdown starts and
 * GameStartTriggered fires when it ends. Each frame, Update first measures back-button holds,
 * which pause the countdown, and otherwise rechecks readiness. A player who holds back for a
 * second is removed through PlayerManager. When nobody remains, the static back event tells
 * listeners whether to reopen the versus ruleset menu and this object deactivates itself.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;

public class PlayerJoinManager : MonoBehaviour
{
    public delegate void PlayerJoinManagerBackButtonTriggered(bool pullUpVersusRulesetMenu);
    /// <summary>
    /// Raised once the last player has backed out; the flag says whether the versus ruleset menu
    /// should reappear.
    /// </summary>
    public static event PlayerJoinManagerBackButtonTriggered OnPlayerJoinManagerBackButtonTriggered;

    public delegate void BackButtonPlayerJoinUpdated(int playerIndex, float fillPercentage);
    /// <summary>
    /// Reports each player's back-hold progress as a fraction from 0 to 1.
    /// </summary>
    public static event BackButtonPlayerJoinUpdated OnBackButtonPlayerJoinUpdated;

    public static System.Action PlayerJoinManagerOpened;
    public static System.Action GameStartTriggered;

    [Header("UI References")]
    [SerializeField]
    private GameObject[] _playerJoinPrompts = new GameObject[4];
    [Header("Spawn Points and Countdown Settings")]
    [SerializeField]
    private TextMeshProUGUI countdownText;
    [SerializeField]
    private Vector3[] _mainMenuSpawnPoints = new Vector3[4];
    [SerializeField]
    private float _countdownStartDelay = 0.5f;
    private float _countdownDuration => 3f;

    private Dictionary<int, float> _playerBackHoldTimers = new Dictionary<int, float>();
    private float _backButtonHoldTime => 1f;
    private bool _anyPlayerHoldingBackButton = false;

    /// <summary>
    /// Holds the players currently inside a ready region, with the player index as both key and
    /// value; only its count is compared with _playersJoined.
    /// </summary>
    private Dictionary<int, int> _playerRegionMapping = new Dictionary<int, int>();
    
    private int _playersJoined = 0;
    private bool _gameStarting = false;

    private void OnEnable()
    {
        PlayerJoinManagerOpened?.Invoke();
        PlayerManager.Instance.EnablePlayerJoining();
        ResetRegions();
        HideCountdown();
        _anyPlayerHoldingBackButton = false;
    }

    private void OnDisable()
    {
        PlayerManager.Instance.DisablePlayerJoining();
        _anyPlayerHoldingBackButton = false;
        // A fresh dictionary drops all hold progress, so reopening the screen starts every player
        // at zero.
        _playerBackHoldTimers = new Dictionary<int, float>();
    }

    private void Start()
    {
        ResetRegions();
        HideCountdown();
        _anyPlayerHoldingBackButton = false;
    }

    private void Update()
    {
        // Back holds are read first, so while anyone holds back the countdown is stopped and
        // readiness is not rechecked.
        HandleBackButtonHold();

        if (_anyPlayerHoldingBackButton == true)
        {
            StopCountdown();
        }
        else
        {
            CheckPlayersReady();
        }
    }

    public void OnPlayerJoined(PlayerContainer playerContainer, int playerIndex)
    {
        if (playerIndex < 0) 
        {
            Debug.LogWarning($"Invalid player index: {playerIndex}");
            return;
        }

        // The index selects both the spawn point and the prompt, so it must stay below the length
        // of both arrays (four by default).
        playerContainer.InitializeOnJoin(playerIndex, _mainMenuSpawnPoints[playerIndex]);
        _playerJoinPrompts[playerIndex].SetActive(false);
        _playersJoined++;
    }

    public void OnPlayerLeft(int playerIndex, PlayerManager playerManagerCallingThis)
    {
        if (playerIndex < 0)
        {
            Debug.LogWarning($"Invalid player index: {playerIndex}");
            return;
        }

        if (_playerJoinPrompts[playerIndex].activeSelf == true)
        {
            Debug.LogWarning("Tried to make player at index " + playerIndex + " leave, but they are already inactive");
            return;    
        }
        
        _playerJoinPrompts[playerIndex].SetActive(true);
        _playersJoined--;
        _playerRegionMapping.Remove(playerIndex);

        // we only want to enact the back button in main menu if the player is specifically invoking
        // the back button here
        // if its being invoked through another method, this does not apply

        if (playerManagerCallingThis != null)
        {
            // A non-null caller means PlayerManager has already dropped the player, so
            // RemovePlayer is told not to remove it again. RemovePlayer itself calls back here
            // with null, which keeps the two methods from looping.
            RemovePlayer(playerIndex, PlayerManager.Instance.IsPlayingVersusTeamMode, true);
        }
    }

    private void ResetRegions()
    {
        _playerRegionMapping.Clear();
    }

    public void UpdatePlayerRegion(int playerIndex, bool entering)
    {
        if (entering == true)
        {
            _playerRegionMapping[playerIndex] = playerIndex;
        }
        else
        {
            if(_playerRegionMapping.ContainsKey(playerIndex) == true && _playerRegionMapping[playerIndex] == playerIndex)
            {
                _playerRegionMapping.Remove(playerIndex);
            }
        }

        CheckPlayersReady();
    }

    /// <summary>
    /// With two players joined, both standing in regions gives 2 == 2 and starts the countdown, and
    /// one stepping out drops the count to 1 and stops it. Nobody joined never counts as ready.
    /// </summary>
    private void CheckPlayersReady()
    {
        // Start countdown when all joined players are ready
        if (_playerRegionMapping.Count == _playersJoined && _playersJoined >= 1)
        {
            StartCountdown();
        }
        else
        {
            StopCountdown();
        }
    }

    private void StartCountdown()
    {
        // Update calls this every frame while players are ready, so the flag keeps the running
        // countdown from restarting.
        if (_gameStarting == true) 
        { 
            return; 
        }

        _gameStarting = true;
        StartCoroutine(CountdownCoroutine());
    }

    private void StopCountdown()
    {
        _gameStarting = false;
        // StopAllCoroutines ends every coroutine on this component, which here is the countdown.
        StopAllCoroutines();
        HideCountdown();
    }

    private IEnumerator CountdownCoroutine()
    {
        yield return new WaitForSeconds(_countdownStartDelay);

        // After the default 0.5 s delay it shows 3, 2 and 1 for a second each, so the game starts
        // about 3.5 s after everyone is ready.
        for (int i = (int)_countdownDuration; i > 0; i--)
        {
            ShowCountdown(i.ToString());
            yield return new WaitForSeconds(1f);
        }

        HideCountdown();
        StartGame();
    }

    private void ShowCountdown(string text)
    {
        countdownText.gameObject.SetActive(true);
        countdownText.text = text;
    }

    private void HideCountdown()
    {
        countdownText.gameObject.SetActive(false);
    }

    private void StartGame()
    {
        Debug.Log("Game Starting...");
        GameStartTriggered?.Invoke();
    }

    private void HandleBackButtonHold()
    {
        List<int> joinedPlayers = PlayerManager.Instance.GetJoinedPlayerIndices();

        bool isAnyPlayerBeingHeld = false;

        foreach (int playerIndex in joinedPlayers)
        {
            bool playerHoldingBackButton = PlayerManager.Instance.IsPlayerHoldingBackButton(playerIndex);
            isAnyPlayerBeingHeld |= playerHoldingBackButton;

            // make sure the player is in the dictionary
            if (_playerBackHoldTimers.ContainsKey(playerIndex) == false)
            {
                _playerBackHoldTimers[playerIndex] = 0;
            }

            // Calculate new hold time
            if (playerHoldingBackButton == true)
            {
                // The timer fills at real rate while held and drains at double rate after release:
                // a hold of 0.6 s empties 0.3 s after letting go.
                _playerBackHoldTimers[playerIndex] += Time.deltaTime;
            }
            else
            {
                if (_playerBackHoldTimers[playerIndex] > 0)
                {
                    _playerBackHoldTimers[playerIndex] -= Time.deltaTime * 2;
                }
                else
                {
                    continue;
                }
            }

            // Invoke this method to show progress update for back button hold
            _playerBackHoldTimers[playerIndex] = Mathf.Clamp(_playerBackHoldTimers[playerIndex], 0f, _backButtonHoldTime);
            OnBackButtonPlayerJoinUpdated?.Invoke(playerIndex, _playerBackHoldTimers[playerIndex] / _backButtonHoldTime);

            // If the timer reaches cap when holding back button (i.e. being held for 1 second or more...)
            if (_playerBackHoldTimers[playerIndex] >= _backButtonHoldTime)
            {
                // The ruleset-menu flag follows whether the versus team mode is being played.
                RemovePlayer(playerIndex, PlayerManager.Instance.IsPlayingVersusTeamMode, false);
                _playerBackHoldTimers[playerIndex] = 0;
            }
        }

        // Track whether any player is holding back button to pause Start Game countdown
        _anyPlayerHoldingBackButton = isAnyPlayerBeingHeld;
    }

    private void RemovePlayer(int playerIndex, bool pullUpVersusRulesetMenu, bool playerManagerAlreadyRemovedPlayer = false)
    {
        Debug.Log($"Player {playerIndex} backed out");

        // When removal starts here, PlayerManager drops the player and OnPlayerLeft updates the
        // prompt, the joined count and the region.
        if (playerManagerAlreadyRemovedPlayer == false)
        {
            PlayerManager.Instance.RemovePlayer(playerIndex);
            OnPlayerLeft(playerIndex, null);
        }

        StopCountdown();

        if (_playersJoined <= 0)
        {
            // MainMenuUIManager and MainMenuVisualsUpdateHelper react to this event; deactivating
            // then runs OnDisable, which turns joining off.
            OnPlayerJoinManagerBackButtonTriggered?.Invoke(pullUpVersusRulesetMenu);
            gameObject.SetActive(false);
            return;
        }

        // When player one backs out, every other player is removed as well
        if (playerIndex == 0)
        {
            foreach (int otherPlayerIndex in PlayerManager.Instance.GetJoinedPlayerIndices())
            {
                if (otherPlayerIndex != 0)
                {
                    // Each call removes one more player, so the call for the last remaining player
                    // takes the empty-lobby branch above.
                    RemovePlayer(otherPlayerIndex, pullUpVersusRulesetMenu, false);
                    _playerBackHoldTimers[otherPlayerIndex] = 0;
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;

        if (_mainMenuSpawnPoints != null)
        {
            foreach (var spawnPoint in _mainMenuSpawnPoints)
            {
                // Editor-only aid: a sphere of radius 0.5 marks each spawn point while the object
                // is selected.
                Gizmos.DrawWireSphere(spawnPoint, 0.5f);
            }
        }
    }
}
