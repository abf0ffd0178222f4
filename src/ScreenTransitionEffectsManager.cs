/*
 * Animates a screen transition by moving the "_Cutoff" float on the material of this object's
 * Image, using a transition texture picked from a sprite list. Start caches the Image, snaps the
 * effect to fully faded in, and subscribes to the level manager's round start and round end
 * events, which run a fade in or a fade out. Each fade snaps the cutoff to the opposite end, then
 * a coroutine wrapped in a Task steps it toward the target every frame. A newer fade stops a
 * running one. OnDestroy snaps back to fully faded in and unsubscribes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScreenTransitionEffectsManager : MonoBehaviour
{
    [SerializeField] private Sprite[] _transitionEffectSprites = new Sprite[0];
    
    /// <summary>
    /// Static and shared by every instance and by the static state properties below, so those
    /// properties need Start to have run first.
    /// </summary>
    private static Image _effectImage;

    private Task _transitionEffectProcessingTask;
    private static float _transitionSpeed => 17f;
    private static float _screenFullyFadedInCutoff => 1.05f;
    /// <summary>
    /// Sits below -0.1 by the material's "_EdgeSmoothing" amount, so the softened edge is also
    /// pushed past the end of the transition. It is read from the material on every use.
    /// </summary>
    private static float _screenFullyFadedOutCutoff => -0.1f - _effectImage.material.GetFloat("_EdgeSmoothing");

    public static bool ScreenIsFullyFadedIn => _effectImage.material.GetFloat("_Cutoff") >= _screenFullyFadedInCutoff;
    public static bool ScreenIsFullyFadedOut => _effectImage.material.GetFloat("_Cutoff") <= _screenFullyFadedOutCutoff;

    private void Start()
    {
        _effectImage = GetComponent<Image>();
        InstantEffectChange(true);
        LevelManager.TriggerRoundStartScreenTransition += RoundStartTransitionFadeIn;
        LevelManager.TriggerRoundEndScreenTransition += RoundEndTransitionFadeOut;
    }

    private void OnDestroy()
    {
        InstantEffectChange(true);
        LevelManager.TriggerRoundStartScreenTransition -= RoundStartTransitionFadeIn;
        LevelManager.TriggerRoundEndScreenTransition -= RoundEndTransitionFadeOut;
    }

    private void RoundEndTransitionFadeOut()
    {
        if (!ScreenIsFullyFadedOut)
            AttemptTriggerTransitionEffectProcessor(false, ScreenTransitionEffect.CircleOutToIn, true, true, _transitionSpeed, false, 1.1f);
    }

    private void RoundStartTransitionFadeIn()
    {
        if (!ScreenIsFullyFadedIn)
            AttemptTriggerTransitionEffectProcessor(true, ScreenTransitionEffect.CircleOutToIn, true, true, _transitionSpeed, false, 1.1f);
    }

    /// <summary>
    /// Returns false only when a fade is running and forceOverride is false. Otherwise it stops any
    /// running fade and starts the new one.
    /// </summary>
    private bool AttemptTriggerTransitionEffectProcessor(bool isFadingInScreen, ScreenTransitionEffect transitionEffectToUse, bool forceOverride, bool useFullBlackoutScreenToo = true, float transitionSpeed = 3f, bool useCustomPercentOfFade = false, float customPercentFade = 1.1f)
    {
        if (_transitionEffectProcessingTask.IsTaskRunning())
        {
            if (forceOverride)
            {
                _transitionEffectProcessingTask.Stop();
            }
            else
            {
                return false;
            }
        }

        ChangeTextureToUse(transitionEffectToUse);

        // Snaps to the opposite end first, so fading in starts from fully faded out and fading out
        // starts from fully faded in, covering the whole range.
        if (useFullBlackoutScreenToo) InstantEffectChange(!isFadingInScreen);
        _transitionEffectProcessingTask = new Task(TransitionEffectProcessor(isFadingInScreen, transitionSpeed, useCustomPercentOfFade, customPercentFade), true);

        return true;
    }

    private void ForceStopAndHideTransitionEffectInProcess()
    {
        if (_transitionEffectProcessingTask.IsTaskRunning()) _transitionEffectProcessingTask.Stop();
        InstantEffectChange(true);
    }

    private void InstantEffectChange(bool screenFullyFadedIn)
    {
        _effectImage.material.SetFloat("_Cutoff", screenFullyFadedIn ? _screenFullyFadedInCutoff : _screenFullyFadedOutCutoff);
    }

    private void ChangeTextureToUse(ScreenTransitionEffect transitionEffectToUse)
    {
        // The enum's integer value indexes the sprite array, so the inspector order must match the
        // enum. A value past the array's end throws.
        _effectImage.material.SetTexture("_TransitionTexture", _transitionEffectSprites[(int)transitionEffectToUse].texture);
    }

    private IEnumerator TransitionEffectProcessor(bool isFadingInScreen, float transitionSpeed = 3f, bool useCustomPercentOfFade = false, float customPercentFade = 1.1f)
    {
        if (isFadingInScreen)
            while (_effectImage.material.GetFloat("_Cutoff") < _screenFullyFadedInCutoff)
            {
                // MoveTowards never overshoots. At speed 17 and 60 frames per second each frame
                // moves at most about 0.28, so a range of 1.25 takes five frames.
                _effectImage.material.SetFloat("_Cutoff", Mathf.MoveTowards(_effectImage.material.GetFloat("_Cutoff"), _screenFullyFadedInCutoff, transitionSpeed * Time.deltaTime));
                yield return null;
            }
        else
        {
            float percentFadeCutoffToUse = useCustomPercentOfFade ? customPercentFade : _screenFullyFadedOutCutoff;
            // The custom target is used only when useCustomPercentOfFade is set. Both round
            // callbacks pass false.
            while (_effectImage.material.GetFloat("_Cutoff") > percentFadeCutoffToUse)
            {
                _effectImage.material.SetFloat("_Cutoff", Mathf.MoveTowards(_effectImage.material.GetFloat("_Cutoff"), percentFadeCutoffToUse, transitionSpeed * Time.deltaTime));
                yield return null;
            }
        }
    }
}
