/*
 * Shows the level's objective as localized text once a win condition is set up, first large at the
 * screen centre with a looping pulse, then animated toward the HUD. It waits for the screen
 * fade-in plus one real-time second before switching from the pulse to the move feedback. Each
 * full fade-out before a scene load hides the text and returns it to the centre at large scale.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

public class WinConditionContainerAnimator : MonoBehaviour
{
    [Header("Win Condition UI")] 
    [SerializeField] private GameObject _winConditionContainer;
    [SerializeField] private TextMeshProUGUI _winConditionText;

    [Header("Setup")]
    [SerializeField] private RectTransform _textBox;
    [SerializeField] private RectTransform _targetHUDPosition;

    [Header("Initial State")] 
    private Vector2 CenterScreenPosition = Vector2.zero;
    [SerializeField] private Vector3 _largeScale = Vector3.one * 2f;
    
    [Header("MMF Player")]
    [SerializeField] private MMF_Player _feedbacks;
    [SerializeField] private MMF_Player _loopingPulseFeedbacks;
    
    
    void Start()
    {
        LevelManager.OnWinConditionInitialized += SetupWinConditionText;
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += DisableElementsOnRoundEnd;
        DisableElementsOnRoundEnd();
    }
    
    private void OnDestroy()
    {
        LevelManager.OnWinConditionInitialized -= SetupWinConditionText;
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= DisableElementsOnRoundEnd;
    }

    private void SetupWinConditionText(LevelWinCondition levelWinCondition, float maxTimerSecondsCurrentLevel)
    {
        // Survive is the default key, so any condition not listed below also shows the Survive
        // message.
        var messageKey = "Survive";
        object[] messageArgs = null;
        
        switch (levelWinCondition)
        {
            case LevelWinCondition.Survive:
                break;
            case LevelWinCondition.ReachPointTotal:
                messageKey = "ReachPointTotal";
                // Point-based messages get the level's point target as a format argument, while
                // the versus timed and defeat messages take none.
                messageArgs = new object[] { LevelManager.Instance.PointsNeededToWinCurrentLevel };
                break;
            case LevelWinCondition.EarnMostPointsTimed:
                if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.FullCoop)
                {
                    messageKey = "EarnMostPointsTimed_Coop";
                    messageArgs = new object[] { LevelManager.Instance.PointsNeededToWinCurrentLevel };
                }
                else
                {
                    messageKey = "EarnMostPointsTimed_Versus";
                }
                break;
            case LevelWinCondition.DefeatNonPlayerHealths:
                messageKey = "DefeatNonPlayerHealths";
                break;
        }
        
        // The key is looked up in the win-condition table, with arguments only when the message
        // needs them.
        _winConditionText.text = messageArgs != null ? messageKey.Localize(LocalizedTable.WinConditionText, messageArgs) : messageKey.Localize(LocalizedTable.WinConditionText);

        _winConditionContainer.SetActive(true);
        StartCoroutine(AnimateToHUD());
    }

    private void DisableElementsOnRoundEnd()
    {
        _winConditionContainer.SetActive(false);
        // Resetting here makes the next setup start its animation from the centre at _largeScale.
        ResetToCenterInstantly();
    }

    void ResetToCenterInstantly()
    {
        _textBox.anchoredPosition = CenterScreenPosition;
        _textBox.localScale = _largeScale;
    }

    IEnumerator AnimateToHUD()
    {
        // Initialization runs before each play of the pulse.
        _loopingPulseFeedbacks.Initialization();
        _loopingPulseFeedbacks.PlayFeedbacks();
        
        // Waits on the fade-in flag, then one second unaffected by timeScale, before stopping the
        // pulse and starting the move feedback.
        yield return new WaitUntil(() => ScreenTransitionEffectsManager.ScreenIsFullyFadedIn);
        
        yield return new WaitForSecondsRealtime(1f);

        _loopingPulseFeedbacks.StopFeedbacks();
        
        _feedbacks.PlayFeedbacks();
    }
}
