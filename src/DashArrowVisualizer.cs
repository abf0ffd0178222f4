/*
 * Shows a dash-charge arrow by setting a shader "_Alpha" float from the charge amount. While the
 * dash is fully charged, it also tints the sprite with a stored color and runs an endless
 * hue-shift task on the material. Awake hides the arrow and Initialize stores the fill color.
 * UpdateDashArrowVisibility is then called repeatedly with the current charge.
 */
using UnityEngine;

public class DashArrowVisualizer : MonoBehaviour
{
    #region Helper Components

    private SpriteRenderer _spriteRenderer;
    /// <summary>
    /// Cached shader property ID, so SetFloat does not look up the name string on every call.
    /// </summary>
    private static readonly int _alphaProperty = Shader.PropertyToID("_Alpha");

    #endregion

    #region Private Variables

    private Color _fillColor;

    #endregion

    #region Tasks

    private Task _hueShiftEndlessFullyChargedTask;

    #endregion

    #region Core

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _spriteRenderer.material.SetFloat(_alphaProperty, 0f);
    }

    public void Initialize(Color color)
    {
        _fillColor = color;
        _spriteRenderer.color = Color.white;
        _spriteRenderer.material.ToggleHueShiftEffect(false, 0f, 1f, 1f);
    }

    public void UpdateDashArrowVisibility(float chargeAmount)
    {
        float alpha = Mathf.Clamp01(chargeAmount);
        _spriteRenderer.material.SetFloat(_alphaProperty, alpha);

        // The running-task check starts the hue shift once per full charge, so repeated calls at 1
        // or above do not restart it. Charges between 0 and 1 leave the current state alone, so
        // the tint stays until the charge reaches 0 or below.
        if(chargeAmount >= 1f && !_hueShiftEndlessFullyChargedTask.IsTaskRunning())
        {
            _spriteRenderer.color = _fillColor;
            _spriteRenderer.material.SetupTaskToEndlessLerpHueShiftAmount(ref _hueShiftEndlessFullyChargedTask, 1f, 1f, 1.25f);
        }
        else if(chargeAmount <= 0f && _hueShiftEndlessFullyChargedTask.IsTaskRunning())
        {
            _spriteRenderer.color = Color.white;
            _spriteRenderer.material.EndTaskLerpingHueShiftAndResetValues(ref _hueShiftEndlessFullyChargedTask);
        }
    }

    #endregion
}
