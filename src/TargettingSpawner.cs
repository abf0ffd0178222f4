/*
 * Fires one bullet per cycle straight at the nearest player who is within detectionRadius and not
 * hidden behind a collider on wallLayer; with no such player, nothing is fired. Its
 * MultiSpawnerController entry points do nothing.
 */
using System.Collections;
using UnityEngine;

public class TargettingSpawner : BulletSpawner<BurstDirectionExternalFireParams>
{
    [Header("Targetting Spawner Vars")]
    [SerializeField] private float detectionRadius = 5f;
    [SerializeField] private LayerMask wallLayer;

    protected override float TargetFireAngle
    {
        get
        {
            // Angle in degrees from the spawner to the target; for example, a player straight
            // above gives 90. Without a target the base class's angle is used.
            Transform targetPlayer = GetClosestPlayerInRange();
            if (targetPlayer != null)
            {
                Vector2 directionToPlayer = targetPlayer.position - transform.position;
                return Mathf.Atan2(directionToPlayer.y, directionToPlayer.x) * Mathf.Rad2Deg;
            }
            
            return base.TargetFireAngle;
        }
    }

    protected override void SpawnBullets()
    {
        NotifySpawnCycleStart();
        // The target is looked up again here, not reused from TargetFireAngle, and the start and
        // end notifications go out even when nothing is fired.
        Transform targetPlayer = GetClosestPlayerInRange();

        if (targetPlayer != null)
        {
            Vector2 directionToPlayer = (targetPlayer.position - transform.position).normalized;
            FireBullet(transform.position, directionToPlayer);
            TriggerBulletsFiredSound();
        }
        NotifySpawnCycleEnd();
    }

    private Transform GetClosestPlayerInRange()
    {
        Transform closestPlayer = null;
        // Because the search starts at the radius and compares with a strict <, a player exactly
        // on the radius is never picked, and ties keep the earlier player. The wall raycast runs
        // last, only for players who would beat the current best.
        float closestDistance = detectionRadius;

        foreach (var player in PlayerManager.Instance.ActivePlayerMovements)
        {
            if (player.gameObject.activeInHierarchy)
            {
                float distance = Vector2.Distance(transform.position, player.transform.position);

                if (distance <= detectionRadius && distance < closestDistance && !IsBlockedByWall(player.transform))
                {
                    closestDistance = distance;
                    closestPlayer = player.transform;
                }
            }
        }

        return closestPlayer;
    }

    private bool IsBlockedByWall(Transform target)
    {
        Vector2 direction = target.position - transform.position;
        float distance = direction.magnitude;
        // The ray stops at the target's distance and only hits wallLayer, so colliders beyond the
        // player or on other layers do not block.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, direction.normalized, distance, wallLayer);
        return hit.collider != null;
    }

    public override IEnumerator ExternalMultiSpawnerTriggeringBulletSpawnLogic(MultiSpawnerController multiSpawnerController, BurstDirectionExternalFireParams fireParams)
    {
        yield break;
    }

    public override float ExternalMultiSpawnerTriggeringPrepForFutureSpawn(MultiSpawnerController multiSpawnerController, BurstDirectionExternalFireParams fireParams)
    {
        return 0;
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }
}
