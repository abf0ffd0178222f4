using Pathfinding;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Bot input source: repaths toward a goal chosen by the level's win condition every
/// _repathInterval seconds, follows the returned waypoints each tick, and drives dash charging
/// itself. Must be disposed to detach from the pause event and remove its Seeker.
/// </summary>
public class AIInputSource : IPlayerInputSource, System.IDisposable
{
    private Vector2 _currentMovementInput = Vector2.zero;

    public Vector2 GetMovementInput() => _currentMovementInput;
    public void ZeroOutMovement() => _currentMovementInput = Vector2.zero;

    private PlayerMovement _playerMovement;
    private Seeker _seeker;

    private List<Vector3> _currentPath = new List<Vector3>();
    private int _pathIndex = 0;

    private float _repathTimer = 0f;
    private float _repathInterval = 0.25f;

    private Vector2 _lastDestination = Vector2.positiveInfinity;

    private bool _isChargingDash = false;
    private Vector3? _lastDashTarget = null;

    private Vector2 _lastPosition;
    private float _stuckTimer = 0f;

    private const float StuckThreshold = 6f; // units per second
    private const float StuckTimeLimit = 0.5f;

    private static readonly float DashFacingDotThreshold = 0.9f;

    private static readonly float BulletRadiusBuffer = 0.25f;

    public AIInputSource(PlayerMovement playerMovement)
    {
        _playerMovement = playerMovement;
        // Adds a new Seeker to the player object on every construction, so each instance owns its
        // own path requests.
        _seeker = _playerMovement.gameObject.AddComponent<Seeker>();
        _lastPosition = _playerMovement.transform.position;
        // Subscribed until Dispose, which PlayerMovement calls when the player is destroyed.
        PauseManager.UnpauseCooldownEnded += ReconcileDashState;
    }

    public void Dispose()
    {
        PauseManager.UnpauseCooldownEnded -= ReconcileDashState;
        Object.Destroy(_seeker);
    }

    private void ReconcileDashState()
    {
        // Guards against the event firing after the player reference is gone.
        if (_playerMovement == null)
        {
            return;
        }

        _playerMovement.ReconcileDashStateAfterCooldown(_isChargingDash);
    }

    /// <summary>
    /// Only forwards changes, so PlayerMovement sees one call per press or release rather than one
    /// per repath.
    /// </summary>
    private void SetChargingDash(bool charging)
    {
        if (_isChargingDash != charging)
        {
            _isChargingDash = charging;
            _playerMovement.OnDashInputTriggered(_isChargingDash);
        }
    }

    /// <summary>
    /// Must be called once per frame: the stuck check compares against last frame's position and
    /// accumulates Time.deltaTime.
    /// </summary>
    public void TickAI()
    {
        // If we can't move, ensure path following stops
        if (!_playerMovement.CanMove)
        {
            // Returns before updating _lastPosition, so the stuck check resumes against the
            // position from the last tick that could move.
            _currentMovementInput = Vector2.zero;
            return;
        }

        // Repath timer gating
        _repathTimer += Time.deltaTime;
        // With a 0.25 s interval, a bot repaths at most four times a second regardless of frame
        // rate; leftover time past the interval is discarded.
        if (_repathTimer >= _repathInterval)
        {
            _repathTimer = 0f;
            TryRepath();
        }

        // Path following
        if (_currentPath != null && _pathIndex < _currentPath.Count)
        {
            Vector2 to = ((Vector2)_currentPath[_pathIndex] - (Vector2)_playerMovement.transform.position);
            float distanceToWayPoint = to.magnitude;

            // Advance when close to waypoint
            const float arrivalDistance = 0.2f;
            if (distanceToWayPoint < arrivalDistance)
            {
                // Reaching a waypoint spends this tick on advancing, so the previous movement
                // input is kept for one more frame.
                _pathIndex++;
            }
            else
            {
                _currentMovementInput = to.normalized;
            }
        }
        else
        {
            // Path exhausted or empty: stand still until the next successful repath.
            _currentMovementInput = Vector2.zero;
        }

        // if they are stuck, charge a dash sometimes to try to unstick them
        float distanceMovedThisFrame = Vector2.Distance(_playerMovement.transform.position, _lastPosition);
        // Scaled by the frame time, so anything under 6 units per second counts as stuck at any
        // frame rate; after 0.5 s of that a ready dash starts charging.
        if (distanceMovedThisFrame < StuckThreshold * Time.deltaTime)
        {
            _stuckTimer += Time.deltaTime;
            if (_stuckTimer >= StuckTimeLimit && _playerMovement.IsDashReady())
            {
                SetChargingDash(true);
                _stuckTimer = 0f;
            }
        }
        else
        {
            _stuckTimer = 0f;
        }

        _lastPosition = _playerMovement.transform.position;
    }

    private void TryRepath()
    {
        // 1) Compute a direction according to the behavior type
        Vector2 dir = ComputeBehaviorBasedDirection(out var dashTarget);
        // Zero direction means no goal this cycle; the previous path and dash state are left
        // untouched.
        if ((dir == Vector2.zero))
        {
            return;
        }

        // 2) Create a destination using the direction we computed
        const float destinationDistance = 4f; // how far ahead we try to aim
        // Aims a fixed 4 units along the direction rather than at the target itself, e.g. dir
        // (1,0) from (2,3) gives destination (6,3).
        Vector2 destination = (Vector2)_playerMovement.transform.position + dir * destinationDistance;

        // Only repath if sufficiently different from last destination
        if (Vector2.Distance(destination, _lastDestination) < 0.5f)
        {
            // Skips only when both the destination moved less than 0.5 units and the dash target
            // is unchanged; a new dash target forces a repath even for the same destination.
            if (_lastDashTarget == dashTarget)
            {
                return;
            }
        }

        // A new request is started only when the Seeker has finished the previous one, so a busy
        // Seeker keeps the old destination recorded.
        if (_seeker.IsDone())
        {
            _seeker.StartPath(_playerMovement.transform.position, destination, OnPathComplete);
            _lastDestination = destination;
            _lastDashTarget = dashTarget;
        }

        // Runs on every repath that was not skipped, even when no new path could be started.
        HandleDashCharging(dashTarget, dir);
    }

    private void OnPathComplete(Pathfinding.Path p)
    {
        if (!p.error)
        {
            // Failed paths leave the previous path and index in place.
            _currentPath.Clear();
            foreach (var wp in p.vectorPath)
            {
                _currentPath.Add(wp);
            }
            _pathIndex = 0;
        }
    }

    private Vector2 ComputeBehaviorBasedDirection(out Vector3? dashTarget)
    {
        dashTarget = null;

        switch (LevelManager.Instance.CurrentLevelWinCondition)
        {
            case LevelWinCondition.Survive:
                // "Survive" - maximize survival based on observed enemies, powerups, and other players
                return ComputeSurviveStrategy(out dashTarget);

            case LevelWinCondition.ReachPointTotal:
            case LevelWinCondition.EarnMostPointsTimed:
                // "Hunter" - chase after targets that award points
                return ComputePointObjectiveDirection(out dashTarget);

            case LevelWinCondition.DefeatNonPlayerHealths:
                // "Destroyer" - chase after the remaining targets to destroy them
                return ComputeDirectionToDashTarget(out dashTarget);

            default:
                // No behavior for this win condition: stop charging and stay put
                SetChargingDash(false);
                return Vector2.zero;
        }
    }

    private Vector2 ComputeSurviveStrategy(out Vector3? dashTarget)
    {
        dashTarget = null;
        // Weight for chasing players rises with mass: 0.8 or below gives 0, 1.0 gives 0.4, 1.3 or
        // above gives 1.
        float playerChaseWeight = Mathf.Clamp01(((_playerMovement.PowerUpHandler?.MassModifier ?? 1f) - 0.8f) * 2);
        GameObject[] powerUps = GameObject.FindGameObjectsWithTag("PowerUp");
        GameObject closest = null;
        float bestDist = float.MaxValue;
        foreach (GameObject p in powerUps)
        {
            float d = Vector2.Distance(_playerMovement.transform.position, p.transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                closest = p;
            }
        }
        Vector2 toPU = Vector2.zero;
        if (closest != null)
        {
            toPU = ((Vector2)closest.transform.position - (Vector2)_playerMovement.transform.position).normalized;
        }

        // Find the closest other player to dash towards
        PlayerMovement closestPlayer = null;
        float minDistance = float.MaxValue;
        foreach (var pm in PlayerManager.Instance.ActivePlayerMovements)
        {
            if (pm == _playerMovement || !pm.CanMove)
                continue;

            float distanceToPlayer = Vector2.Distance(_playerMovement.transform.position, pm.transform.position);
            if (distanceToPlayer < minDistance)
            {
                minDistance = distanceToPlayer;
                closestPlayer = pm;
            }
        }

        Vector2 toPlayer = Vector2.zero;
        if (closestPlayer != null)
        {
            toPlayer = ((Vector2)closestPlayer.transform.position - (Vector2)_playerMovement.transform.position).normalized;
            // Uses a 6 unit look-ahead, longer than the 5 used for steering, so a dash is offered
            // only when no bullet is threatening within that larger range.
            Vector2 fleeDir = ComputeAdvancedBulletFleeVector(6f);
            if (fleeDir.magnitude <= 0.2f)
            {
                dashTarget = closestPlayer.transform.position;
            }
        }

        Vector2 fleeFromBullets = ComputeAdvancedBulletFleeVector(5f);

        // Bullet avoidance is weighted 1.5 against the unit power-up vector, so it dominates when
        // both point apart.
        return (toPU + toPlayer * playerChaseWeight + fleeFromBullets * 1.5f).normalized;
    }

    private Vector2 ComputePointObjectiveDirection(out Vector3? dashTarget)
    {
        Vector2 playerPos = _playerMovement.transform.position;
        NonPlayerHealth[] nonPlayerHealths = GameObject.FindObjectsOfType<NonPlayerHealth>();
        float bestDistance = float.MaxValue;
        Vector2 bestDir = Vector2.zero;
        dashTarget = null;
        foreach (var nph in nonPlayerHealths)
        {
            // Only targets that give points for a kill or for any damage are considered.
            bool canScorePoints = nph.PlayerPointsScoredForDefeatingThisHealth > 0 || nph.PlayerEarnPointsForAnyDamageDealt;
            if (!canScorePoints)
                continue;
            float dist = Vector2.Distance(nph.transform.position, playerPos);
            if (dist < bestDistance)
            {
                bestDistance = dist;
                bestDir = ((Vector2)nph.transform.position - playerPos);
                dashTarget = nph.transform.position;
            }
        }

        Debug.Log("best target: " + bestDir);
        // With no scoring target, falls back to moving away from incoming bullets, which can
        // itself be zero.
        return bestDir == Vector2.zero ? ComputeAverageBulletFleeVector() : bestDir.normalized;
    }

    private Vector2 ComputeDirectionToDashTarget(out Vector3? dashTarget)
    {
        Vector2 playerPos = _playerMovement.transform.position;
        // For DefeatNonPlayerHealths - use the remaining health sources from LevelManager
        var remainingHealthSources = LevelManager.Instance.RemainingHealthSourcesToDefeatForWinCondition;
        float bestDistForHealth = float.MaxValue;
        Vector2 bestDirForHealth = Vector2.zero;
        dashTarget = null;
        foreach (var nph in remainingHealthSources)
        {
            float dist = Vector2.Distance(nph.transform.position, playerPos);
            if (dist < bestDistForHealth)
            {
                bestDistForHealth = dist;
                bestDirForHealth = ((Vector2)nph.transform.position - playerPos);
                dashTarget = nph.transform.position;
            }
        }

        return bestDirForHealth == Vector2.zero ? ComputeAverageBulletFleeVector() : bestDirForHealth.normalized;
    }

    private void HandleDashCharging(Vector3? dashTarget, Vector2 dashDirection)
    {
        if (dashTarget == null)
        {
            SetChargingDash(false);
            return;
        }

        float dashMul = _playerMovement.CalculateDashHeldTimeMultiplier;
        float distToTarget = Vector2.Distance((Vector2)_playerMovement.transform.position, (Vector2)dashTarget);

        // Highly accurate dash check: Facing vector must be nearly identical to direction to target
        Vector2 toTarget = ((Vector2)dashTarget - (Vector2)_playerMovement.transform.position).normalized;
        float facingAlignment = Vector2.Dot(toTarget, _playerMovement.FacingDirection.normalized);
        // 0.9 dot product is roughly within 25 degrees of the facing direction.
        bool isPerfectlyAligned = facingAlignment > DashFacingDotThreshold;

        // Release dash if we're fully charged AND close AND facing the target closely
        if (dashMul >= 1f && distToTarget < 3f && isPerfectlyAligned)
        {
            SetChargingDash(false);
            return;
        }

        // Otherwise, within 8 units of the target keep charging while not fully charged or not aligned
        if (distToTarget < 8f)
        {
            // Uses < while isPerfectlyAligned uses >, so an alignment of exactly 0.9 counts as
            // neither and falls through to release.
            if (dashMul < 1f || facingAlignment < DashFacingDotThreshold)
            {
                SetChargingDash(true);
                return;
            }
        }

        // Fallback: stop charging (release)
        SetChargingDash(false);
    }

    /// <summary>
    /// Computes a buffer distance based on the player's mass modifier.
    /// A larger player (higher mass) presents a larger target and thus needs a larger safety buffer.
    /// </summary>
    private float GetPlayerRadiusBuffer()
    {
        float massModifier = _playerMovement.PowerUpHandler?.MassModifier ?? 1f;
        // Scale the buffer linearly with mass, assuming 0.5 base radius and mass 1.0 scale factor.
        const float baseHalfExtent = 0.5f;
        // E.g. mass 1.5 gives a 0.75 buffer; with the 0.25 bullet buffer the threat corridor
        // half-width is 1.0.
        return baseHalfExtent * massModifier;
    }

    /// <summary>
    /// Computes an average flee vector away from all bullets within minDistance,
    /// weighted by proximity. Returns Vector2.zero if none.
    /// </summary>
    private Vector2 ComputeAverageBulletFleeVector(float minDistance = 3f)
    {
        Vector3 playerPos = _playerMovement.transform.position;
        Vector2 sum = Vector2.zero;
        int count = 0;
        var bullets = GameManager.Instance.BulletPoolManager.ActiveBullets;
        foreach (var b in bullets)
        {
            Vector2 toPlayer = (Vector2)(playerPos - b.transform.position);
            float dist = toPlayer.magnitude;
            if (dist <= minDistance)
            {
                // only consider bullets heading toward us
                float alignment = Vector2.Dot(b.DirectionOfMovement.normalized, toPlayer.normalized);
                // Dot above 0.5 means the bullet's heading is within about 60 degrees of the
                // direction to the player.
                if (alignment > 0.5f)
                {
                    // weight inversely by distance (closer bullets contribute more)
                    sum += toPlayer.normalized / dist;
                    count++;
                }
            }
        }
        return count > 0 ? sum.normalized : Vector2.zero;
    }

    /// <summary>
    /// Computes a flee vector perpendicular to the bullets on a collision course,
    /// weighted by proximity. Returns Vector2.zero if no bullet is considered threatening.
    /// </summary>
    private Vector2 ComputeAdvancedBulletFleeVector(float minDistance = 3f)
    {
        Vector3 playerPos = _playerMovement.transform.position;
        Vector2 sum = Vector2.zero;
        int count = 0;

        // Radius buffer for the player when checking corridor hit
        float playerRadiusBuffer = GetPlayerRadiusBuffer();

        // Combined width of the bullet's threat corridor.
        float threatRadius = BulletRadiusBuffer + playerRadiusBuffer;

        var bullets = GameManager.Instance.BulletPoolManager.ActiveBullets;
        foreach (var b in bullets)
        {
            Vector2 bulletPos = b.transform.position;
            Vector2 dir = b.DirectionOfMovement.normalized;

            // Vector from bullet to player
            Vector2 bulletToPlayer = (Vector2)playerPos - bulletPos;

            // Project onto bullet's line of movement
            float sideways = Vector2.Dot(bulletToPlayer, Vector2.Perpendicular(dir));
            float forward = Vector2.Dot(bulletToPlayer, dir);

            // Consider bullet threatening if:
            // 1. Bullet is ahead (forward > 0)
            // 2. Sideways distance is within threat radius
            // 3. Forward distance is within minDistance
            if (forward > 0 && Mathf.Abs(sideways) < threatRadius && forward < minDistance)
            {
                // Flee perpendicular to the bullet's movement
                Vector2 fleeDir = Vector2.Perpendicular(dir) * Mathf.Sign(sideways);
                // Weight 1/(1+forward) stays finite at forward near 0, e.g. 1.0 at contact and 0.2
                // at 4 units.
                sum += fleeDir / (1f + forward); // weight by proximity
                count++;
            }
        }

        return count > 0 ? sum.normalized : Vector2.zero;
    }

    public bool IsDashHeld() => _isChargingDash;
}
