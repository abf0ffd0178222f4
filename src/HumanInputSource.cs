/*
 * Turns one player's Input System actions into the move vector and dash-held flag that the
 * player's movement reads, and passes dash changes and pause presses straight to the movement
 * component. The constructor attaches the handlers and Dispose detaches them. Until Dispose runs,
 * the static unpause event keeps this object reachable. When the unpause cooldown ends, the dash
 * button is read again so the movement's dash state matches the button.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class HumanInputSource : IPlayerInputSource, IDisposable
{
    private PlayerMovement _playerMovement;
    private PlayerInput _playerInput;
    private Vector2 _moveInput;
    private bool _dashHeld;

    public Vector2 GetMovementInput() => _moveInput;
    public void ZeroOutMovement() => _moveInput = Vector2.zero;

    public bool IsDashHeld() => _dashHeld;

    public HumanInputSource(PlayerMovement playerMovement, PlayerInput input)
    {
        _playerMovement = playerMovement;
        _playerInput = input;
        _playerInput.actions["Navigate"].performed += OnMove;
        // Cancel also goes to OnMove, where ReadValue returns zero, so letting go of the stick
        // resets movement to zero.
        _playerInput.actions["Navigate"].canceled += OnMove;
        _playerInput.actions["Dash"].performed += OnDash;
        // On cancel the value reads 0, so _dashHeld becomes false and the release is reported as
        // well.
        _playerInput.actions["Dash"].canceled += OnDash;
        _playerInput.actions["Pause"].performed += OnPause;
        PauseManager.UnpauseCooldownEnded += ReconcileDashState;
    }

    public void Dispose()
    {
        if (_playerInput != null)
        {
            _playerInput.actions["Navigate"].performed -= OnMove;
            _playerInput.actions["Navigate"].canceled -= OnMove;
            _playerInput.actions["Dash"].performed -= OnDash;
            _playerInput.actions["Dash"].canceled -= OnDash;
            _playerInput.actions["Pause"].performed -= OnPause;
        }
        PauseManager.UnpauseCooldownEnded -= ReconcileDashState;
    }

    private void OnMove(InputAction.CallbackContext ctx)
    {
        _moveInput = ctx.ReadValue<Vector2>();
    }

    private void OnDash(InputAction.CallbackContext ctx)
    {
        _dashHeld = ctx.ReadValue<float>() > 0f;
        _playerMovement.OnDashInputTriggered(_dashHeld);
    }

    private void OnPause(InputAction.CallbackContext ctx)
    {
        _playerMovement.InputSourceTriggeredPause(this);
    }

    private void ReconcileDashState()
    {
        if (_playerInput == null || _playerMovement == null)
        {
            return;
        }

        // Reads the button's current value rather than the last event, so _dashHeld matches the
        // physical button after the pause.
        bool holding = _playerInput.actions["Dash"].ReadValue<float>() > 0f;
        _dashHeld = holding;

        _playerMovement.ReconcileDashStateAfterCooldown(holding);
    }
}
