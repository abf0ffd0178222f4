/*
 * Tracks timed power-ups per player and applies or removes their effects through each player's
 * PlayerPowerUpHandler. Static events register and drop players, and pickups arrive from
 * PowerUpComponent, which sends each power-up to the targets picked by its target type and starts
 * a countdown for each. Update ticks every countdown in unscaled time and removes expired entries.
 * Dash use, handler cancellation, player death and scene fade-out remove entries early, and each
 * removal path checks whether to raise BulletTimeEnded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PowerUpManager : MonoBehaviour
{
    /// <summary>
    /// The attribute targets the auto-property's backing field, so the prefab is assigned in the
    /// inspector while code outside this class can only read it.
    /// </summary>
    [field: SerializeField]
    public FlameTrailPUPInstance FlameTrailPrefab
    {
        get;
        private set;
    }

    [SerializeField]
    private SpriteDatabase _powerUpSpriteDatabase;

    /// <summary>
    /// Static, so listeners subscribe without a manager reference; this class only raises it with a
    /// null handler and false.
    /// </summary>
    public static Action<PlayerPowerUpHandler, bool> BulletTimeEnded;

    public Sprite GetPowerUpSprite(PowerUpType powerUp) => _powerUpSpriteDatabase.GetSprite((int)powerUp);
    // active power-up storage
    private Dictionary<PlayerMovement, Dictionary<PowerUpType, float>> _activePowerUpTimers = new Dictionary<PlayerMovement, Dictionary<PowerUpType, float>>();
    /// <summary>
    /// RegisterPlayer fills this and _activePowerUpTimers together, and DeregisterPlayer empties
    /// both for a player.
    /// </summary>
    private Dictionary<PlayerMovement, PlayerPowerUpHandler> _playerHandlers = new Dictionary<PlayerMovement, PlayerPowerUpHandler>();
    private void Awake()
    {
        PlayerMovement.TriggerPlayerCreated += RegisterPlayer;
        PlayerMovement.TriggerPlayerDestroyed += DeregisterPlayer;

        DashMechanics.DashUsedPowerUpTrigger += RemovePowerUp;

        PlayerPowerUpHandler.PlayerPowerUpCancelledOut += RemovePowerUp;


        PlayerHealth.OnTriggerPlayerDeath += ClearPowerUps;

        PowerUpComponent.TriggerPlayerPickedUpItem += ApplyPowerUp;

        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += ClearAllPowerUps;
    }
    /// <summary>
    /// Static events keep a reference to these handlers, so they are detached here to stop
    /// callbacks reaching a destroyed manager.
    /// </summary>
    private void OnDestroy()
    {
        PlayerMovement.TriggerPlayerCreated -= RegisterPlayer;
        PlayerMovement.TriggerPlayerDestroyed -= DeregisterPlayer;

        DashMechanics.DashUsedPowerUpTrigger -= RemovePowerUp;

        PlayerPowerUpHandler.PlayerPowerUpCancelledOut -= RemovePowerUp;

        PlayerHealth.OnTriggerPlayerDeath -= ClearPowerUps;

        PowerUpComponent.TriggerPlayerPickedUpItem -= ApplyPowerUp;

        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= ClearAllPowerUps;
    }
    private void Update()
    {
        // Unscaled delta keeps power-up durations in real seconds regardless of Time.timeScale.
        UpdatePowerUpTimers(Time.unscaledDeltaTime);
    }
    private void ApplyPowerUp(PlayerMovement player, PowerUpData powerUp)
    {
        // A pickup by a player who cannot move is ignored entirely, whatever its target type.
        if (!player.CanMove)
            return;

        List<PlayerMovement> playersToEffect = new List<PlayerMovement>();

        // filter targets based on power-up's target type
        switch (powerUp.Target)
        {
            case PowerUpTarget.Self:
                playersToEffect.Add(player);
                break;

            case PowerUpTarget.OneOpponent:
                // Only other players who can move are candidates; integer Random.Range excludes
                // its upper bound, so with 3 candidates the index is 0, 1 or 2.
                var opponents = _playerHandlers.Keys.Where(p => p != player && p.CanMove).ToList();

                if (opponents.Count > 0)
                    playersToEffect.Add(opponents[UnityEngine.Random.Range(0, opponents.Count)]);
                break;

            case PowerUpTarget.AllOpponents:
                playersToEffect.AddRange(_playerHandlers.Keys.Where(p => p != player && p.CanMove));
                break;

            case PowerUpTarget.Everyone:
                playersToEffect.AddRange(_playerHandlers.Keys.Where(p => p.CanMove));
                break;
        }

        // apply power-up to targeted players
        foreach (var target in playersToEffect)
        {
            if (!_activePowerUpTimers.ContainsKey(target))
            {
                _activePowerUpTimers[target] = new Dictionary<PowerUpType, float>();
            }

            // Assigning rather than adding means a repeat pickup resets the timer: 4 seconds left
            // on a 10-second power-up becomes 10, not 14.
            _activePowerUpTimers[target][powerUp.Type] = powerUp.Duration;

            _playerHandlers[target].ApplyPowerUpEffect(powerUp);
        }
    }

    private void UpdatePowerUpTimers(float deltaTime)
    {
        // Keys are copied and expirations collected in toRemove, because RemovePowerUp changes the
        // dictionaries being iterated.
        var keysInDictionaryReadOnlyClone = new List<PlayerMovement>(_activePowerUpTimers.Keys);

        var toRemove = new List<(PlayerMovement, PowerUpType)>();

        foreach (var player in keysInDictionaryReadOnlyClone)
        {
            var keys = new List<PowerUpType>(_activePowerUpTimers[player].Keys);

            foreach (var powerUp in keys)
            {
                _activePowerUpTimers[player][powerUp] -= deltaTime;

                // Expiry is checked after subtracting: 0.01 s left with a 0.016 s frame gives
                // -0.006, so the entry is removed this frame.
                if (_activePowerUpTimers[player][powerUp] <= 0f)
                {
                    toRemove.Add((player, powerUp));
                }
            }
        }

        // remove expired power-ups
        foreach (var (player, powerUp) in toRemove)
        {
            RemovePowerUp(player, powerUp);
        }
    }

    private void RemovePowerUp(PlayerMovement player, PowerUpType powerUpType)
    {
        // The guard turns removals for a power-up the player does not hold, such as from a dash
        // event, into no-ops.
        if (_activePowerUpTimers.ContainsKey(player) && _activePowerUpTimers[player].ContainsKey(powerUpType))
        {
            _activePowerUpTimers[player].Remove(powerUpType);
            // reset player effects
            _playerHandlers[player].RemovePowerUpEffect(powerUpType);

            HandleSpecialConditionsForPowerUpRemoval(powerUpType);
        }
    }
    private void ClearPowerUps(PlayerMovement player, bool willBeRevived)
    {
        if (_activePowerUpTimers.ContainsKey(player))
        {
            // Copied because entries are removed inside the loop; the willBeRevived flag is not
            // read.
            var keys = new List<PowerUpType>(_activePowerUpTimers[player].Keys);

            foreach (var powerUp in keys)
            {
                _activePowerUpTimers[player].Remove(powerUp);

                _playerHandlers[player].RemovePowerUpEffect(powerUp);

                // if no one has bullet time any more, announce that it ended
                HandleSpecialConditionsForPowerUpRemoval(powerUp);
            }
        }
    }

    private void ClearAllPowerUps()
    {
        foreach (var player in new List<PlayerMovement>(_playerHandlers.Keys))
        {
            ClearPowerUps(player, false);
        }
    }
    private void HandleSpecialConditionsForPowerUpRemoval(PowerUpType powerUpType)
    {
        if (powerUpType == PowerUpType.BulletTime)
        {
            // Fires only when the last holder loses it: if two players hold bullet time and one
            // expires, the count is 1 and nothing is raised.
            if (HowManyPlayersHaveGivenPowerUp(powerUpType) == 0)
            {
                BulletTimeEnded?.Invoke(null, false);
            }
        }
    }
    private int HowManyPlayersHaveGivenPowerUp(PowerUpType powerUpType)
    {
        int howMany = _activePowerUpTimers.Values.Sum(innerDict => innerDict.ContainsKey(powerUpType) ? 1 : 0);

        Debug.Log($"how many players have {powerUpType}? {howMany}");

        return howMany;
    }

    private void RegisterPlayer(PlayerMovement player)
    {
        // Repeat registrations are ignored, so a player keeps its first handler and timers.
        if (!_playerHandlers.ContainsKey(player))
        {

            PlayerPowerUpHandler handler = new PlayerPowerUpHandler();
            _playerHandlers[player] = handler;

            player.AssignPowerUpHandler(handler);

            _activePowerUpTimers[player] = new Dictionary<PowerUpType, float>();
        }
    }
    private void DeregisterPlayer(PlayerMovement player)
    {
        if (_playerHandlers.ContainsKey(player))
        {
            // Entries are dropped without calling RemovePowerUpEffect or checking for
            // BulletTimeEnded.
            _playerHandlers.Remove(player);
            _activePowerUpTimers.Remove(player);
        }
    }
}
