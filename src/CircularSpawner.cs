/*
 * Fires rings of bullets evenly spaced around the spawner, either on the base spawner's own cycle
 * or when a MultiSpawnerController drives it. The controller first calls
 * ExternalMultiSpawnerTriggeringPrepForFutureSpawn to copy a params entry over the inspector
 * fields. It then runs ExternalMultiSpawnerTriggeringBulletSpawnLogic, which fires one ring and
 * waits on the controller's post-spawn coroutine.
 */
using UnityEngine;

public class CircularSpawner : BulletSpawner<CircularExternalFireParams>
{
    [Header("Circular Spawner Vars")]
    [SerializeField] [Min(2)] private int _bulletCount = 6;

    [SerializeField]
    [Min(0)]
    private int _randomizeBulletsPerBurstPlusOrMinusThisValue = 0;

    [SerializeField] private bool _randomizePattern = false;

    /// <summary>
    /// Only rewritten when _randomizePattern is on; otherwise the last value stays, which is 0
    /// until a randomized burst has run.
    /// </summary>
    private float _randomOffset;

    protected override float TargetFireAngle
    {
        get { return 0; }
    }

    protected override void Start()
    {
        if (!IgnoreDifficulty)
        {
            if (PlayerManager.Instance.PlayerCount <= 2)
            {
                _bulletCount += 2;
            }
        }
         
        base.Start();
    }

    protected override void SpawnBullets()
    {
        NotifySpawnCycleStart();

        if (_randomizePattern)
        {
            _randomOffset = Random.Range(0f, 360f);
        }

        int adjustedBulletCount = _bulletCount;

        // Random.Range on ints excludes its maximum, hence the +1: 6 bullets with a value of 2
        // give anywhere from 4 to 8 bullets, and the floor of 2 catches larger swings.
        if (_randomizeBulletsPerBurstPlusOrMinusThisValue > 0)
        {
            adjustedBulletCount += Random.Range(_randomizeBulletsPerBurstPlusOrMinusThisValue * -1,
                _randomizeBulletsPerBurstPlusOrMinusThisValue + 1);
            
            if (adjustedBulletCount < 2)
            {
                adjustedBulletCount = 2;
            }
        }
        
        for (int i = 0; i < adjustedBulletCount; i++)
        {
            // Even spacing from the offset: 6 bullets with offset 15 fire at 15, 75, 135, 195, 255
            // and 315 degrees.
            float angle = _randomOffset + (360f / (adjustedBulletCount) * i);

            FireBullet(transform.position, angle.ConvertAngleDegreeFloatToVector2Direction());
        }

        TriggerBulletsFiredSound();
        NotifySpawnCycleEnd();
    }

    protected override bool SupportsCadenceScaling { get { return true; } }
    protected override int GetCadenceBaseValue() { return _bulletCount; }
    protected override void ApplyCadenceScaledValueInternal(int scaledValue) { _bulletCount = scaledValue; }
    protected override int GetCadenceMinimumValue() { return 2; }

    public override float ExternalMultiSpawnerTriggeringPrepForFutureSpawn
        (MultiSpawnerController multiSpawnerController, CircularExternalFireParams fireParams)
    {
        // Only the controller bound to this spawner may reconfigure it; any other caller gets 0
        // and nothing changes.
        if (MultiSpawnerBossControllingThisSpawner != multiSpawnerController)
        {
            return 0;
        }
        
        ApplyHighLevelExternalFireParamsValues(fireParams);
        
        _bulletCount = fireParams.BulletCount;
        _randomizeBulletsPerBurstPlusOrMinusThisValue = fireParams.RandomizeBulletsPerBurstPlusOrMinusThisValue;
        _randomizePattern = fireParams.RandomizePattern;

        return TargetFireAngle;
    }

    public override System.Collections.IEnumerator ExternalMultiSpawnerTriggeringBulletSpawnLogic
        (MultiSpawnerController multiSpawnerController, CircularExternalFireParams fireParams)
    {
        if (MultiSpawnerBossControllingThisSpawner != multiSpawnerController)
        {
            yield break;
        }

        SpawnBullets();

        // Arms the controller's shared visual timer, which holds the controller's rotation until
        // it runs down. The coroutine then waits for the post-spawn logic, which preps the next
        // pattern and waits out DelayAfterFinishingSeconds.
        multiSpawnerController.BulletSpawnedVisualDelayTimerForMultiSpawner = BulletSpawnedVisualDelayMaxTime;

        yield return StartCoroutine(multiSpawnerController.ExternalMultiSpawnerPostBulletSpawnLogic(multiSpawnerController,
            fireParams.DelayAfterFinishingSeconds));
    }
    
    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
        Gizmos.color = Color.cyan;

        // The preview uses the base count starting from 0 degrees, without the random offset or
        // per-burst variation.
        for (int i = 0; i < _bulletCount; i++)
        {
            float angle = 360f / _bulletCount * i;
            Vector2 direction = new Vector2(Mathf.Cos(Mathf.Deg2Rad * angle), Mathf.Sin(Mathf.Deg2Rad * angle));
            Vector3 gizmoEnd = transform.position + (Vector3)direction * 2;
            Gizmos.DrawLine(transform.position, gizmoEnd);
            Gizmos.DrawSphere(gizmoEnd, 0.1f);
        }
    }
}
