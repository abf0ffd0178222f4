/*
 * Fires fans of bullets spread evenly around a start angle that is either fixed or rerolled within
 * a random range after each burst. Standalone, the base Update calls SpawnBullets on its timer;
 * under a multi-spawner, the controller first calls the prep method to copy its parameter bundle
 * into these fields and choose the angle, then runs the spawn coroutine. SpawnBullets wraps each
 * burst in the base mutation cycle calls and sends every bullet through FireBullet, and the burst
 * count doubles as the cadence value the base class rescales with difficulty.
 */
using System.Collections;
using UnityEngine;

public class BurstDirectionSpawner : BulletSpawner<BurstDirectionExternalFireParams>
{
    [Header("Burst Direction Spawner Vars")]
    [SerializeField, Min(1)] private int bulletsPerBurst = 5;
    [SerializeField, Range(0, 360)] private float spreadAngle = 45f;
    [SerializeField, Min(0)] private int _randomizeBulletsPerBurstPlusOrMinusThisValue = 0;
    [SerializeField, Range(0, 360)] private float startingAngle;
    
    [Header("Randomize Direction")]
    [SerializeField] private bool randomizeStartAngle;
    [SerializeField, Range(-360, 360)] private float _minRandomAngle;
    [SerializeField, Range(-360, 360)] private float _maxRandomAngle = 90;
    
    /// <summary>
    /// Centre of the fan in degrees, returned as TargetFireAngle so the base rotation code aims at
    /// it rather than at the transform's own angle.
    /// </summary>
    private float currentStartAngle;
    protected override float TargetFireAngle => currentStartAngle;

    /// <summary>
    /// Keeps the random range ordered in the inspector, e.g. min 90 and max 10 become min 10 and
    /// max 90.
    /// </summary>
    private void OnValidate()
    {
        if (_maxRandomAngle < _minRandomAngle)
        {
            float oldMin = _minRandomAngle;
            float oldMax = _maxRandomAngle;

            _maxRandomAngle = oldMin;
            _minRandomAngle = oldMax;
        }
    }

    protected override void Start()
    {
        // Runs before base.Start because base.Start builds the cadence scaler from
        // GetCadenceBaseValue, so the enlarged count becomes the scaling base; a count of 1 is
        // left as a single shot.
        if (!IgnoreDifficulty && bulletsPerBurst > 1 && PlayerManager.Instance.PlayerCount <= 2) // one or two players
            bulletsPerBurst += 1;
        
        // Also set before base.Start, which rotates by TargetFireAngle - 90 when rotation is
        // allowed and so needs the angle already chosen.
        SetStartingAngle(true);
        base.Start();
    }

    private void SetStartingAngle(bool bypassIfMultiSpawner)
    {
        if (bypassIfMultiSpawner && MultiSpawnerBossControllingThisSpawner)
            return; // Guard so we don't overwrite starting angle via multi spawner with school/cyclone attack

        currentStartAngle = randomizeStartAngle
            ? Random.Range(_minRandomAngle, _maxRandomAngle)
            : startingAngle;
    }

    protected override void SpawnBullets()
    {
        // Lazy initialization of mutation system (after Start() has set _bulletType etc.)
        NotifySpawnCycleStart();

        // A single shot skips the random count offset and the spread and flies straight along the
        // start angle.
        if (bulletsPerBurst == 1) // special case - single shot
        {
            FireBullet(transform.position, ExtensionMethods.ConvertAngleDegreeFloatToVector2Direction(currentStartAngle));
        }

        else // Multi-shot burst
        {
            int randomizedBulletsPerBurst = bulletsPerBurst;

            if (_randomizeBulletsPerBurstPlusOrMinusThisValue > 0)
            {
                // The integer Random.Range excludes its upper bound, so a value of 2 adds -2 to 2,
                // turning 5 bullets into 3 to 7; the clamp below keeps at least 1.
                randomizedBulletsPerBurst += Random.Range(_randomizeBulletsPerBurstPlusOrMinusThisValue * -1, _randomizeBulletsPerBurstPlusOrMinusThisValue + 1);

                if (randomizedBulletsPerBurst < 1)
                    randomizedBulletsPerBurst = 1;
            }
            
            // With 5 bullets and a 45 degree spread, step is 11.25 and the fan starts 22.5 below
            // the centre, giving offsets -22.5, -11.25, 0, 11.25 and 22.5; a count randomized down
            // to 1 gets step 0 and fires at the centre.
            float step = randomizedBulletsPerBurst > 1 ? spreadAngle / (randomizedBulletsPerBurst - 1) : 0f;
            float startAngle = randomizedBulletsPerBurst > 1 ? currentStartAngle - spreadAngle / 2f : currentStartAngle;

            for (int i = 0; i < randomizedBulletsPerBurst; i++)
            {
                float angle = startAngle + i * step;
                FireBullet(transform.position, ExtensionMethods.ConvertAngleDegreeFloatToVector2Direction(angle));
            }
        }

        // One sound per burst, not per bullet, and the base further limits it to once every 0.2
        // seconds.
        TriggerBulletsFiredSound();
        // Rerolls after firing so the next burst, and the rotation toward TargetFireAngle in the
        // meantime, use the new angle; under a multi-spawner this is skipped and the prep call
        // chooses the angle instead.
        SetStartingAngle(true);
        
        NotifySpawnCycleEnd();
    }

    protected override bool SupportsCadenceScaling => true;

    protected override int GetCadenceBaseValue()
    {
        return bulletsPerBurst;
    }

    protected override void ApplyCadenceScaledValueInternal(int scaledValue)
    {
        // Overwrites the live count, so a later prep call from a multi-spawner replaces this
        // scaled value with its own BulletsPerBurst.
        bulletsPerBurst = scaledValue;
    }

    protected override int GetCadenceMinimumValue()
    {
        return 1;
    }

    /// <summary>
    /// Returns 0 without changing anything when called by a controller other than the one assigned;
    /// otherwise applies the shared bullet values, then the burst fields, and returns the chosen
    /// start angle for the controller to aim with.
    /// </summary>
    public override float ExternalMultiSpawnerTriggeringPrepForFutureSpawn(MultiSpawnerController multiSpawnerController, BurstDirectionExternalFireParams fireParams)
    {
        if (MultiSpawnerBossControllingThisSpawner != multiSpawnerController)
            return 0f;
        
        ApplyHighLevelExternalFireParamsValues(fireParams);

        bulletsPerBurst = fireParams.BulletsPerBurst;
        _randomizeBulletsPerBurstPlusOrMinusThisValue = fireParams.RandomizeBulletsPerBurstPlusOrMinusThisValue;
        spreadAngle = fireParams.SpreadAngle;
        startingAngle = fireParams.StartingAngle;
        randomizeStartAngle = fireParams.RandomizeStartAngle;
        _minRandomAngle = fireParams.MinRandomAngle;
        _maxRandomAngle = fireParams.MaxRandomAngle;
        
        // false is needed here because the bypass would otherwise return early for a controlled
        // spawner and leave the old angle.
        SetStartingAngle(false);

        return TargetFireAngle;
    }

    /// <summary>
    /// Does nothing for a foreign controller; otherwise turns for one frame, fires, starts the
    /// controller's visual delay timer and then waits on its post-spawn coroutine with the bundle's
    /// DelayAfterFinishingSeconds.
    /// </summary>
    public override IEnumerator ExternalMultiSpawnerTriggeringBulletSpawnLogic(MultiSpawnerController multiSpawnerController, BurstDirectionExternalFireParams fireParams)
    {
        if (MultiSpawnerBossControllingThisSpawner != multiSpawnerController)
            yield break;
        
        if (AllowRotationForFireDirection)
        {
            // The faster flag triples the turn rate to 1080 degrees per second, but only for this
            // single frame, so the spawner may not fully reach the angle before firing.
            SmoothlyRotateToTargetAngle(true);
            VisualsHandler?.CheckForMirroringSprite();
            yield return null;
        }
        
        SpawnBullets();
        multiSpawnerController.BulletSpawnedVisualDelayTimerForMultiSpawner = BulletSpawnedVisualDelayMaxTime;
        yield return StartCoroutine(multiSpawnerController.ExternalMultiSpawnerPostBulletSpawnLogic(multiSpawnerController, fireParams.DelayAfterFinishingSeconds));
    }
    
    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
        
        Gizmos.color = Color.red;

        float leftAngle = startingAngle - spreadAngle / 2f;
        float rightAngle = startingAngle + spreadAngle / 2f;

        Vector3 leftDir = new Vector2(Mathf.Cos(leftAngle * Mathf.Deg2Rad), Mathf.Sin(leftAngle * Mathf.Deg2Rad));
        Vector3 rightDir = new Vector2(Mathf.Cos(rightAngle * Mathf.Deg2Rad), Mathf.Sin(rightAngle * Mathf.Deg2Rad));
        Vector3 centerDir = new Vector2(Mathf.Cos(startingAngle * Mathf.Deg2Rad), Mathf.Sin(startingAngle * Mathf.Deg2Rad));

        Vector3 leftEnd = transform.position + leftDir * 2f;
        Vector3 rightEnd = transform.position + rightDir * 2f;
        Vector3 centerEnd = transform.position + centerDir * 2f;

        Gizmos.DrawLine(transform.position, leftEnd);
        Gizmos.DrawLine(transform.position, rightEnd);
        Gizmos.DrawLine(transform.position, centerEnd);

        Gizmos.DrawSphere(leftEnd, 0.1f);
        Gizmos.DrawSphere(rightEnd, 0.1f);
        Gizmos.DrawSphere(centerEnd, 0.1f);
        
        // Random Space
        if (randomizeStartAngle)
        {
            Gizmos.color = Color.blue;

            float blueLeftAngle = _minRandomAngle;
            float blueRightAngle = _maxRandomAngle;

            Vector3 blueLeftDir = new Vector2(Mathf.Cos(blueLeftAngle * Mathf.Deg2Rad), Mathf.Sin(blueLeftAngle * Mathf.Deg2Rad));
            Vector3 blueRightDir = new Vector2(Mathf.Cos(blueRightAngle * Mathf.Deg2Rad), Mathf.Sin(blueRightAngle * Mathf.Deg2Rad));


            Vector3 blueLeftEnd = transform.position + blueLeftDir * 2f;
            Vector3 blueRightEnd = transform.position + blueRightDir * 2f;

            Gizmos.DrawLine(transform.position, blueLeftEnd);
            Gizmos.DrawLine(transform.position, blueRightEnd);

            Gizmos.DrawSphere(blueLeftEnd, 0.1f);
            Gizmos.DrawSphere(blueRightEnd, 0.1f);

            // Draw midpoint of the blue area
            float blueMidAngle = (blueLeftAngle + blueRightAngle) / 2f;
            Vector3 blueMidDir = new Vector2(Mathf.Cos(blueMidAngle * Mathf.Deg2Rad), Mathf.Sin(blueMidAngle * Mathf.Deg2Rad));
            Vector3 blueMidEnd = transform.position + blueMidDir * 2f;

            Gizmos.color = new Color(0.5f, 0.8f, 1f); // light cyan for contrast
            Gizmos.DrawLine(transform.position, blueMidEnd);
        }
    }
}
