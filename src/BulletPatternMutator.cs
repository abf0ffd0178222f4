/*
 * Randomly alters bullets once game difficulty reaches 0.7: Standard and Piercing bullets may
 * become Homing, and direction and speed get random jitter. OnSpawnCycleStart counts spawn cycles
 * and triggers rerolls, and ApplyMutations changes one bullet's type, direction and speed through
 * ref parameters. Values are rolled in the constructor and again every _spawnCyclesBeforeReroll
 * qualifying cycles, and each bullet uses the last rolled values.
 */
using UnityEngine;

public class BulletPatternMutator
{
    /// <summary>
    /// Checked against the live difficulty in the cycle hook, the reroll and ApplyMutations; below
    /// it nothing mutates.
    /// </summary>
    private const float DIFFICULTY_THRESHOLD_FOR_MUTATIONS = 0.7f;
    private const float HOMING_CONVERSION_START_DELAY_SECONDS = 30f;

    private readonly bool _allowMutations;
    private readonly float _homingConversionChanceAtMinDifficulty;
    private readonly float _homingConversionChanceAtMidDifficulty;
    private readonly float _homingConversionChanceAtMaxDifficulty;

    private readonly bool _enableAngleJitter;
    private readonly float _angleJitterMaxDegrees;

    private readonly bool _enableSpeedJitter;
    private readonly float _speedJitterMaxPercentage;

    /// <summary>
    /// Counts only cycles that start above the threshold; with 3, values reroll on every third such
    /// cycle, and 1 or less rerolls every cycle.
    /// </summary>
    private readonly int _spawnCyclesBeforeReroll;

    private int _spawnCyclesSinceLastReroll = 0;
    private float _currentHomingConversionChance;
    private float _currentAngleJitter;
    private float _currentSpeedJitter;
    private bool _isCurrentlySpawning = false;

    public BulletPatternMutator(
        bool allowMutations,
        float homingConversionChanceAtMinDifficulty,
        float homingConversionChanceAtMidDifficulty,
        float homingConversionChanceAtMaxDifficulty,
        bool enableAngleJitter,
        float angleJitterMaxDegrees,
        bool enableSpeedJitter,
        float speedJitterMaxPercentage,
        int spawnCyclesBeforeReroll)
    {
        _allowMutations = allowMutations;
        _homingConversionChanceAtMinDifficulty = homingConversionChanceAtMinDifficulty;
        _homingConversionChanceAtMidDifficulty = homingConversionChanceAtMidDifficulty;
        _homingConversionChanceAtMaxDifficulty = homingConversionChanceAtMaxDifficulty;
        _enableAngleJitter = enableAngleJitter;
        _angleJitterMaxDegrees = angleJitterMaxDegrees;
        _enableSpeedJitter = enableSpeedJitter;
        _speedJitterMaxPercentage = speedJitterMaxPercentage;
        _spawnCyclesBeforeReroll = spawnCyclesBeforeReroll;

        // Rolls once up front so the first bullets use values matching the difficulty at
        // construction, which are zero below the threshold.
        RerollMutations();
    }

    public void OnSpawnCycleStart()
    {
        // If you don't allow bullet mutations, you don't want the cost of rerolling values that aren't used
        if (!_allowMutations)
            return;

        float difficultyMultiplier = DifficultyScaler.GameDifficultyMultiplier;
        // Low difficulty zeroes the values without touching the cycle counter, so once difficulty
        // rises the values stay zero until the pending reroll is reached.
        if (difficultyMultiplier < DIFFICULTY_THRESHOLD_FOR_MUTATIONS)
        {
            _currentHomingConversionChance = 0f;
            _currentAngleJitter = 0f;
            _currentSpeedJitter = 0f;
            return;
        }

        _isCurrentlySpawning = true;

        _spawnCyclesSinceLastReroll++;

        if (_spawnCyclesSinceLastReroll >= _spawnCyclesBeforeReroll)
        {
            RerollMutations();
            _spawnCyclesSinceLastReroll = 0;
        }
    }

    public void OnSpawnCycleEnd()
    {
        _isCurrentlySpawning = false;
    }

    private void RerollMutations()
    {
        if (!_allowMutations)
        {
            _currentHomingConversionChance = 0f;
            _currentAngleJitter = 0f;
            _currentSpeedJitter = 0f;
            return;
        }

        float difficulty = DifficultyScaler.GameDifficultyMultiplier;

        if (difficulty < DIFFICULTY_THRESHOLD_FOR_MUTATIONS)
        {
            _currentHomingConversionChance = 0f;
            _currentAngleJitter = 0f;
            _currentSpeedJitter = 0f;
            return;
        }

        _currentHomingConversionChance = GetHomingConversionChance(difficulty);
        // Each reroll picks a fresh jitter ceiling between 0 and the configured maximum;
        // ApplyMutations then draws per bullet within that ceiling.
        _currentAngleJitter = _enableAngleJitter ? Random.Range(0, _angleJitterMaxDegrees) : 0f;
        _currentSpeedJitter = _enableSpeedJitter ? Random.Range(0, _speedJitterMaxPercentage) : 0f;
    }

    /// <summary>
    /// Piecewise line through the three configured chances: 0.5 gives min, 1.0 mid, 1.5 max.
    /// Difficulty 1.25 gives t = 0.5, halfway from mid to max; callers stop below 0.7, so the
    /// lowest point reached is t = 0.4 between min and mid.
    /// </summary>
    private float GetHomingConversionChance(float difficulty)
    {
        // Clamp difficulty to valid range
        difficulty = Mathf.Clamp(difficulty, 0.5f, 1.5f);

        // Interpolate between min, mid, and max values based on difficulty
        if (difficulty <= 1f)
        {
            // 0.5 to 1.0: Interpolate between min and mid
            float t = (difficulty - 0.5f) / 0.5f; // 0 to 1
            return Mathf.Lerp(_homingConversionChanceAtMinDifficulty, _homingConversionChanceAtMidDifficulty, t);
        }
        else
        {
            // 1.0 to 1.5: Interpolate between mid and max
            float t = (difficulty - 1f) / 0.5f; // 0 to 1
            return Mathf.Lerp(_homingConversionChanceAtMidDifficulty, _homingConversionChanceAtMaxDifficulty, t);
        }
    }

    public void ApplyMutations(ref BulletType bulletType, ref Vector2 direction, ref float speed)
    {
        if (!_allowMutations)
            return;

        float difficultyMultiplier = DifficultyScaler.GameDifficultyMultiplier;
        if (difficultyMultiplier < DIFFICULTY_THRESHOLD_FOR_MUTATIONS)
            return;

        // Only Standard and Piercing bullets can become Homing.
        if (bulletType == BulletType.Standard || bulletType == BulletType.Piercing)
        {
            if (CanApplyHomingConversion())
            {
                float roll = Random.value;
                if (roll < _currentHomingConversionChance)
                    bulletType = BulletType.Homing;
            }
        }

        if (_currentAngleJitter > 0)
        {
            float angleOffset = Random.Range(-_currentAngleJitter, _currentAngleJitter);
            // Rotates the direction about the z axis, so in a 2D scene a jitter of 10 tilts each
            // bullet by up to 10 degrees either way.
            direction = Quaternion.Euler(0, 0, angleOffset) * direction;
        }

        if (_currentSpeedJitter > 0 && speed > 0)
        {
            float speedMultiplier = 1f + Random.Range(-_currentSpeedJitter, _currentSpeedJitter);
            speed = speed * speedMultiplier;
            // Example: speed 10 with jitter 0.2 lands between 8 and 12; the result is never below
            // 3, and a zero or negative input speed is left as is.
            speed = Mathf.Max(3f, speed);
        }
    }

    public bool WouldConvertToHoming()
    {
        return _allowMutations && _currentHomingConversionChance > 0f;
    }

    /// <summary>
    /// Conversion is allowed only when both singletons exist, the level's win condition is Survive
    /// and the level timer has reached 30 seconds.
    /// </summary>
    private bool CanApplyHomingConversion()
    {
        if (LevelManager.Instance == null || LevelTimer.Instance == null)
            return false;

        if (LevelManager.Instance.CurrentLevelWinCondition != LevelWinCondition.Survive)
            return false;

        float elapsedTime = LevelTimer.Instance.TotalTimeElapsedSeconds;
        return elapsedTime >= HOMING_CONVERSION_START_DELAY_SECONDS;
    }
}
