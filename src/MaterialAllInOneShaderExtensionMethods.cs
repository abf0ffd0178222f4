/*
 * Extension methods on Material that write named shader properties, grouped by effect. Each Toggle
 * method writes the caller's values when turnOn is true; when it is false it writes one fixed set
 * of values and ignores the arguments. SetupTask methods first write the properties meant to stay
 * constant, then replace the caller's Task through ref with a new Task that animates one property.
 * The Task constructor auto-starts by default, so animation begins at once. EndTask methods stop
 * such a Task and write the effect's off values.
 */
using UnityEngine;

public static class MaterialAllInOneShaderExtensionMethods
{

    /// <summary>
    /// When off, this writes white, 0 and 1 whatever colour and intensities are passed, so a later
    /// call to turn it on must supply its values again.
    /// </summary>
    public static void ToggleGlowEffect(this Material mat, bool turnOn, Color glowColor, float glowColorIntensity = 0f, float globalGlowIntensity = 1f)
    {
        mat.SetColor("_GlowColor", turnOn ? glowColor : Color.white);
        mat.SetFloat("_Glow", turnOn ? glowColorIntensity : 0f);
        mat.SetFloat("_GlowGlobal", turnOn ? globalGlowIntensity : 1f);
    }

    /// <summary>
    /// Changes only _Glow and leaves _GlowColor and _GlowGlobal as the last ToggleGlowEffect call
    /// set them.
    /// </summary>
    public static void UpdateGlowEffectIntensity(this Material mat, float glowColorIntensity)
    {
        mat.SetFloat("_Glow", glowColorIntensity);
    }

    public static void ToggleFadeEffect(this Material mat, bool turnOn, float fadeAmount = 0f, float fadeBurnWidth = 0f, float fadeBurnWidthTransition = 0f, float faseBurnGlow = 0f)
    {
        // When off, _FadeAmount gets -0.1 rather than 0, and the burn settings get 0, 0.01 and 1;
        // the faseBurnGlow parameter feeds _FadeBurnGlow.
        mat.SetFloat("_FadeAmount", turnOn ? fadeAmount : -0.1f);
        mat.SetFloat("_FadeBurnWidth", turnOn ? fadeBurnWidth : 0f);
        mat.SetFloat("_FadeBurnTransition", turnOn ? fadeBurnWidthTransition : 0.01f);
        mat.SetFloat("_FadeBurnGlow", turnOn ? faseBurnGlow : 1f);
    }

    /// <summary>
    /// The three burn settings are written once and stay fixed, and only _FadeAmount is animated.
    /// This method does not stop any Task previously held in lerpTask; it only replaces the
    /// reference.
    /// </summary>
    public static void SetupTaskToLerpFadeAmount(this Material mat, ref Task lerpTask, float fadeBurnWidthConstant, float fadeBurnWidthTransitionConstant, float fadeBurnGlowConstant,
                                                float startAmount, float endAmount, float timeToLerpFirst)
    {
        mat.SetFloat("_FadeBurnWidth", fadeBurnWidthConstant);
        mat.SetFloat("_FadeBurnTransition", fadeBurnWidthTransitionConstant);
        mat.SetFloat("_FadeBurnGlow", fadeBurnGlowConstant);
        lerpTask = new Task(mat.LerpMaterialFloatValueToPoint("_FadeAmount", startAmount, endAmount, timeToLerpFirst));
    }

    public static void UnitDefeatedSetupTaskToLerpFadeAmount(this Material mat, ref Task lerpTask)
    {
        // Preset for a defeated unit: burn width 0.325, transition 0.224 and glow 5, with
        // _FadeAmount going from 0 to 1 over 0.40.
        mat.SetupTaskToLerpFadeAmount(ref lerpTask, 0.325f, 0.224f, 5f, 0f, 1f, 0.40f);
    }

    public static void ToggleOutlineEffect(this Material mat, bool turnOn, Color outlineColor, float alpha = 1f, float pixelWidth = 1f)
    {
        mat.SetColor("_OutlineColor", turnOn ? outlineColor : Color.white);
        mat.SetFloat("_OutlineAlpha", turnOn ? alpha : 0f);
        mat.SetFloat("_OutlinePixelWidth", turnOn ? pixelWidth : 0f);
    }

    public static void ToggleHueShiftEffect(this Material mat, bool turnOn, float shiftAmount = 0f, float saturation = 1f, float brightness = 1f)
    {
        mat.SetFloat("_HsvShift", turnOn ? shiftAmount : 0f);
        mat.SetFloat("_HsvSaturation", turnOn ? saturation : 1f);
        mat.SetFloat("_HsvBright", turnOn ? brightness : 1f);
    }

    public static void SetupTaskToLerpHueShift(this Material mat, ref Task lerpTask, float saturationConstantValue, float brightnessConstantValue,
                                                                                      float startAmount, float endAmount, float timeToLerpFirst, float timeToLerpSecond, float timeToWaitInBetweenLerps)
    {
        mat.SetFloat("_HsvSaturation", saturationConstantValue);
        mat.SetFloat("_HsvBright", brightnessConstantValue);
        lerpTask = new Task(mat.LerpMaterialFloatValueToPointAndBack("_HsvShift", startAmount, endAmount, timeToLerpFirst, timeToLerpSecond, timeToWaitInBetweenLerps));
    }

    /// <summary>
    /// Unlike the other hue-shift setups, this animates _HsvBright and fixes only saturation;
    /// _HsvShift keeps whatever value it already had.
    /// </summary>
    public static void SetupTaskToLerpBrightnessToPointHueShift(this Material mat, ref Task lerpTask, float saturationConstantValue,
                                                                                      float startAmount, float endAmount, float timeToLerp)
    {
        mat.SetFloat("_HsvSaturation", saturationConstantValue);
        lerpTask = new Task(mat.LerpMaterialFloatValueToPoint("_HsvBright", startAmount, endAmount, timeToLerp));
    }

    /// <summary>
    /// Animates _HsvShift over the fixed span 0 to 359 with the endless lerp coroutine; it pairs
    /// with EndTaskLerpingHueShiftAndResetValues.
    /// </summary>
    public static void SetupTaskToEndlessLerpHueShiftAmount(this Material mat, ref Task lerpTask, float saturationConstantValue, float brightnessConstantValue, float timeToLerp)
    {
        mat.SetFloat("_HsvSaturation", saturationConstantValue);
        mat.SetFloat("_HsvBright", brightnessConstantValue);
        lerpTask = new Task(mat.EndlessLerpMaterialFloatValueToPoint("_HsvShift", 0f, 359f, timeToLerp));
    }

    /// <summary>
    /// The hue-shift reset runs even when the Task had already stopped, so the material leaves this
    /// method with shift 0 and saturation and brightness 1.
    /// </summary>
    public static void EndTaskLerpingHueShiftAndResetValues(this Material mat, ref Task lerpTaskToEnd)
    {
        if (lerpTaskToEnd.IsTaskRunning())
        {
            lerpTaskToEnd.Stop();
        }
        mat.ToggleHueShiftEffect(false, 0f, 1f, 1f);
    }

    public static void ToggleHitEffect(this Material mat, bool turnOn, float glow = 1f, float blend = 0.008f)
    {
        mat.SetFloat("_HitEffectGlow", turnOn ? glow : 1f);
        mat.SetFloat("_HitEffectBlend", turnOn ? blend : 0f);
    }

    /// <summary>
    /// The blend is written once beforehand, and timeToLerp is passed for both legs, so rising and
    /// falling take the same time.
    /// </summary>
    public static void SetupTaskToEndlessLerpHitEffectGlowAmount(this Material mat, ref Task lerpTask, float lowerBoundGlow, float upperBoundGlow, float timeToLerp,
                                                                       float timeToWaitBeforeDirectionChange, float blendConstant = 0.008f)
    {
        mat.SetFloat("_HitEffectBlend", blendConstant);
        lerpTask = new Task(mat.EndlessLerpMaterialFloatValueToPointAndBack("_HitEffectGlow", lowerBoundGlow, upperBoundGlow, timeToLerp, timeToLerp, timeToWaitBeforeDirectionChange));
    }

    /// <summary>
    /// This stops the Task and then resets, like the hue-shift end method. Passing blend 0.008
    /// changes nothing here, because the off branch of ToggleHitEffect writes 0.
    /// </summary>
    public static void EndTaskLerpingHitEffectGlowAndResetValues(this Material mat, ref Task lerpTaskToEnd)
    {
        if (lerpTaskToEnd.IsTaskRunning())
        {
            lerpTaskToEnd.Stop();
        }
        mat.ToggleHitEffect(false, 1f, 0.008f);
    }

    public static void ToggleNegativeEffect(this Material mat, bool turnOn, float negativeAmount = 0f)
    {
        mat.SetFloat("_NegativeAmount", turnOn ? negativeAmount : 0f);
    }

    /// <summary>
    /// No other property is fixed first; only _NegativeAmount is animated there and back.
    /// </summary>
    public static void SetupTaskToLerpNegativeEffectAmount(this Material mat, ref Task lerpTask, float startAmount, float endAmount,
                                                    float timeToLerpFirst, float timeToLerpSecond, float timeToWaitInBetweenLerps)
    {
        lerpTask = new Task(mat.LerpMaterialFloatValueToPointAndBack("_NegativeAmount", startAmount, endAmount,
                                                                      timeToLerpFirst, timeToLerpSecond, timeToWaitInBetweenLerps));
    }

    /// <summary>
    /// When off, all six hologram properties get 0, including both alpha bounds. The stripe colour
    /// is left alone and is set through ChangeHologramColor.
    /// </summary>
    public static void ToggleHologramEffect(this Material mat, bool turnOn, float stripesAmount = 0f, float unchangedAmount = 0f,
                                                                float stripesSpeed = 0f, float minAlpha = 0f, float maxAlpha = 0f, float hologramBlend = 0f)
    {
        mat.SetFloat("_HologramStripesAmount", turnOn ? stripesAmount : 0f);
        mat.SetFloat("_HologramUnmodAmount", turnOn ? unchangedAmount : 0f);
        mat.SetFloat("_HologramStripesSpeed", turnOn ? stripesSpeed : 0f);
        mat.SetFloat("_HologramMinAlpha", turnOn ? minAlpha : 0f);
        mat.SetFloat("_HologramMaxAlpha", turnOn ? maxAlpha : 0f);
        mat.SetFloat("_HologramBlend", turnOn ? hologramBlend : 0f);
    }

    public static void ChangeHologramColor(this Material mat, Color color)
    {
        mat.SetColor("_HologramStripeColor", color);
    }

    public static void ToggleFlickerEffect(this Material mat, bool turnOn, float flickerPercentage = 0.5f, float flickerFrequency = 0.5f, float flickerAlpha = 0.5f)
    {
        mat.SetFloat("_FlickerPercent", turnOn ? flickerPercentage : 0f);
        mat.SetFloat("_FlickerFreq", turnOn ? flickerFrequency : 0f);
        mat.SetFloat("_FlickerAlpha", turnOn ? flickerAlpha : 1f);
    }

    /// <summary>
    /// When off, strength and speed go to 0 while scale is written as 0.05, the same as its
    /// default.
    /// </summary>
    public static void ToggleWarpDistortionEffect(this Material mat, bool turnOn, float warpStrength = 0f, float warpSpeed = 0f, float warpScale = 0.05f)
    {
        mat.SetFloat("_WarpStrength", turnOn ? warpStrength : 0f);
        mat.SetFloat("_WarpSpeed", turnOn ? warpSpeed : 0f);
        mat.SetFloat("_WarpScale", turnOn ? warpScale : 0.05f);
    }

    /// <summary>
    /// Speed and scale are fixed first, then only _WarpStrength is animated from the start value to
    /// the end value.
    /// </summary>
    public static void SetupTaskToLerpWarpDistortionStrengthToPoint(this Material mat, ref Task lerpTask, float startAmountWarpStrength, float endAmountWarpStrength,
                                                                    float warpSpeedConstant, float warpScaleConstant, float timeToLerp)
    {
        mat.SetFloat("_WarpSpeed", warpSpeedConstant);
        mat.SetFloat("_WarpScale", warpScaleConstant);
        lerpTask = new Task(mat.LerpMaterialFloatValueToPoint("_WarpStrength", startAmountWarpStrength, endAmountWarpStrength, timeToLerp));
    }

}
