/*
 * Fires rings of evenly spaced bullets whose starting angle sweeps through a window from _minAngle
 * to _maxAngle by _stepAngle per burst, either looping or bouncing. It runs on its own through the
 * base spawner, or under a MultiSpawnerController. The controller first preps it with a params
 * entry that overwrites the window and resets the sweep. It then runs a coroutine that fires a set
 * number of bursts at a fixed interval while turning, and finally hands control to the
 * controller's post-spawn logic.
 */
using System.Collections;
using UnityEngine;

public class SpreadSpawner : BulletSpawner<SpreadExternalFireParams>
{
    [Header("Spread Spawner Vars")]
    [SerializeField] [Min(1)] private int _bulletsToShoot = 1;

    [SerializeField] [Range(-360f, 360f)] private float _maxAngle = 90f;

    [SerializeField] [Range(-360f, 360f)] private float _minAngle = 0;

    [SerializeField] [Min(1f)] private float _stepAngle = 5f;

    [SerializeField]
    private SpreadTravelDirection _spreadTravelDirection;
    
    private float currentAngle;
    private bool movingUp = true; // Tracks whether the spawner is increasing or decreasing the angle
    
    /// <summary>
    /// The angle the next burst starts from, returned to the controller as the angle to turn toward
    /// before firing.
    /// </summary>
    protected override float TargetFireAngle { get { return currentAngle; } }

    /// <summary>
    /// Runs in the editor when values change, keeping _minAngle at or below _maxAngle by swapping
    /// them.
    /// </summary>
    private void OnValidate()
    {
        if (_maxAngle < _minAngle)
        {
            float temp = _minAngle;
            _minAngle = _maxAngle;
            _maxAngle = temp;
        }
    }

    protected override void Start()
    {
        currentAngle = _minAngle;

        // MaxToMinOnly starts at the top of the window moving down; every other direction starts
        // at the bottom moving up.
        if (_spreadTravelDirection == SpreadTravelDirection.MaxToMinOnly)
        {
            movingUp = false;
            currentAngle = _maxAngle;
        }
        
        base.Start();
    }

    protected override void SpawnBullets()
    {
        NotifySpawnCycleStart();
        
        for (int i = 0; i < _bulletsToShoot; i++)
        {
            // Bullets are spaced evenly around the full circle from currentAngle: 3 bullets at 20
            // degrees fire at 20, 140 and 260.
            float angle = currentAngle + (360f / _bulletsToShoot * i);
            
            FireBullet(transform.position, angle.ConvertAngleDegreeFloatToVector2Direction());
        }

        TriggerBulletsFiredSound();
        
        // Update the angle for the next shot
        if (movingUp)
        {
            // Trace with min 0, max 90, step 30: bursts start at 0, 30 and 60. The next step
            // reaches 90, so Pingpong clamps to 90 and turns downward, while other directions jump
            // back to 0 and never start a burst at 90.
            currentAngle += _stepAngle;
            if (currentAngle >= _maxAngle)
            {
                if (_spreadTravelDirection == SpreadTravelDirection.Pingpong)
                {
                    movingUp = false;
                    currentAngle = _maxAngle;
                }
                else
                {
                    currentAngle = _minAngle;
                }
            }
        }
        else
        {
            // Moving down mirrors this: reaching min flips direction under Pingpong and otherwise
            // wraps back to max.
            currentAngle -= _stepAngle;
            if (currentAngle <= _minAngle)
            {
                if (_spreadTravelDirection == SpreadTravelDirection.Pingpong)
                {
                    movingUp = true;
                    currentAngle = _minAngle;
                }
                else
                {
                    currentAngle = _maxAngle;
                }
            }
        }
        
        NotifySpawnCycleEnd();
    }

    protected override bool SupportsCadenceScaling { get { return true; } }
    protected override int GetCadenceBaseValue() { return _bulletsToShoot; }
    protected override void ApplyCadenceScaledValueInternal(int scaledValue) { _bulletsToShoot = scaledValue; }
    protected override int GetCadenceMinimumValue() { return 1; }
    
    public override float ExternalMultiSpawnerTriggeringPrepForFutureSpawn
        (MultiSpawnerController multiSpawnerController, SpreadExternalFireParams fireParams)
    {
        if (MultiSpawnerBossControllingThisSpawner != multiSpawnerController)
        {
            return 0;
        }
        
        ApplyHighLevelExternalFireParamsValues(fireParams);
        
        _bulletsToShoot = fireParams.BulletsToShoot;
        _minAngle = fireParams.MinAngle;
        _maxAngle = fireParams.MaxAngle;
        _stepAngle = fireParams.StepAngle;
        _spreadTravelDirection = fireParams.SpreadTravelDirection;

        // The same random shift goes to both ends, so the window keeps its width but can point
        // anywhere.
        if (fireParams.RandomizeMinMaxAngleOffset)
        {
            float randomOffset = Random.Range(0f, 360f);
            _minAngle += randomOffset;
            _maxAngle += randomOffset;
        }

        // Resets the sweep so every run of this pattern starts from the window's starting edge,
        // and that edge is the angle returned for the controller to turn toward.
        if (_spreadTravelDirection == SpreadTravelDirection.MaxToMinOnly)
        {
            movingUp = false;
            currentAngle = _maxAngle;
        }

        else
        {
            movingUp = true;
            currentAngle = _minAngle;
        }
        
        return TargetFireAngle;
    }

    public override IEnumerator ExternalMultiSpawnerTriggeringBulletSpawnLogic
        (MultiSpawnerController multiSpawnerController, SpreadExternalFireParams fireParams)
    {
        if (MultiSpawnerBossControllingThisSpawner != multiSpawnerController)
        {
            yield break;
        }

        int bulletsShotSoFar = 0;


        // The interval is in milliseconds. The timer starts full, so the first burst fires one
        // interval after the coroutine starts: 1000 ms and 5 bursts give about five seconds of
        // firing.
        float maxTimer = fireParams.FireIntervalMs_DifficultyScaled / 1000f;
        float timer = maxTimer;

        while (bulletsShotSoFar < fireParams.NumBulletsPatternShootsBeforeEnding)
        {
            // Counts down the controller's shared visual timer each frame; each burst re-arms it
            // below.
            if (multiSpawnerController.BulletSpawnedVisualDelayTimerForMultiSpawner > 0)
            {
                multiSpawnerController.BulletSpawnedVisualDelayTimerForMultiSpawner -= Time.deltaTime;
            }
            
            if (timer <= 0)
            {
                // Before each burst RotateSpawnerInstantToTargetAngle is called when rotation is
                // allowed; between bursts the smooth rotation runs only once the visual timer has
                // reached 0.
                if (AllowRotationForFireDirection)
                {
                    RotateSpawnerInstantToTargetAngle(false);
                    VisualsHandler?.CheckForMirroringSprite();
                }
                
                SpawnBullets();
                bulletsShotSoFar++;
                timer = maxTimer;
                multiSpawnerController.BulletSpawnedVisualDelayTimerForMultiSpawner = BulletSpawnedVisualDelayMaxTime;
            }

            if (AllowRotationForFireDirection && multiSpawnerController.BulletSpawnedVisualDelayTimerForMultiSpawner <= 0) // only rotate if vfx is supposed to catch up
            {         
                SmoothlyRotateToTargetAngle(true, false, false, 0);
                VisualsHandler?.CheckForMirroringSprite();
            }
            
            yield return null;
            timer -= Time.deltaTime;
        }
        
        // After the last burst the task waits on the controller's post-spawn logic, so the
        // pattern's DelayAfterFinishingSeconds counts as part of this task.
        yield return StartCoroutine(multiSpawnerController.ExternalMultiSpawnerPostBulletSpawnLogic(multiSpawnerController,
            fireParams.DelayAfterFinishingSeconds));
    }
    
    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
        Gizmos.color = Color.red;

        Vector3 minAngleDirection = new Vector2(Mathf.Cos(Mathf.Deg2Rad * _minAngle), Mathf.Sin(Mathf.Deg2Rad * _minAngle));
        Vector3 maxAngleDirection = new Vector2(Mathf.Cos(Mathf.Deg2Rad * _maxAngle), Mathf.Sin(Mathf.Deg2Rad * _maxAngle));

        Vector3 gizmoEnd = transform.position + minAngleDirection * 2;
        Vector3 gizmoEndSecond = transform.position + maxAngleDirection * 2;

        Gizmos.DrawLine(transform.position, gizmoEnd);
        Gizmos.DrawLine(transform.position, gizmoEndSecond);

        Gizmos.color = Color.red;
        // Marks every starting angle a sweep steps through, from _minAngle upward, alongside the
        // two edge lines drawn above.
        for (float angle = _minAngle; angle <= _maxAngle; angle += _stepAngle)
        {
            Vector3 direction = new Vector2(Mathf.Cos(Mathf.Deg2Rad * angle), Mathf.Sin(Mathf.Deg2Rad * angle));
            Vector3 endPos = transform.position + direction * 2;
            Gizmos.DrawLine(transform.position, endPos);
            Gizmos.DrawSphere(endPos, 0.1f);
        }
    }
}
