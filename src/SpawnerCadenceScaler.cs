using UnityEngine;

/// <summary>
/// Handles value scaling given a the following input parameters. Mainly for future (potential) use when
/// the time between the spawns is being scaled by a difficulty multiplier. This could be the number of
/// bullets being generated per burst / per NPC action.
/// </summary>
public class SpawnerCadenceScaler
{
    public int OriginalBulletCount => _originalBulletCount;

    public int MinimumBulletCount => _minimumBulletCount;
    
    private readonly int _originalBulletCount;
    private readonly int _minimumBulletCount;
    private readonly float _minMultiplier;
    private readonly float _maxMultiplier;

    public SpawnerCadenceScaler(int originalBulletCount, int minimumBulletCount, float minMultiplier, float maxMultiplier)
    {
        // At least 1, so the scaled count never drops to zero bullets.
        _minimumBulletCount = Mathf.Max(1, minimumBulletCount); // Minimum valid bullet count
        
        // Multipliers given in reverse order are swapped, so Lerp always runs from the smaller to
        // the larger.
        if (minMultiplier > maxMultiplier)
        {
            _minMultiplier = maxMultiplier;
            _maxMultiplier = minMultiplier;
        }
        else
        {
            _minMultiplier = minMultiplier;
            _maxMultiplier = maxMultiplier;
        }

        // The base count is raised to the minimum when it is given lower.
        _originalBulletCount = Mathf.Max(_minimumBulletCount, originalBulletCount);
    }

    /// <summary>
    /// Guarantees the scaled bullet count is within the desired range
    /// </summary>
    public int CalculateScaledValue(float difficulty)
    {
        // Clamp difficulty to be within a sane range
        difficulty = Mathf.Clamp(difficulty, 0.5f, 1.5f);
        
        // Normalize difficulty where 0.5 maps to 0 and 1.5 maps to 1
        float t = (difficulty - 0.5f) / (1.5f - 0.5f);
        
        // Interpolate the multipliers based on normalized difficulty
        float multiplier = Mathf.Lerp(_minMultiplier, _maxMultiplier, t);
        
        // Calculate the scaled bullet count and clamp it to a minimum value
        int scaledBulletCount = Mathf.RoundToInt(_originalBulletCount * multiplier);
        
        // Example: base 10 with multipliers 0.5 to 2 at difficulty 1 gives t 0.5, multiplier 1.25
        // and 12.5, which Mathf.RoundToInt rounds to even, so the result is 12.
        return Mathf.Max(_minimumBulletCount, scaledBulletCount);
    }
}
