/*
 * Drives one player's avatar. Each physics step it applies movement force from a human or AI input
 * source, and it charges and releases dashes through DashMechanics. Speed and dash attack power
 * are derived from shape stats, tile effects and power-ups. Awake gathers components, Initialize
 * sets the player number, input source, appearance and base stats, and Start subscribes to round,
 * health and power-up events, which OnDestroy removes again. Death, revival and round resets
 * toggle the private movement flag, the collider and the body type. Every invincibility grant goes
 * through one helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mole.AudioManagement;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

public class PlayerMovement : MonoBehaviour
{
	private PlayerContainer _playerContainer;
	/// <summary>
	/// Set in Initialize to either an AIInputSource or a HumanInputSource. It is read every frame
	/// for movement and dash-held state, and disposed in OnDestroy when it implements IDisposable.
	/// </summary>
	private IPlayerInputSource _inputSource;
    public int PlayerNumber { get; private set; }

	private PlayerInput PlayerInput => _playerContainer.PlayerInputAccess;

	private bool _canMove = true;
	/// <summary>
	/// True only when the private flag is set and the level is not freezing movement. Setting it
	/// false also zeroes the source's movement and the body's velocity; several methods below write
	/// _canMove directly and skip that zeroing.
	/// </summary>
	public bool CanMove 
	{
		get => _canMove && !LevelManager.Instance.MovementIsFrozen;
		set 
		{
			_canMove = value;
			if (!_canMove)
			{
				_inputSource.ZeroOutMovement();
				Rigidbody.linearVelocity = Vector2.zero;
			}
		}
	}

	/// <summary>
	/// Target of ProcessPlayerRevival. It stays at the origin until
	/// SetCurrentLevelSpawnPointToCurrentPosition is called.
	/// </summary>
	private Vector2 _currentLevelSpawnPoint = Vector2.zero;
	public void SetCurrentLevelSpawnPointToCurrentPosition()
	{
		_currentLevelSpawnPoint = transform.position;
	}

	[SerializeField]
	private ShapeStats _shapeStats;

	/// <summary>
	/// These defaults are replaced by ApplyPlayerBaseStats during Initialize. Awake builds
	/// TileEffectHandler with the default drag, which is why ApplyPlayerBaseStats pushes the new
	/// drag to it.
	/// </summary>
	private float _baseLinearDrag = 3f;
	private float _baseMass = 2f;
	[SerializeField]
	private float _baseSpeed = 40f;
	/// <summary>
	/// Once the dash has been held for at least 0.1 s, speed shrinks with the charge fraction,
	/// floored at 25%. Example with base 40, all multipliers 1 and a 0.5 s max timer: held 0.05
	/// gives 40; held 0.3 gives charge 0.6, factor 0.4, so 16; held 0.5 or more gives factor 0.25,
	/// so 10.
	/// </summary>
	private float TotalSpeed => _baseSpeed 
						* TileEffectHandler.BaseSpeedMultiplier 
						* PowerUpHandler.SpeedBoostModifier
						* PowerUpHandler.BulletTimeSpeedMultiplier
						* (_dashHeldTime >= 0.1f ? Mathf.Max(1f - CalculateDashHeldTimeMultiplier, 0.25f) : 1f);

	private float _baseMaxDashTimer = 0.5f;
	public float MaxDashTimerToUse => _baseMaxDashTimer;
	private float _baseDashCooldown = 0.5f;
	public float DashCooldownToUse => _baseDashCooldown;

	private float _dashHeldTime = 0f;
	/// <summary>
	/// Charge fraction from 0 to 1: the held time clamped to the max timer, divided by that timer.
	/// For example, 0.25 / 0.5 = 0.5. IsDashReady is true only at full charge.
	/// </summary>
	public float CalculateDashHeldTimeMultiplier => Mathf.Min(_dashHeldTime, MaxDashTimerToUse) / MaxDashTimerToUse;
	public bool IsDashReady() => CalculateDashHeldTimeMultiplier >= 1f;

	private DashMechanics _dashMechanics;
	public Vector2 FacingDirection => _dashMechanics.GetDashDirection(_inputSource.GetMovementInput(), transform.rotation);
	public bool IsDashing => _dashMechanics.IsDashing;
	public bool IsFullyChargedDash => _dashMechanics.IsFullyChargedDash;
	
	[SerializeField]
	private int _baseDashAttackPower = 1;
	/// <summary>
	/// Base power, plus 1 when the body is heavier than the base mass, minus 1 when lighter, 0 when
	/// approximately equal, plus 1 while the sharp power-up is active. Example: base 1, mass 3
	/// against base mass 2, sharp active gives 3.
	/// </summary>
	public int TotalDashAttackPower => _baseDashAttackPower
										+ (Mathf.Approximately(Rigidbody.mass, _baseMass) ? 0 : (Rigidbody.mass > _baseMass ? 1 : -1))
										+ TotalSharpPowerUpNoDashAttackPower;
	public int TotalSharpPowerUpNoDashAttackPower => PowerUpHandler.SharpPowerUpActive ? 1 : 0;

	/// <summary>
	/// True whenever the handler's bullet-time base multiplier differs from 1.
	/// </summary>
	public bool HasBulletTimePowerUp => !Mathf.Approximately(PowerUpHandler.BulletTimeBaseMultiplier, 1f);

    private PlayerNameTag _playerNameTag;

    private string _playerDisplayName;
    public void SetNameTagVisibility(bool visible)
    {
        if (_playerNameTag != null)
        {
            _playerNameTag.gameObject.SetActive(visible);
        }
    }

    private int _roundCurrentPointsScored = 0;
	private DashArrowVisualizer _dashArrowVisualizer;

	private PlayerVisualsHandler _playerVisualsHandler;
	public PlayerVisualsHandler PlayerVisualsHandler => _playerVisualsHandler;

    public Rigidbody2D Rigidbody { get; private set; }
	public Vector2 CurrentVelocity => Rigidbody.linearVelocity;
    public TileEffectHandler TileEffectHandler { get; private set; }
    public PlayerPowerUpHandler PowerUpHandler { get; private set; }
    public SharedMaterialManager PlayerMaterialManager { get; private set; }

    /// <summary>
    /// Found on every access. Hierarchy layout the code expects: child 0 holds the shape sprite,
    /// with eyes at 0/0, hat at 0/1, sharp at 0/2 and outline at 0/3; child 1 is the name tag and
    /// child 2 the dash arrow. Reordering children breaks these lookups.
    /// </summary>
    private SpriteRenderer ShapeSpriteRenderer => transform.GetChild(0).GetComponent<SpriteRenderer>();
	public Color ShapeColor => ShapeSpriteRenderer.color;

    private SpriteRenderer EyesSpriteRenderer => transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>();
	private SpriteRenderer HatSpriteRenderer => transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>();

	public SpriteRenderer SharpSpriteRenderer => _sharpSpriteRenderer;
	private SpriteRenderer _sharpSpriteRenderer;
	private SpriteRenderer _outlineSpriteRenderer;


    public event Action<PlayerPowerUpHandler> TriggerPlayerPowerUpHandlerAssigned;

	/// <summary>
	/// Static events shared by every player; the instance passed along tells subscribers which
	/// player it was.
	/// </summary>
	public static event Action<PlayerMovement> TriggerPlayerCreated;
    public static event Action<PlayerMovement> TriggerPlayerDestroyed;
    public static event Action<MultiplayerEventSystem, PlayerInput, bool> TriggerPauseButtonClicked;




    /// <summary>
    /// Acts only when the calling source is this player's own, so one player's pause button cannot
    /// raise the event on another player.
    /// </summary>
    public void InputSourceTriggeredPause(HumanInputSource inputSource)
	{
		if (inputSource == _inputSource)
		{
            TriggerPauseButtonClicked?.Invoke(_playerContainer.EventSystemAccess, _playerContainer.PlayerInputAccess, false);
        }
    }

	/// <summary>
	/// Arguments are player number, current health, max health and whether damage was taken, as
	/// raised by HandleHealthChanged and ProcessPlayerRevival.
	/// </summary>
	public static event Action<int, int, int, bool> TriggerPlayerHealthChanged;




    private Collider2D _collider;
	private PlayerHealth _playerHealth;

    /// <summary>
    /// PlayerHealth, DashMechanics, Rigidbody2D and Collider2D must sit on this object. Initialize
    /// depends on the dash arrow and health fields set here.
    /// </summary>
    private void Awake()
    {
		Rigidbody = GetComponent<Rigidbody2D>();
		_collider = GetComponent<Collider2D>();

		TileEffectHandler = new TileEffectHandler(this, _baseLinearDrag);

		_dashMechanics = GetComponent<DashMechanics>();
		_dashMechanics.Initialize(this);
		_dashArrowVisualizer = transform.GetChild(2).GetComponent<DashArrowVisualizer>();

        PlayerMaterialManager = transform.GetChild(0).GetComponent<SharedMaterialManager>();

        _playerHealth = GetComponent<PlayerHealth>();
    }

	private Task _revivingPlayerTask;



    [SerializeField]
    private MMF_Player _respawnFeedback;



    /// <summary>
    /// Start dereferences PowerUpHandler to subscribe, so AssignPowerUpHandler must run before it.
    /// The visuals handler created here is used by Update and by most event handlers.
    /// </summary>
    private void Start()
    {
		_playerVisualsHandler = new PlayerVisualsHandler(this, transform, ShapeSpriteRenderer, PlayerMaterialManager.SharedMaterial);

		TriggerPlayerCreated?.Invoke(this);

        PlayerManager.OnTriggerTeamColorUpdate += UpdateTeamOutlineColor;

        _playerHealth.OnHealthChanged += HandleHealthChanged;
		_playerHealth.OnInvincibilityEnded += _playerVisualsHandler.TriggerInvincibilityEnded;
        ScoreChangeOverTimeRegion.OnScoreChangeOverTimePointsEarned += _playerVisualsHandler.ScoreChangeOverTimePointsEarned;

        PowerUpHandler.OnSpeedBoostStatusChanged += _playerVisualsHandler.SpeedBoostStatusChanged;
        PowerUpHandler.OnWeightModifiedByPowerUp += WeightChangedViaPowerUp;
		// These bullet-time events are static and fire for every player's handler, so the handlers
		// below compare the handler instance.
		PlayerPowerUpHandler.BulletTimeStarted += BulletTimeStartedForPlayer;
		PlayerPowerUpHandler.BulletTimeRemoved += BulletTimeRemovedFromPlayer;
		PowerUpHandler.OnFlameTrailPowerUpUpdated += _playerVisualsHandler.FlameTrailStatusChanged;
		PowerUpHandler.OnSharpPowerUpUpdated += _playerVisualsHandler.SharpPowerUpUpdated;
		PowerUpHandler.OnInvincibilityPowerUpUpdated += InvincibilityPowerUpStatusChanged;
		PowerUpHandler.OnChargedDashPowerUpUpdated += ChargedDashPowerUpStatusChanged;

        PlayerManager.TriggerResetPlayerStateBetweenRounds += ResetPlayerStateBetweenRounds;

        LevelManager.TriggerRoundStartScreenTransition += PreRoundStartEffectsTriggered;
        LevelManager.TriggerRoundStart += RoundStartTriggered;
		// Both the reset-between-rounds event and the fade before a scene load lead to the same
		// reset, which leaves movement disabled until RoundStartTriggered.
		LevelManager.TriggerFullyFadedOutPreNewSceneLoad += ResetPlayerStateBetweenRounds;

		// Static death event: HandlePlayerDeath filters it by player number.
		PlayerHealth.OnTriggerPlayerDeath += HandlePlayerDeath;
		NonPlayerHealth.OnNonPlayerHealthDefeated += ScoredPointsCheckIfShouldGrantInvincibility;
		Health.OnNonPlayerHealthDamageDealtPointsEarned += ScoredPointsCheckIfShouldGrantInvincibility;
		PlayerHudManager.OnGrowPlayersInHigherPlaces += ChangeSizeInVersusEndedCutscene;

		PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += ResetOnReturnToMainMenu;
		LevelManager.OnGameEndedExitToMainMenu += ResetOnReturnToMainMenu;
    }

    /// <summary>
    /// Removes every handler Start added. Any static subscription left behind would keep this
    /// destroyed object referenced and called.
    /// </summary>
    private void OnDestroy()
    {
        TriggerPlayerDestroyed?.Invoke(this);

        PlayerManager.OnTriggerTeamColorUpdate -= UpdateTeamOutlineColor;

        _playerHealth.OnHealthChanged -= HandleHealthChanged;
        _playerHealth.OnInvincibilityEnded -= _playerVisualsHandler.TriggerInvincibilityEnded;
		ScoreChangeOverTimeRegion.OnScoreChangeOverTimePointsEarned -= _playerVisualsHandler.ScoreChangeOverTimePointsEarned;

        PowerUpHandler.OnSpeedBoostStatusChanged -= _playerVisualsHandler.SpeedBoostStatusChanged;
        PowerUpHandler.OnWeightModifiedByPowerUp -= WeightChangedViaPowerUp;
		PlayerPowerUpHandler.BulletTimeStarted -= BulletTimeStartedForPlayer;
		PlayerPowerUpHandler.BulletTimeRemoved -= BulletTimeRemovedFromPlayer;
		PowerUpHandler.OnFlameTrailPowerUpUpdated -= _playerVisualsHandler.FlameTrailStatusChanged;
		PowerUpHandler.OnSharpPowerUpUpdated -= _playerVisualsHandler.SharpPowerUpUpdated;
		PowerUpHandler.OnInvincibilityPowerUpUpdated -= InvincibilityPowerUpStatusChanged;
		PowerUpHandler.OnChargedDashPowerUpUpdated -= ChargedDashPowerUpStatusChanged;

        PlayerManager.TriggerResetPlayerStateBetweenRounds -= ResetPlayerStateBetweenRounds;

        LevelManager.TriggerRoundStartScreenTransition -= PreRoundStartEffectsTriggered;
        LevelManager.TriggerRoundStart -= RoundStartTriggered;
		LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= ResetPlayerStateBetweenRounds;

		PlayerHealth.OnTriggerPlayerDeath -= HandlePlayerDeath;
		NonPlayerHealth.OnNonPlayerHealthDefeated -= ScoredPointsCheckIfShouldGrantInvincibility;
		Health.OnNonPlayerHealthDamageDealtPointsEarned -= ScoredPointsCheckIfShouldGrantInvincibility;
        PlayerHudManager.OnGrowPlayersInHigherPlaces -= ChangeSizeInVersusEndedCutscene;

		PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= ResetOnReturnToMainMenu;
		LevelManager.OnGameEndedExitToMainMenu -= ResetOnReturnToMainMenu;

        (_inputSource as IDisposable)?.Dispose();
        _inputSource = null;
    }

    /// <summary>
    /// While dashing, DashMechanics owns the motion, so no input force or rotation is applied. Tile
    /// effects still update every step while movement is allowed.
    /// </summary>
    private void FixedUpdate()
	{
		if (CanMove == false) return;

        if (_dashMechanics.IsDashing == false)
		{
			Vector2 input = _inputSource.GetMovementInput();
            Rigidbody.ApplyMovementForce(input, TotalSpeed);
            Rigidbody.RotateInDirectionOfInput(input);
		}

		TileEffectHandler.UpdateTileEffects(transform.position);
    }

    /// <summary>
    /// Sprite mirroring, particles and the AI tick run before the CanMove gate, so an AI keeps
    /// deciding while frozen. After the gate, a held dash grows the charge each frame while
    /// DashMechanics allows dashing.
    /// </summary>
    private void Update()
    {
        _playerVisualsHandler.CheckForMirroringSprite();

        _playerVisualsHandler.UpdateMovementParticles((_inputSource.GetMovementInput() != Vector2.zero || _dashMechanics.IsDashing) 
                                                        && CanMove);

        (_inputSource as AIInputSource)?.TickAI();

        if (CanMove == false) return; 

        if (PowerUpHandler != null && PowerUpHandler.InvincibilityPowerUpActive)
        {
            TriggerInvincibilityHelper(InvincibilityReason.PowerUpRelated);
        }

        if (_inputSource.IsDashHeld() && _dashMechanics.CanDash)
        {
			if (PowerUpHandler != null && PowerUpHandler.ChargedDashPowerUpActive)
			{
				// The charged dash power-up jumps straight to full charge.
				_dashHeldTime = MaxDashTimerToUse;
			}
			else
			{
				// Charge time is scaled by the bullet-time multiplier. With 0.5 at 60 fps, each
				// frame adds about 0.0083 s, so a 0.5 s charge takes about one real second.
				_dashHeldTime += Time.deltaTime * PowerUpHandler.BulletTimeBaseMultiplier;
			}
			
			_playerVisualsHandler.DashChargingUpdate(CalculateDashHeldTimeMultiplier);
			_dashArrowVisualizer.UpdateDashArrowVisibility(CalculateDashHeldTimeMultiplier);
        }
		else if (PowerUpHandler != null && PowerUpHandler.ChargedDashPowerUpActive && _dashMechanics.CanDash)
		{
			// Ensures Dash Arrow Visible when the charged dash power-up is first gotten.
            _dashArrowVisualizer.UpdateDashArrowVisibility(1f);
        }
    }

    /// <summary>
    /// Must follow Awake, because it uses the dash arrow and health set there. The display name is
    /// 1-based: index 0 gives "P1".
    /// </summary>
    public void Initialize(int playerIndex, PlayerContainer playerContainer, PlayerCustomizationData selectedOptions, bool playerIsAI)
    {
		PlayerNumber = playerIndex;
        _playerDisplayName = $"P{playerIndex + 1}";
        _playerNameTag = transform.GetChild(1).GetComponent<PlayerNameTag>();

		_playerContainer = playerContainer;

		if (playerIsAI)
		{
			_inputSource = new AIInputSource(this);
		}
		else
		{
        	// PlayerInput reads _playerContainer, so the container must be assigned above first.
        	_inputSource = new HumanInputSource(this, PlayerInput);
		}

		ShapeSpriteRenderer.color = selectedOptions.Color;
        _dashArrowVisualizer.Initialize(selectedOptions.Color);

        EyesSpriteRenderer.sprite = selectedOptions.EyesSprite;
        HatSpriteRenderer.sprite = selectedOptions.HatSprite;

        _sharpSpriteRenderer = transform.GetChild(0).GetChild(2).GetComponent<SpriteRenderer>();
		_sharpSpriteRenderer.enabled = false;
        _outlineSpriteRenderer = transform.GetChild(0).GetChild(3).GetComponent<SpriteRenderer>();
		// The outline is shown only in team-compete mode and is colored by the player's team
		// index; UpdateTeamOutlineColor repeats this when teams change.
		_outlineSpriteRenderer.gameObject.SetActive(PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.TeamsCompete);
		_outlineSpriteRenderer.color = Globals.PlayerTeamColors[PlayerManager.Instance.GetPlayerTeamNumber(PlayerNumber)];

		_playerHealth.SetMaxHealth(GameManager.Instance.CurrentRuleset.BasePlayerMaxHealth);
        _playerNameTag.Initialize(_playerDisplayName, playerIndex, selectedOptions.Color);

        // Runs last so shape stats overwrite the field defaults.
        ApplyPlayerBaseStats();
    }

	private void UpdateTeamOutlineColor()
	{
        _outlineSpriteRenderer.gameObject.SetActive(PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.TeamsCompete);
        _outlineSpriteRenderer.color = Globals.PlayerTeamColors[PlayerManager.Instance.GetPlayerTeamNumber(PlayerNumber)];
	}

    private void ApplyPlayerBaseStats()
    {
        _baseLinearDrag = _shapeStats.BaseLinearDrag;
        TileEffectHandler.UpdateBaseLinearDrag(this, _baseLinearDrag);

        _baseMass = _shapeStats.BaseMass;
        Rigidbody.mass = _baseMass;
        _baseSpeed = _shapeStats.BaseSpeed;

        _baseMaxDashTimer = _shapeStats.BaseMaxDashTimer;
        _baseDashCooldown = _shapeStats.BaseDashCooldown;
    }




    /// <summary>
    /// Stops this object's coroutines, including a staggered pre-round effect, and stops the
    /// revival task. It leaves _canMove false; RoundStartTriggered and ResetOnReturnToMainMenu set
    /// it true afterwards.
    /// </summary>
    private void ResetPlayerStateBetweenRounds()
    {
        StopAllCoroutines();
        _revivingPlayerTask.StopTask();

        _canMove = false;
        _playerContainer.EventSystemAccess.enabled = true;

        // Simulation is off while velocity, body type and collider are restored, and is switched
        // back on at the end.
        Rigidbody.simulated = false;

        _collider.enabled = true;
        Rigidbody.bodyType = RigidbodyType2D.Dynamic;
        Rigidbody.linearVelocity = Vector2.zero;
        Rigidbody.angularVelocity = 0f;

        _dashHeldTime = 0f;
        _dashMechanics.ResetDashStateBetweenRounds();

        _dashArrowVisualizer.UpdateDashArrowVisibility(0f);

        _playerVisualsHandler.ResetAllVisuals();

        _playerHealth.FullyHealBetweenRounds();

        _roundCurrentPointsScored = 0;

        // Restores base mass and unit scale, undoing weight power-ups and cutscene growth.
        ResetSize();

        Rigidbody.simulated = true;
    }




    private void PreRoundStartEffectsTriggered()
    {
		StartCoroutine(DelayPreRoundStartEffectsTriggered());
    }

	/// <summary>
	/// Staggered by 0.2 real seconds per player number, unaffected by time scale: player 0 runs at
	/// once, player 2 after 0.4 s. Only player number 0 plays the teleport sound.
	/// </summary>
	private IEnumerator DelayPreRoundStartEffectsTriggered()
	{
        yield return new WaitForSecondsRealtime(0.2f * PlayerNumber);

        if (PlayerNumber == 0)
        {
            SoundManager.PlaySound(SoundType.Teleport);
        }

        _playerVisualsHandler.TriggerPreRoundStartVisualEffect();

        _respawnFeedback.PlayFeedbacks();
    }

    private void RoundStartTriggered()
	{
		ResetPlayerStateBetweenRounds();
		_canMove = true;
	}

	private void ResetOnReturnToMainMenu()
	{
		ResetPlayerStateBetweenRounds();
		_canMove = true;
    }

    /// <summary>
    /// The event fires for every player, so only the matching number proceeds. A previous revival
    /// task is stopped before a new one starts, so at most one runs for this player.
    /// </summary>
    private void HandlePlayerDeath(PlayerMovement playerInstance, bool willBeRevived)
	{
		if (playerInstance.PlayerNumber != PlayerNumber) return;

		_canMove = false;

		_collider.enabled = false;

		_dashHeldTime = 0f;
        // Stops DashMechanics' own coroutines too, so an in-progress dash cannot keep moving a
        // dead player.
        _dashMechanics.StopAllCoroutines();
		_dashArrowVisualizer.UpdateDashArrowVisibility(0f);
        _dashMechanics.ResetDashStateBetweenRounds();

		StopAllCoroutines();

        if (willBeRevived)
        {
            _revivingPlayerTask.StopTask();
            _revivingPlayerTask = new Task(ProcessPlayerRevival());
        }
    }

    /// <summary>
    /// Moves to the stored spawn point and holds the body kinematic while the effects play. It
    /// grants invincibility before and again after the effect bursts, and restores dynamic body,
    /// collider and movement only at the end.
    /// </summary>
    private IEnumerator ProcessPlayerRevival()
    {
		yield return Globals.TwoSecWait;

        transform.position = _currentLevelSpawnPoint;
        SoundManager.PlaySound(SoundType.Teleport);

        Rigidbody.HaltRigidbodyMovement();
        Rigidbody.bodyType = RigidbodyType2D.Kinematic;

		yield return null;

        _playerVisualsHandler.ResetAllVisuals();

        yield return null;

        _respawnFeedback.PlayFeedbacks();
        TriggerInvincibilityHelper(InvincibilityReason.Reviving);

        // Runs twice (i = 0 and 1), each burst followed by Globals.OneFourthSecWait.
        for (int i = 0; i <= 1; i++)
		{
            BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
			yield return Globals.OneFourthSecWait;
		}

		yield return null;

        _playerHealth.FullyHealBetweenRounds();
        // Reports full health with tookDamage false, so listeners see a heal rather than a hit.
        TriggerPlayerHealthChanged?.Invoke(PlayerNumber, _playerHealth.MaxHealth, _playerHealth.MaxHealth, false);

        TriggerInvincibilityHelper(InvincibilityReason.Reviving);

        yield return null;

        Rigidbody.bodyType = RigidbodyType2D.Dynamic;

        _collider.enabled = true;
        _canMove = true;
    }

    #region Invincibility Grants

    /// <summary>
    /// Grants only when the points are for this player and positive, the player can move, the dash
    /// caused the damage, and a round is in progress. Two events with the same signature share this
    /// handler.
    /// </summary>
    private void ScoredPointsCheckIfShouldGrantInvincibility(int playerNumber, int pointsToAward, NonPlayerHealth nonPlayerHealth, bool playerDirectlyCausedDamageViaDash)
    {
        if (playerNumber != PlayerNumber || pointsToAward <= 0 || CanMove == false || playerDirectlyCausedDamageViaDash == false || LevelManager.Instance.RoundInProgress == false) return;

        TriggerInvincibilityHelper(InvincibilityReason.ScoredPointWhileDashing);
    }

    /// <summary>
    /// Without teams any opponent qualifies; in team mode only one whose team name differs.
    /// </summary>
    public void AttemptToggleInvincibilityForDashingIntoOpponent(PlayerMovement otherPlayer)
	{
		if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.NoTeamsCompete
			|| PlayerManager.Instance.GetPlayerTeamName(otherPlayer.PlayerNumber) != PlayerManager.Instance.GetPlayerTeamName(PlayerNumber)) // Different Team!
		{
			TriggerInvincibilityHelper(InvincibilityReason.FullyChargedDashIntoOpponent);
		}
	}

	// Direct Trigger
	public void DashSwitchToggled() => TriggerInvincibilityHelper(InvincibilityReason.ScoredPointWhileDashing);

	public void PowerUpRelatedInvincibility() => TriggerInvincibilityHelper(InvincibilityReason.PowerUpRelated);

    /// <summary>
    /// Pairs the health invincibility with the take-damage visual effects.
    /// </summary>
    private void TriggerInvincibilityHelper(InvincibilityReason reason)
    {
		_playerHealth.TriggerInvincibility(reason);
        _playerVisualsHandler.TriggerTakeDamageEffects(true, true);
    }

    #endregion

    #region Dash Method

    /// <summary>
    /// Ignored while paused or in the unpause cooldown. A press resets the charge to zero, or to
    /// full with the charged dash power-up. A release fires the dash with the charge fraction and
    /// any time held beyond the max timer. Example with a 0.5 s max and 0.8 s held: fraction 1,
    /// overflow 0.3.
    /// </summary>
    public void OnDashInputTriggered(bool isHeld)
    {
        if (PauseManager.Instance != null)
		{
			if (PauseManager.Instance.IsInUnpauseCooldown || PauseManager.Instance.IsPaused)
			{
				return;
			}
		}

		if (isHeld)
		{
            if (PauseManager.Instance == null || !PauseManager.Instance.IsPaused)
			{
                if (PowerUpHandler != null && PowerUpHandler.ChargedDashPowerUpActive)
                {
                    _dashHeldTime = MaxDashTimerToUse;
                    return;
                }

                _dashHeldTime = 0f;
            }
        }
        else
        {
            if (CanMove)
            {
                _dashMechanics.TriggerDash(_inputSource.GetMovementInput(), transform.rotation, CalculateDashHeldTimeMultiplier, Mathf.Max(0f, _dashHeldTime - MaxDashTimerToUse));
                _dashArrowVisualizer.UpdateDashArrowVisibility(0f);

                _dashHeldTime = 0f;
            }
            else if (PauseManager.Instance == null || !PauseManager.Instance.IsPaused)
            {
                _dashHeldTime = 0f;
            }
        }
    }

    /// <summary>
    /// The logic counts the dash as held if charge time is above zero or the source reports it
    /// held. On a mismatch the missed transition is replayed. For example, an actual state of false
    /// with 0.3 s charged runs the release path and fires the dash.
    /// </summary>
    public void ReconcileDashStateAfterCooldown(bool actualButtonState)
    {
        bool stateAccordingToLogic = _dashHeldTime > 0f || (_inputSource != null && _inputSource.IsDashHeld());

        if (actualButtonState != stateAccordingToLogic)
        {
            OnDashInputTriggered(actualButtonState);
        }
    }
    #endregion

    #region Power Up Methods



    /// <summary>
    /// At zero or below, the defeat fade plays and the health-over-time visual is cleared. Above
    /// zero, only damage triggers effects. The static event is raised in every case.
    /// </summary>
    private void HandleHealthChanged(int currentHealth, int maxHealth, bool tookDamage)
    {
        if (currentHealth > 0)
        {
            if (tookDamage)
            {
                _playerVisualsHandler.TriggerTakeDamageEffects(true, true);
            }
        }
        else
        {
            _playerVisualsHandler.TriggerDefeatedFadeEffect();
            _playerVisualsHandler.HealthChangeOverTimeUpdate(0f);
        }

        TriggerPlayerHealthChanged?.Invoke(PlayerNumber, currentHealth, maxHealth, tookDamage);
    }

    /// <summary>
    /// Must precede Start, which subscribes to this handler's events.
    /// </summary>
    public void AssignPowerUpHandler(PlayerPowerUpHandler powerUpHandler)
    {
        PowerUpHandler = powerUpHandler;

        powerUpHandler.Initialize(this);

        TriggerPlayerPowerUpHandlerAssigned?.Invoke(powerUpHandler);
    }

    /// <summary>
    /// Mass is base times modifier and scale is uniform. Example: base 2 and modifier 1.5 give mass
    /// 3, which adds 1 to TotalDashAttackPower. The puff plays only while the player can move, with
    /// the heavy sound above 1 and the light one otherwise.
    /// </summary>
    private void WeightChangedViaPowerUp(float massModifier, float scaleModifier, bool sizeIncrease)
    {
        if (CanMove)
        {
            _playerVisualsHandler.SmokePuffEffect(massModifier != 1f, massModifier > 1f ? SoundType.Heavy : SoundType.Light, true);
        }

        if (sizeIncrease)
        {
            PowerUpRelatedInvincibility();
        }

        Rigidbody.mass = _baseMass * massModifier;
        transform.localScale = new Vector3(1f, 1f, 1f) * scaleModifier;
    }

    /// <summary>
    /// Only listed players grow; mass is left unchanged.
    /// </summary>
    private void ChangeSizeInVersusEndedCutscene(List<int> playersInHigherPlaces, float scaleModifier)
    {
        if (playersInHigherPlaces.Contains(PlayerNumber))
        {
            _playerVisualsHandler.SmokePuffEffect(false, SoundType.HitDud, false);
            transform.localScale = new Vector3(1f, 1f, 1f) * scaleModifier;
        }
    }

    private void ResetSize()
	{
        Rigidbody.mass = _baseMass;
        transform.localScale = new Vector3(1f, 1f, 1f);
    }

	/// <summary>
	/// Set only when the start handler actually scaled velocity, since it returns early outside a
	/// round. This keeps removal from dividing velocity that was never multiplied.
	/// </summary>
	private bool _velocityScaledForBulletTime;

	private void BulletTimeStartedForPlayer(PlayerPowerUpHandler powerUpHandler, bool isEnabled)
	{
		if (powerUpHandler == PowerUpHandler)
		{
			if (!LevelManager.Instance.RoundInProgress) return;

			TileEffectHandler.HandleBulletTimeStatusChange(false);

			// Example: multiplier 0.5 turns velocity (10, 0) into (5, 0); removal later divides by
			// the previous 0.5, giving (10, 0).
			Rigidbody.linearVelocity *= PowerUpHandler.BulletTimeBaseMultiplier;
			_velocityScaledForBulletTime = true;
		}
	}

    private void BulletTimeRemovedFromPlayer(PlayerPowerUpHandler powerUpHandler, float previousBulletTimeMultiplier)
	{
        if (powerUpHandler == PowerUpHandler)
        {
            TileEffectHandler.HandleBulletTimeStatusChange(true);

			if (!IsDashing)
			{
				if (_velocityScaledForBulletTime) Rigidbody.linearVelocity /= previousBulletTimeMultiplier;
			}
			else
			{
				// Mid-dash, DashMechanics adjusts the dash instead of velocity being divided here.
				_dashMechanics.ClampDashBulletTimeEnded();
			}
			_velocityScaledForBulletTime = false;
        }
    }

	private void InvincibilityPowerUpStatusChanged(bool isEnabled)
	{
		// Only enabling grants invincibility. Update also re-grants it every frame while the
		// power-up is active.
		if (isEnabled)
		{
			TriggerInvincibilityHelper(InvincibilityReason.PowerUpRelated);
		}
	}

    private void ChargedDashPowerUpStatusChanged(bool isEnabled)
	{
        // Nothing, Functionality Works Reactively
	}

    #endregion
}
