/*
 * Turns a dash switch into a team picker for one player number. An accepted hit advances the team
 * color index, recolors the sprite and broadcasts the player number with the new index, which
 * PlayerManager applies as that player's team. When a team mode is picked in the main menu, the
 * switch resets to index 0 and its on state is forced by whether that mode is NoTeamsCompete.
 */
using Mole.AudioManagement;
using UnityEngine;


public class TeamSelectionSwitchHelper : DashSwitch {
    public static event TriggerTeamSelectionSwitchHit OnTriggerTeamSelectionSwitchHit;
    public delegate void TriggerTeamSelectionSwitchHit(int playerNumber, int newTeamIndex);

    [SerializeField] private int _playerNumber;
    private int _currentTeamColorIndex;
    protected override bool ToggleIsOnStateOnHit => false;

    protected override void Awake() {
        // Starts from the team PlayerManager already holds for this player, or 0 when no manager
        // exists.
        if (PlayerManager.Instance != null) {
            _currentTeamColorIndex = PlayerManager.Instance.GetPlayerTeamNumber(_playerNumber);
        }
        else {
            _currentTeamColorIndex = 0;
        }
        MainMenuUIManager.OnPlayerTeamModeSelected += InitializeOnTeamModeSelected;
        base.Awake();
    }
    private void OnDestroy() {
        MainMenuUIManager.OnPlayerTeamModeSelected -= InitializeOnTeamModeSelected;
    }

    protected override void ToggleSwitch(bool initialize) {
        // A real hit on a switch that is off is rejected with a sound, while initialization skips
        // this check.
        if (!initialize && !IsOn) {
            SoundManager.PlaySound(SoundType.UIInvalidSelection, 1.0f);
            return;
        }

        base.ToggleSwitch(initialize);
        if (!initialize) {
            // Initialization keeps the current index, so the broadcast below resends the existing
            // team.
            _currentTeamColorIndex = _currentTeamColorIndex.IncrementAndLoopToZero(3);
        }
        UpdateSpriteColor(Globals.PlayerTeamColors[_currentTeamColorIndex]);

        OnTriggerTeamSelectionSwitchHit?.Invoke(_playerNumber, _currentTeamColorIndex);
    }

    private void InitializeOnTeamModeSelected(PlayerTeamMode playerTeamMode) {
        _currentTeamColorIndex = 0;
        // Resets to index 0 and broadcasts it before the on state is forced, so the broadcast
        // happens whatever that state becomes.
        ToggleSwitch(true);
        ForceIsOnStateChange(playerTeamMode == PlayerTeamMode.NoTeamsCompete);
    }
}
