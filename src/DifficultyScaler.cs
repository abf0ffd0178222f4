using UnityEngine;

public static class DifficultyScaler
{
    /// <summary>
    /// Every member reads GameManager.Instance, so none of them can be used before that instance
    /// exists.
    /// </summary>
    public static float GameDifficultyMultiplier => GameManager.Instance.GameDifficultyMultiplier;

    public static bool IsAboveOrEqualThreshold(float threshold)
    {
        return GameDifficultyMultiplier >= threshold;
    }

    public static bool IsBelowOrEqualThreshold(float threshold)
    {
        return GameDifficultyMultiplier <= threshold;
    }

    public static bool IsInRange(float min, float max)
    {
        // Both bounds are inclusive.
        return GameDifficultyMultiplier >= min && GameDifficultyMultiplier <= max;
    }

    public static int Scale(int baseValue)
    {
        float scaledValue = baseValue * GameDifficultyMultiplier;

        // This is a hack to account for a weird quirk. It keeps speeds from being 0 in harder modes
        // which resulted in bullets appearing frozen.
        if (GameDifficultyMultiplier > 1)
        {
            // Rounding up at harder levels: a base of 3 at 1.2 gives 3.6, which becomes 4. At 0.5
            // the same base gives 1.5, which floors to 1. The result is never below 1, even for a
            // base of 0 or a negative base.
            return Mathf.Max(1, Mathf.CeilToInt(scaledValue));
        }
        else
        {
            return Mathf.Max(1, Mathf.FloorToInt(scaledValue));
        }
    }

    /// <summary>
    /// The result is at least 1 whatever the base. A base of 0.5 at multiplier 1 returns 1.
    /// </summary>
    public static float Scale(this float baseValue)
    {
        // This is a hack to account for a weird quirk. It keeps speeds from being 0 in harder modes
        // which resulted in bullets appearing frozen.
        return Mathf.Max(1, baseValue * GameDifficultyMultiplier);
    }

    /// <summary>
    /// Dampened inverse scaling:
    /// difficulty > 1 -> faster spawns (decrease interval)
    /// difficulty < 1 -> slower spawns (increase interval)
    /// </summary>
    public static float InvertedScaleWithDampen(
        float baseValue,
        float power = 0.75f,
        float minDifficulty = 0.5f,
        float maxDifficulty = 1.5f)
    {
        // Clamp difficulty to avoid extreme scaling
        float difficulty = Mathf.Clamp(GameDifficultyMultiplier, minDifficulty, maxDifficulty);

        // Invert difficulty
        float invertedDifficulty = 1f / difficulty;

        // Dampen curve: reduces effect of very low difficulties
        float dampenedMultiplier = Mathf.Pow(invertedDifficulty, power);

        // With the defaults, difficulty 1.5 gives (1/1.5)^0.75 ≈ 0.738, so 1000 ms becomes about
        // 738 ms. Difficulty 0.5 gives 2^0.75 ≈ 1.68, so 1000 ms becomes about 1682 ms. Difficulty
        // outside 0.5 to 1.5 scales no further.
        return baseValue * dampenedMultiplier;
    }

    /// <summary>
    /// Conditionally scales a boolean based on difficulty,
    /// controlling whether the "more difficult" option is true or false.
    /// </summary>
    /// <param name="value">Original boolean value.</param>
    /// <param name="easyThreshold">At or below which the difficulty is "easy".</param>
    /// <param name="hardThreshold">At or above which the difficulty is "hard".</param>
    /// <param name="moreDifficultOptionIsTrue">If true, the "more difficult" option corresponds to true; if false, to false.</param>
    /// <returns>Adjusted boolean based on difficulty.</returns>
    public static bool Scale(this bool value, float easyThreshold = 0.5f, float hardThreshold = 1.4f, bool moreDifficultOptionIsTrue = true)
    {
        // Enable difficulty only
        if (moreDifficultOptionIsTrue)
        {
            // Only a false value is forced on at hard levels, and only a true value is forced off
            // at easy ones. Both thresholds are inclusive.
            if (!value && GameDifficultyMultiplier >= hardThreshold)
            {
                return true;
            }

            if (value && GameDifficultyMultiplier <= easyThreshold)
            {
                return false;
            }
        }
        else // Disable on difficulty
        { 
            // This branch mirrors the one above: hard levels turn the option off and easy levels
            // turn it on.
            if (value && GameDifficultyMultiplier >= hardThreshold)
            {
                return false;
            }

            if (!value && GameDifficultyMultiplier <= easyThreshold)
            {
                return true;
            }
        }
        

        // Also reached between the thresholds. If easyThreshold were set at or above
        // hardThreshold, the hard check would win because it runs first.
        return value; // Within the normal range
    }
}
