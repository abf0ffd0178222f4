/*
 * Drives one player's HUD panel: health bar and number, portrait face, rounds won, ranking, and
 * points earned under win conditions other than NoConditions. Start clones font materials, caches
 * the points container and subscribes to static events from the movement, level, score, player and
 * customization managers. OnDestroy removes all eight subscriptions again. Handlers that receive a
 * player number ignore any number but _playerNumber, which stays 0 until Initialize sets it. Timed
 * face swaps and point animations run as Task objects. The code stops the previous Task before
 * starting a new one, so only one of each kind runs at a time.
 */
using System.Collections;
using Mole.AudioManagement;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Adjusts the health bar
/// </summary>
public class PlayerHealthContainer : MonoBehaviour
{
    /// <summary>
    /// Player index this panel follows; every player-keyed handler compares against it and returns
    /// early for other players.
    /// </summary>
    private int _playerNumber;
    
    [Header("Core Container Vars")]
    [SerializeField]
    private Image _borderBackgroundImage;
    
    [SerializeField] 
    private Image _playerTeamColorIndicator;
    
    [SerializeField] 
    private Image _healthBarImage;
    
    [SerializeField]
    private Image _characterPortraitImage;
    /// <summary>
    /// Set only by UpdateCharacterFaceSet; the face-swapping code reads its sprites, so a face set
    /// must be chosen for this player before health or round events arrive.
    /// </summary>
    private CharacterFaceSet _characterFaceSet;
    
    [SerializeField]
    private GameObject _playerOutOverlayGameObject;

    [SerializeField]
    private TextMeshProUGUI _currentHealthText;

    [SerializeField] 
    private MMF_Player _takeDamageFeedback;
    
    [SerializeField] 
    private MMF_Player _healingFeedback;
    
    [SerializeField]
    private TextMeshProUGUI _currentRoundsWonText;
    /// <summary>
    /// Per-instance material created in Start, so the outline color set in UpdateBorderColor stays
    /// on this text only.
    /// </summary>
    private Material _currentRoundsWonTextMaterial;
    
    [SerializeField]
    private TextMeshProUGUI _currentRankingText;
    /// <summary>
    /// Per-instance material created in Start; TriggerDisplayingRanking sets its outline color.
    /// </summary>
    private Material _currentRankingTextMaterial;

    [Header("Non Player Defeated Points Earned Vars")]
    [SerializeField]
    private TextMeshProUGUI _nonPlayerHealthCurrentPointsEarnedText;
    /// <summary>
    /// Found in Start as the parent of the points text rather than serialized; shown only by
    /// EnableNonPlayerHealthPointsGameObject.
    /// </summary>
    private GameObject _nonPlayerHealthCurrentPointsEarnedContainerGameObject;
    
    [SerializeField]
    private GameObject _earnedPointsPopupContainer;
    [SerializeField]
    private CanvasGroup _earnedPointsPopupCanvasGroup;
    [SerializeField]
    private TextMeshProUGUI _earnedPointsPopupText;
    
    // We want to show that the player has gained points for them winning a round
    private Task _playerRoundPointsEarnedCountingUpTask;
    // We want to show a popup that shows how many points they gained in that round
    private Task _playerRoundPointsPopupTask;
    /// <summary>
    /// Seconds a hit or happy face stays before ChangeFaceWaiting restores the default face.
    /// </summary>
    private readonly float _timeToWaitBeforeResetFace = 0.75f;
    /// <summary>
    /// Pending face reset; it is stopped before each face change and on round transitions, so an
    /// older timer can't overwrite a newer face.
    /// </summary>
    private Task _changeFaceTask;
    
    /// <summary>
    /// Must run before NewRoundTransition or UpdateNonPlayerHealthPoints, which use the container
    /// and materials cached here.
    /// </summary>
    private void Start()
    {
        _nonPlayerHealthCurrentPointsEarnedContainerGameObject = _nonPlayerHealthCurrentPointsEarnedText.transform.parent.gameObject;
        _nonPlayerHealthCurrentPointsEarnedContainerGameObject.SetActive(false);

        
        // Setting up outline color and making sure it doesn't mess up where else this material is used
        _earnedPointsPopupContainer.SetActive(false);
        _playerOutOverlayGameObject.SetActive(false);
        Material earnedPointsPopupMaterial = new Material(_earnedPointsPopupText.fontMaterial);
        _earnedPointsPopupText.fontMaterial = earnedPointsPopupMaterial;
        earnedPointsPopupMaterial.SetColor("_OutlineColor", Color.black);

        
        // Set default values
        _currentRoundsWonText.text = 
        _currentRankingText.text = 
        _currentHealthText.text = "";
        
        // Setting up outline color and making sure it doesn't mess up where else this material is used
        _currentRoundsWonTextMaterial = new Material(_currentRoundsWonText.fontMaterial);
        _currentRoundsWonText.fontMaterial = _currentRoundsWonTextMaterial;
        _currentRankingTextMaterial = new Material(_currentRankingText.fontMaterial);
        _currentRankingText.fontMaterial = _currentRankingTextMaterial;

        // Subscribe events
        PlayerMovement.TriggerPlayerHealthChanged += HealthChange;
        // A fade-out before a new scene loads and a co-op round ending on the same planet both
        // reset the panel through the same handler.
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += NewRoundTransition;
        LevelManager.OnTriggerCoopRoundEndedStayingOnSamePlanet += NewRoundTransition;
        LevelManager.OnWinConditionInitialized += EnableNonPlayerHealthPointsGameObject;
        ScoreManager.OnNonPlayerHealthPointsAwarded += UpdateNonPlayerHealthPoints;
        PlayerManager.OnTriggerRoundEnd += RoundEndedWinnerSelected;
        PlayerCustomizationUIMenuManager.PlayerColorChanged += UpdateBorderColor;
        PlayerCustomizationUIMenuManager.PlayerFaceSetChanged += UpdateCharacterFaceSet;
    }

    private void OnDestroy()
    {
        // Unsubscribe events
        PlayerMovement.TriggerPlayerHealthChanged -= HealthChange;
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= NewRoundTransition;
        LevelManager.OnTriggerCoopRoundEndedStayingOnSamePlanet -= NewRoundTransition;
        LevelManager.OnWinConditionInitialized -= EnableNonPlayerHealthPointsGameObject;
        ScoreManager.OnNonPlayerHealthPointsAwarded -= UpdateNonPlayerHealthPoints;
        PlayerManager.OnTriggerRoundEnd -= RoundEndedWinnerSelected;
        PlayerCustomizationUIMenuManager.PlayerColorChanged -= UpdateBorderColor;
        PlayerCustomizationUIMenuManager.PlayerFaceSetChanged -= UpdateCharacterFaceSet;
    }

    /// <summary>
    /// Hides the team color indicator until UpdateTeamColor shows it.
    /// </summary>
    public void Initialize(int playerNumber)
    {
        _playerNumber = playerNumber;
        _playerTeamColorIndicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Applies the chosen color to the border and the rounds-won text; the outline gets
    /// GetSmartOutlineColor of that color on the cloned material.
    /// </summary>
    private void UpdateBorderColor(int playerNumber, Color newColor)
    {
        if (playerNumber != _playerNumber)
            return;
        
        _borderBackgroundImage.color = newColor;
        _currentRoundsWonText.color = newColor;
        _currentRoundsWonTextMaterial.SetColor("_OutlineColor", newColor.GetSmartOutlineColor());
    }

    /// <summary>
    /// Stores the set for later face swaps and shows its default face at once.
    /// </summary>
    private void UpdateCharacterFaceSet(int playerNumber, CharacterFaceSet characterFaceSet)
    {
        if (playerNumber != _playerNumber)
            return;
        _characterFaceSet = characterFaceSet;
        _characterPortraitImage.sprite = _characterFaceSet.defaultFace;
    }

    /// <summary>
    /// To be used by PlayerSelectedContainers when deactivating them
    /// </summary>
    public void RemoveStyling()
    {
        // Only visuals are reset; _characterFaceSet is kept, so later face changes still read it.
        _borderBackgroundImage.color = Color.white;
        _characterPortraitImage.sprite = null;
    }
    
    /// <summary>
    /// The color is applied even while the indicator is hidden, so it is already right if a later
    /// call shows it.
    /// </summary>
    public void UpdateTeamColor(bool useTeamColorDisplay, Color color)
    {
        _playerTeamColorIndicator.gameObject.SetActive(useTeamColorDisplay);
        _playerTeamColorIndicator.color = color;
    }

    /// <summary>
    /// The pending face reset is stopped first so it can't run after the default face is set below.
    /// </summary>
    private void NewRoundTransition()
    {
        _changeFaceTask.StopTask();
        
        _healthBarImage.fillAmount = 1;
        // Shows the ruleset's base max health; with no current ruleset the null-conditional yields
        // null and the text becomes empty.
        _currentHealthText.text = $"{GameManager.Instance.CurrentRuleset?.BasePlayerMaxHealth}";
        _currentRoundsWonText.text = 
        _currentRankingText.text = "";
        _characterPortraitImage.sprite = _characterFaceSet.defaultFace;

        _nonPlayerHealthCurrentPointsEarnedContainerGameObject.SetActive(false);
        _earnedPointsPopupContainer.SetActive(false);
        _playerOutOverlayGameObject.SetActive(false);
        // Stops the count-up so it can't write over the "0" set on the next line.
        _playerRoundPointsEarnedCountingUpTask.StopTask();
        _nonPlayerHealthCurrentPointsEarnedText.text = "0";
    }

    /// <summary>
    /// If the relevant Winner Selected, triggers the relative feedbacks
    /// </summary>
    private void RoundEndedWinnerSelected(int winnerIndex, PlayerTeamMode playerTeamMode)
    {
        // Only versus team mode changes rounds won and faces here; every other mode returns at
        // once.
        if (!PlayerManager.Instance.IsPlayingVersusTeamMode)
            return;

        // Unity can't start a coroutine on an inactive GameObject, so inactive panels return
        // before StartCoroutine.
        if(!gameObject.activeSelf)
        {
            return;
        }
        // Every active panel refreshes its rounds-won count, whether it won or not.
        StartCoroutine(DelayUpdatingScoreTextOnRoundEnd());

        // Otherwise, only do feedback and exit
        if (winnerIndex != _playerNumber)
            return;

        // The winner also plays the healing feedback and shows the happy face. The face stays
        // until a health change or a round transition replaces it.
        _healingFeedback.PlayFeedbacks();
        _characterPortraitImage.sprite = _characterFaceSet.happyFace;
    }

    /// <summary>
    /// Coroutine for a caller to run: it plays the healing feedback and shows the happy face. It
    /// skips a frame before polling IsPlaying, waits until that is false, then plays the feedback a
    /// second time.
    /// </summary>
    public IEnumerator VersusEndedWinnerCelebrate()
    {
        _healingFeedback.PlayFeedbacks();
        _characterPortraitImage.sprite = _characterFaceSet.happyFace;
        yield return null;
        yield return new WaitUntil(()=>_healingFeedback.IsPlaying==false);

        _healingFeedback.PlayFeedbacks();
    }
    
    /// <summary>
    /// By delaying, we give the ScoreManager time to update the score
    /// </summary>
    private IEnumerator DelayUpdatingScoreTextOnRoundEnd()
    {
        yield return null;
        _currentRoundsWonText.text = $"{GameManager.Instance.ScoreManager.GetScore(_playerNumber)}";
    }

    /// <summary>
    /// Triggered by the ScoreManager after evaluating all the points, after the end of the Round
    /// </summary>
    public void TriggerDisplayingRanking(int ranking)
    {
        // GetRankingString and RankingColors turn the rank number into its text and color; the
        // outline uses GetSmartOutlineColor of that color on this panel's own material.
        _currentRankingText.text = ranking.GetRankingString();

        var rankingColor = RankingColors.GetColorForRank(ranking);
        
        _currentRankingText.color = rankingColor;
        _currentRankingTextMaterial.SetColor("_OutlineColor", rankingColor.GetSmartOutlineColor());
        
    }
    
    /// <summary>
    /// Upon knockback, change the value that determines how much of the image is visible
    /// </summary>
    private void HealthChange(int playerNumber, int currentHealth, int maxHealth, bool tookDamage)
    {
        if (playerNumber != _playerNumber)
            return;
        
        // The fill is the health fraction, so 30 of 100 gives 0.3; the float casts avoid integer
        // division, which would give 0 for any health below max.
        _healthBarImage.fillAmount = (float)currentHealth / (float)maxHealth;
        _currentHealthText.text = $"{currentHealth}";
        
        // Stops any pending reset so the face chosen below isn't replaced by an older timer.
        _changeFaceTask.StopTask();

        if (tookDamage)
        {
            _takeDamageFeedback.PlayFeedbacks();
            
            // At zero or below, the hit face stays with no timed reset and the player-out overlay
            // shows; a later heal hides the overlay.
            if (currentHealth <= 0)
            {
                _characterPortraitImage.sprite = _characterFaceSet.hitFace;
                _playerOutOverlayGameObject.SetActive(true);
            }
            else
            {
                // Above zero, the hit face shows for _timeToWaitBeforeResetFace seconds, then the
                // default face returns.
                _changeFaceTask = new Task(ChangeFaceWaiting(_characterFaceSet.hitFace, _timeToWaitBeforeResetFace), true);
            }
            
        }
        else
        {
            // Any change without damage counts as healing: the feedback plays, the overlay clears
            // and the happy face shows briefly.
            _healingFeedback.PlayFeedbacks();
            _playerOutOverlayGameObject.SetActive(false);
            _changeFaceTask = new Task(ChangeFaceWaiting(_characterFaceSet.happyFace, _timeToWaitBeforeResetFace), true);
        }
    }

    /// <summary>
    /// Runs inside a Task. After the wait it restores the default face of whatever set is stored at
    /// that moment, not the set stored when it started.
    /// </summary>
    private IEnumerator ChangeFaceWaiting(Sprite newSprite, float timer)
    {
        _characterPortraitImage.sprite = newSprite;
        yield return new WaitForSeconds(timer);
        _characterPortraitImage.sprite = _characterFaceSet.defaultFace;
    }
    
    /// <summary>
    /// The timer argument is unused; any win condition except NoConditions shows the points
    /// container.
    /// </summary>
    private void EnableNonPlayerHealthPointsGameObject(LevelWinCondition levelWinCondition, float maxTimerSecondsCurrentLevel)
    {
        if(levelWinCondition == LevelWinCondition.NoConditions)
            return;                
        _nonPlayerHealthCurrentPointsEarnedContainerGameObject.SetActive(true);
    }

    /// <summary>
    /// Counting starts from the number on screen, so a count-up stopped midway continues from what
    /// the player last saw; previousPointsTotal is used only when the text doesn't parse as an
    /// integer.
    /// </summary>
    private void UpdateNonPlayerHealthPoints(int playerNumber, int pointsAwarded, int previousPointsTotal, int newPointsTotal)
    {
        if (playerNumber != _playerNumber)
            return;
        
        // Kill previous task
        _playerRoundPointsEarnedCountingUpTask.StopTask();
        // Get current displayed points
        int currentlyDisplayedPoints = int.TryParse(_nonPlayerHealthCurrentPointsEarnedText.text, out int parsedValue) ? parsedValue : previousPointsTotal;
        // Start animation from displayed points → new total
        _playerRoundPointsEarnedCountingUpTask = new Task(AnimateScoreChange(currentlyDisplayedPoints, newPointsTotal), autoStart: true);

        // Show the popup
        _playerRoundPointsPopupTask?.StopTask();
        // A new popup replaces any running one; the sounds below play only for a nonzero award, so
        // 0 shows "+0" silently.
        _playerRoundPointsPopupTask = new Task(AnimateEarnedPointsPopup(pointsAwarded), autoStart: true);

        // Play audio
        if (pointsAwarded > 0)
        {
            SoundManager.PlaySound(SoundType.EarnPoints);
        }
        else if (pointsAwarded < 0)
        {
            SoundManager.PlaySound(SoundType.LosePoints);
        }
    }

    /// <summary>
    /// Lerps the shown number from start to target over 0.5 seconds of frame time, rounding each
    /// frame: 10 to 20 shows 15 after 0.25 seconds. At t = 1 the rounded value equals the target,
    /// which ends the loop. If start already equals the target, nothing is written.
    /// </summary>
    private IEnumerator AnimateScoreChange(int previousPointsTotal, int newPointsTotal)
    {
        float duration = 0.5f;
        float elapsed = 0f;
        int startingPoints = previousPointsTotal;

        while (previousPointsTotal != newPointsTotal)
        {
            // The LevelManager.RoundInProgress gets turned off at the end of the Round, after the conditions get Evaluated and the result gets set.
            // So after that, we will want this no longer to visually count up, but to be set immediately.
            // Games aren't set yet, so we don't want the global change to be done beforehand,
            // but we don't want to wait for another Task to end
            if (!LevelManager.Instance.RoundInProgress)
            {
                _nonPlayerHealthCurrentPointsEarnedText.text = $"{newPointsTotal}";
                yield break;
            }
            
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            previousPointsTotal = Mathf.RoundToInt(Mathf.Lerp(startingPoints, newPointsTotal, t));

            _nonPlayerHealthCurrentPointsEarnedText.text = $"{previousPointsTotal}";
            yield return null;
        }
    }

    /// <summary>
    /// Seconds the popup drifts upward while fading out.
    /// </summary>
    private static readonly float _popupFadeDuration = 0.5f;
    /// <summary>
    /// Shows a signed award, green for zero or more and red below zero, so 5 gives "+5" and -3
    /// gives "-3". It drifts 12 units up from its start while alpha falls from 1 toward 0, then
    /// hides.
    /// </summary>
    private IEnumerator AnimateEarnedPointsPopup(int pointsEarned)
    {
        _earnedPointsPopupContainer.SetActive(true);
        _earnedPointsPopupText.text = (pointsEarned >= 0 ? "+" : "-") + Mathf.Abs(pointsEarned);
        _earnedPointsPopupText.color = pointsEarned >= 0 ? Color.green : Color.red;

        // Position is reset on every run, so a replaced popup restarts from the same point.
        _earnedPointsPopupContainer.transform.localPosition = new Vector3(0, 20f, 0);

        float elapsed = 0f;
        Vector3 startPos = _earnedPointsPopupContainer.transform.localPosition;
        Vector3 endPos = startPos + new Vector3(0f, 12f, 0f);

        while (elapsed < _popupFadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / _popupFadeDuration;

            _earnedPointsPopupContainer.transform.localPosition = Vector3.Lerp(startPos, endPos, t);
            _earnedPointsPopupCanvasGroup.alpha = 1f - t;

            yield return null;
        }

        _earnedPointsPopupContainer.SetActive(false);
    }
}
