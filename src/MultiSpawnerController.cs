/*
 * Drives up to three child bullet spawners through weighted, randomly chosen sequences of
 * patterns. Update runs a small state machine: it waits out the delay between sequences while
 * turning toward the next target angle, switches to the chosen sequence, then starts one pattern
 * at a time as a Task wrapping a spawner coroutine. Each spawner coroutine ends by calling
 * ExternalMultiSpawnerPostBulletSpawnLogic, which preps the following pattern and stores its
 * angle, so preparation runs one pattern ahead of firing. The three index fields and
 * _nextTargetAngle are the state shared between Update and those callbacks.
 */
using System.Collections;
using System;
using UnityEngine;

public class MultiSpawnerController : NonPlayerObject
{
    [Header("Multi Spawner General Props")]
    [SerializeField]
    private float _maxDelayBetweenTriggeringPatternSequences = 1f;
 
    /// <summary>
    /// Counts down only in Update while no pattern task runs. It starts at 0, so the first Update
    /// switches straight to the first sequence and then waits the full delay before firing.
    /// </summary>
    private float _delayRemainingBetweenTriggeringPatternSequences;

    [SerializeField]private bool _allowRotationForFireDirection = true;
    public bool AllowRotationForFireDirection { get { return _allowRotationForFireDirection; } }
    
    private enum MultiSpawnerTypeOfSpawnerToUseForPattern
    {
        BurstDirection,
        Circular,
        Spread
    }
    
    /// <summary>
    /// One step of a sequence: which spawner fires, and which entry of that spawner's params array
    /// it uses.
    /// </summary>
    [Serializable]
    private class MultiSpawnerPattern
    {
        [SerializeField]
        private MultiSpawnerTypeOfSpawnerToUseForPattern _spawnerType;

        public MultiSpawnerTypeOfSpawnerToUseForPattern SpawnerType { get { return _spawnerType; } }
        
        [SerializeField]
        private int _patternParamsIndex;

        public int PatternParamsIndex { get { return _patternParamsIndex; } }
    }
    
    [Serializable]
    private class MultiSpawnerPatternSequenceCollection
    {

        /// <summary>
        /// Relative weight for SelectRandomSequenceCollectionIndex; the sequence just finished is
        /// left out of the draw, so weights only compete among the others.
        /// </summary>
        [SerializeField] private float _weightOdds = 0;
        
        [SerializeField]
        private MultiSpawnerPattern[] _multiSpawnerPatterns;
    
        public float WeightOdds { get { return _weightOdds; } }
        
        public int Length { get { return _multiSpawnerPatterns.Length; } }

        public MultiSpawnerPattern GetMultiSpawnerPattern(int sequenceIndex)
        {
            return _multiSpawnerPatterns[sequenceIndex];
        }
    }
    
    [Header("Burst Direction Spawner Pattern Params")]
    [SerializeField]
    private BurstDirectionSpawner _burstDirectionSpawner;
    
    [SerializeField]
    private BurstDirectionExternalFireParams[] _burstDirectionFirePatternParams;
    
    [Header("Circular Spawner Pattern Params")]
    [SerializeField]
    private CircularSpawner _circularSpawner;
    
    [SerializeField]
    private CircularExternalFireParams[] _circularFirePatternParams;
    
    [Header("Spread Spawner Pattern Params")]
    [SerializeField]
    private SpreadSpawner _spreadSpawner;
    
    [SerializeField]
    private SpreadExternalFireParams[] _spreadFirePatternParams;
    
    [Header("Pattern Sequence Collections")]
    [SerializeField]
    private MultiSpawnerPatternSequenceCollection[] _patternSequenceCollections;

    /// <summary>
    /// -1 means no sequence is active yet; Update and the prep handler treat it the same as a
    /// finished sequence.
    /// </summary>
    private int _currentSequenceCollectionIndex = -1;
    private int _nextSequenceCollectionIndex = -1;
    /// <summary>
    /// Names the next pattern to start. Update increments it right after starting a task, so while
    /// a pattern fires it already points at the following one, which is what the prep handler
    /// reads.
    /// </summary>
    private int _indexOfPatternBeingProcessedInCurrentSequenceCollection = -1;

    private float _nextTargetAngle;

    /// <summary>
    /// Shared timer: spawners set it to their visual delay after each shot, spawner loops and the
    /// rotation coroutine count it down, and rotation holds while it is above 0.
    /// </summary>
    public float BulletSpawnedVisualDelayTimerForMultiSpawner = 0;

    /// <summary>
    /// The first non-null spawner in the order burst, circular, spread; all turning of this
    /// controller goes through it.
    /// </summary>
    private IRotatableSpawner _bulletSpawnerToRefForRotations;
    
    private Task _currentPatternTask;

    protected override void Start()
    {
        base.Start();

        // Each present spawner is bound to this controller and its params are difficulty-adjusted
        // once here. The spawner prep and spawn methods reject calls from any controller other
        // than the bound one.
        if (_burstDirectionSpawner != null)
        {
            _burstDirectionSpawner.AssignExternalMultiSpawnerController(this);
            
            foreach (var fireParams in _burstDirectionFirePatternParams)
            {
                fireParams.ApplyDifficultyAdjustments();
            }
            
            _bulletSpawnerToRefForRotations = _burstDirectionSpawner;
        }

        if (_circularSpawner != null)
        {
            _circularSpawner.AssignExternalMultiSpawnerController(this);
            
            foreach (var fireParams in _circularFirePatternParams)
            {
                fireParams.ApplyDifficultyAdjustments();
            }

            if (_bulletSpawnerToRefForRotations == null)
            {
                _bulletSpawnerToRefForRotations = _circularSpawner;
            }
        }

        if (_spreadSpawner != null)
        {
            _spreadSpawner.AssignExternalMultiSpawnerController(this);
            foreach (var fireParams in _spreadFirePatternParams)
            {
                fireParams.ApplyDifficultyAdjustments();
            }

            if (_bulletSpawnerToRefForRotations == null)
            {
                _bulletSpawnerToRefForRotations = _spreadSpawner;
            }
        }

        // Resetting to -1 makes the prep handler draw a random first sequence and prep its first
        // pattern before the first Update runs.
        _currentSequenceCollectionIndex = -1;
        HandlerAfterAllBulletsAreDoneSpawningPrepNextTargetAngle();
    }

    protected override void Update()
    {
        base.Update();
        
        // While a pattern runs, the only job is to stop it when toggled off. The index has already
        // moved past that pattern, so a stopped pattern is not started again.
        if (_currentPatternTask.IsTaskRunning())
        {
            if (!IsToggledOn())
            {
                _currentPatternTask.StopTask();
            }
            
            return;
        }

        if (!IsToggledOn())
        {
            return;
        }
        
        if (_delayRemainingBetweenTriggeringPatternSequences > 0)
        {
            _delayRemainingBetweenTriggeringPatternSequences -= Time.deltaTime;
            
            SingleFrameUpdateRotateTowardsTargetAngle(_nextTargetAngle);
        }
        else if (_currentSequenceCollectionIndex<0  
                 || _currentSequenceCollectionIndex >= _patternSequenceCollections.Length
                 || _indexOfPatternBeingProcessedInCurrentSequenceCollection >=
                 _patternSequenceCollections[_currentSequenceCollectionIndex].Length)
        {

            // Reached when no sequence is active or the current one is used up. The sequence the
            // prep handler already drew becomes current, its pattern index restarts at 0, and the
            // inter-sequence delay begins.
            _currentSequenceCollectionIndex = _nextSequenceCollectionIndex;

            Debug.Log($"updated current seq coll index to value {_currentSequenceCollectionIndex}, to match next of {_nextSequenceCollectionIndex} (shoudl be same)");

            _indexOfPatternBeingProcessedInCurrentSequenceCollection = 0;

            _delayRemainingBetweenTriggeringPatternSequences = _maxDelayBetweenTriggeringPatternSequences;
        }
        else
        {
            // Trace for a two-pattern sequence: pattern 0 starts and the index becomes 1. When
            // that task ends the delay is already spent, so pattern 1 starts at once. After it the
            // index is 2, equal to Length, and the branch above switches sequences.
            StartTaskForCurrentSequence();

            _indexOfPatternBeingProcessedInCurrentSequenceCollection++;
        }
    }

    private void StartTaskForCurrentSequence()
    {
        Debug.Log($"currnet sequence coll index: {_currentSequenceCollectionIndex}");
        
        MultiSpawnerPattern currentPattern = _patternSequenceCollections[_currentSequenceCollectionIndex]
            .GetMultiSpawnerPattern(_indexOfPatternBeingProcessedInCurrentSequenceCollection);

        // The pattern's index picks the params entry from the array belonging to the chosen
        // spawner type.
        switch (currentPattern.SpawnerType)
        {
            case MultiSpawnerTypeOfSpawnerToUseForPattern.BurstDirection:
                _currentPatternTask = new Task
                    (_burstDirectionSpawner.ExternalMultiSpawnerTriggeringBulletSpawnLogic(this, _burstDirectionFirePatternParams[currentPattern.PatternParamsIndex]),
                    true);
                break;
            case MultiSpawnerTypeOfSpawnerToUseForPattern.Circular:
                _currentPatternTask = new Task
                    (_circularSpawner.ExternalMultiSpawnerTriggeringBulletSpawnLogic(this, _circularFirePatternParams[currentPattern.PatternParamsIndex]),
                        true);
                break;
            case MultiSpawnerTypeOfSpawnerToUseForPattern.Spread:
                _currentPatternTask = new Task
                    (_spreadSpawner.ExternalMultiSpawnerTriggeringBulletSpawnLogic(this, _spreadFirePatternParams[currentPattern.PatternParamsIndex]),
                        true);
                break;
        }
    }

    private int SelectRandomSequenceCollectionIndex()
    {
        // With one collection there is nothing to exclude, so that collection repeats.
        if (_patternSequenceCollections.Length == 1)
        {
            return 0;
        }
        
        // Weighted draw over every collection except the current one. With weights 1, 3, 2 and
        // current index 1, the total is 3: a roll up to 1 gives 0, and a roll above 1 gives 2.
        // Random.Range on floats can return its maximum, which the <= test still catches.
        float totalWeight = 0;

        for (int i = 0; i < _patternSequenceCollections.Length; i++)
        {
            if (i == _currentSequenceCollectionIndex)
            {
                continue;
            }
            totalWeight += _patternSequenceCollections[i].WeightOdds;
        }

        float randValue = UnityEngine.Random.Range(0, totalWeight);
        float sum = 0;
        
        for (int i = 0; i < _patternSequenceCollections.Length; i++)
        {
            if (i == _currentSequenceCollectionIndex)
            {
                continue;
            }

            sum += _patternSequenceCollections[i].WeightOdds;
            
            if (randValue <= sum)
            {
                return i;
            }
        }

        // Reached if the draw matched nothing; returns the first index other than the current one.
        // With all weights 0 the roll is 0, and the first non-current collection already matches
        // in the loop above.
        for (int i = 0; i < _patternSequenceCollections.Length; i++)
        {
            if (i != _currentSequenceCollectionIndex)
            {
                return i;
            }
        }

        // Only reachable with an empty array, where an index of -1 or one out of range falls back
        // to 0.
        return _currentSequenceCollectionIndex >= 0 && _currentSequenceCollectionIndex < _patternSequenceCollections.Length ? _currentSequenceCollectionIndex : 0;
    }
    
    public IEnumerator ExternalMultiSpawnerPostBulletSpawnLogic
        (MultiSpawnerController multiSpawnerController, float currentDelayAfterFinishing)
    {
        // Spawners pass the controller they are bound to; a mismatch logs a warning and skips both
        // prep and rotation.
        if (multiSpawnerController != this)
        {
            Debug.LogWarning(
                $"ExternalMultiSpawnerPostBulletSpawnLogic function attempted to be called on {this}" +
                $" for bullet spawner that is associated with the multispawner of {multiSpawnerController}");
            yield break;
        }
        
        // Prep runs before the post-finish wait, so the rotation during that wait already aims at
        // the next pattern's angle.
        HandlerAfterAllBulletsAreDoneSpawningPrepNextTargetAngle();
        
        yield return StartCoroutine(RotateTowardsNextTargetAngleWhileWaitingForTimer(currentDelayAfterFinishing, _nextTargetAngle));
    }
    
    private void HandlerAfterAllBulletsAreDoneSpawningPrepNextTargetAngle()
    {
        int indexForPatternToProcess;
        
        // Same "no active or finished sequence" test as in Update. In that case a new collection
        // is drawn and its first pattern is prepped; otherwise the pattern the index points at in
        // the current collection is prepped.
        if (_currentSequenceCollectionIndex < 0  
            || _currentSequenceCollectionIndex >= _patternSequenceCollections.Length
            || _indexOfPatternBeingProcessedInCurrentSequenceCollection >=
            _patternSequenceCollections[_currentSequenceCollectionIndex].Length)
        {
            _nextSequenceCollectionIndex = SelectRandomSequenceCollectionIndex();

            Debug.Log($"choose next sequence collection index at random. Chose {_nextSequenceCollectionIndex}");
            indexForPatternToProcess = 0;
        }
        else
        {
            _nextSequenceCollectionIndex = _currentSequenceCollectionIndex;
            indexForPatternToProcess = _indexOfPatternBeingProcessedInCurrentSequenceCollection;
        }
        
        // The chosen spawner copies the params over its own fields now and returns its starting
        // angle, so the turn during the wait and the later firing use the same settings.
        MultiSpawnerPattern nextPattern = _patternSequenceCollections
            [_nextSequenceCollectionIndex].GetMultiSpawnerPattern(indexForPatternToProcess);

        switch (nextPattern.SpawnerType)
        {
            case MultiSpawnerTypeOfSpawnerToUseForPattern.BurstDirection:
                _nextTargetAngle = _burstDirectionSpawner.ExternalMultiSpawnerTriggeringPrepForFutureSpawn
                    (this, _burstDirectionFirePatternParams[nextPattern.PatternParamsIndex]);

                Debug.Log($"next target angle: {_nextTargetAngle}, based on burst pattern index of {nextPattern.PatternParamsIndex}");
                
                break;
            case MultiSpawnerTypeOfSpawnerToUseForPattern.Circular:
                _nextTargetAngle = _circularSpawner.ExternalMultiSpawnerTriggeringPrepForFutureSpawn
                    (this, _circularFirePatternParams[nextPattern.PatternParamsIndex]);
                
                break;
            case MultiSpawnerTypeOfSpawnerToUseForPattern.Spread:
                _nextTargetAngle = _spreadSpawner.ExternalMultiSpawnerTriggeringPrepForFutureSpawn
                    (this, _spreadFirePatternParams[nextPattern.PatternParamsIndex]);
                
                break;
            default:
                Debug.LogError($"no next sequence found in multi spawner: {this}");
                _nextTargetAngle = 0;
                break;
        }
    }

    // Coroutine to wait for the timer + rotation
    private IEnumerator RotateTowardsNextTargetAngleWhileWaitingForTimer(float timeToWait, float newTargetAngle)
    {
        // Falls back to a plain wait when rotation is disabled or no spawner can rotate.
        if (AllowRotationForFireDirection && _bulletSpawnerToRefForRotations != null)
        {
            float timer = timeToWait;
            while (timer > 0)
            {
                // While the visual delay counts down, the wait goes on but the turn holds.
                if (BulletSpawnedVisualDelayTimerForMultiSpawner > 0)
                {
                    BulletSpawnedVisualDelayTimerForMultiSpawner -= Time.deltaTime;
                }
                else
                {
                    _bulletSpawnerToRefForRotations.SmoothlyRotateToTargetMultiSpawnerAccess(this, newTargetAngle);
                    VisualsHandler?.CheckForMirroringSprite();
                }

                yield return null;
                timer -= Time.deltaTime; // Decrement the timer
            }
        }
        else
        {
            yield return new WaitForSeconds(timeToWait);
        }
    }

    /// <summary>
    /// One rotation step per call. Update calls it each frame of the inter-sequence delay, when no
    /// coroutine is turning the spawner.
    /// </summary>
    private void SingleFrameUpdateRotateTowardsTargetAngle(float newTargetAngle)
    {
        if (AllowRotationForFireDirection && _bulletSpawnerToRefForRotations != null)
        {
            _bulletSpawnerToRefForRotations.SmoothlyRotateToTargetMultiSpawnerAccess(this, newTargetAngle);
            VisualsHandler?.CheckForMirroringSprite();
        }
    }
}
