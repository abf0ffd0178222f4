/*
 * Inspector data for one spread pattern run by a MultiSpawnerController. It holds the spread
 * settings that SpreadSpawner copies over its own fields, plus how many bursts the pattern fires,
 * the time between them, and whether the angle window gets a random offset. The interval is only
 * usable after ApplyDifficultyAdjustments has run, which the controller does in its Start.
 */
using UnityEngine;

[System.Serializable]
public class SpreadExternalFireParams : ExternalFireParams
{ 
    [Header("Spread Params")]
    [SerializeField]
    [Min(1)]
    private int _bulletsToShoot = 1;

    public int BulletsToShoot { get { return _bulletsToShoot; } }
    
    [SerializeField] [Range(-360f, 360f)] private float _maxAngle = 90f;
    
    public float MaxAngle { get { return _maxAngle; } }

    [SerializeField] [Range(-360f, 360f)] private float _minAngle = 0;

    public float MinAngle { get { return _minAngle; } }
    
    [SerializeField] [Min(1f)] private float _stepAngle = 5f;

    public float StepAngle { get { return _stepAngle; } }
    
    [SerializeField]
    private SpreadTravelDirection _spreadTravelDirection;
    
    public SpreadTravelDirection SpreadTravelDirection { get { return _spreadTravelDirection; } }
    
    [Header("External Fire Spread Helper")]
    [SerializeField]
    private bool _randomizeMinMaxAngleOffset = true;

    public bool RandomizeMinMaxAngleOffset { get { return _randomizeMinMaxAngleOffset; } }
    
    [SerializeField]
    [Min(1)]
    private int _numBulletsPatternShootsBeforeEnding = 5;
    
    public int NumBulletsPatternShootsBeforeEnding { get { return _numBulletsPatternShootsBeforeEnding; } }
    
    [SerializeField]
    [Min(0.01f)]
    private float _fireIntervalMs = 1000f;
    
    /// <summary>
    /// Stays 0 until ApplyDifficultyAdjustments runs; SpreadSpawner divides it by 1000 to get
    /// seconds between bursts.
    /// </summary>
    private float _fireIntervalMs_DifficultyScaled;
    
    public float FireIntervalMs_DifficultyScaled { get { return _fireIntervalMs_DifficultyScaled; } }

    public override void ApplyDifficultyAdjustments()
    {
        base.ApplyDifficultyAdjustments();

        // With difficulty ignored the raw interval passes through unchanged; otherwise
        // DifficultyScaler derives the value from the raw interval.
        _fireIntervalMs_DifficultyScaled = IgnoreDifficulty ? _fireIntervalMs : DifficultyScaler.InvertedScaleWithDampen(_fireIntervalMs, 0.75f, 0.5f, 1.5f);
    }
}
