/*
 * A base for agents that follow A* paths by pushing a Rigidbody2D with forces. StartPath asks the
 * Seeker for a path and OnPathGenerated stores it. FixedUpdate then steers toward each waypoint in
 * turn, applying tile effects after movement, and calls the subclass OnPathComplete once the last
 * waypoint is passed.
 */
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public abstract class PhysicsBasedMovement : MonoBehaviour
{
    [SerializeField] private float _baseLinearDrag = 1f;
    [SerializeField] private float _baseSpeed = 10f;
    [SerializeField] private float _nextWaypointDistance = 0.5f;
    
    private TileEffectHandler _tileEffectHandler;
    protected Rigidbody2D _rigidbody;
    protected Path _path;
    private int _currentWaypoint = 0;
    private Seeker _seeker;

    /// <summary>
    /// Tile effects scale movement: a base speed of 10 with a multiplier of 0.5 gives 5.
    /// </summary>
    private float TotalSpeed => _baseSpeed * _tileEffectHandler.BaseSpeedMultiplier;
    protected float NextWaypointDistance => _nextWaypointDistance;

    protected virtual void Awake()
    {
        _rigidbody = GetComponent<Rigidbody2D>();
        _seeker = GetComponent<Seeker>();
        
        _tileEffectHandler = new TileEffectHandler(_rigidbody, _baseLinearDrag);
    }

    protected virtual void FixedUpdate()
    {
        if (_path == null) return;

        // This keeps firing on every fixed step until a new path replaces the finished one.
        if (_currentWaypoint >= _path.vectorPath.Count)
        {
            OnPathComplete();
            return;
        }

        Vector2 direction = ((Vector2)_path.vectorPath[_currentWaypoint] - _rigidbody.position).normalized;
        
        // movement and visuals need to occur before tile logic in order for velocity tile logic to work properly.
        _rigidbody.ApplyMovementForce(direction, TotalSpeed);
        _rigidbody.RotateInDirectionOfInput(direction);
        
        _tileEffectHandler.UpdateTileEffects(transform.position);

        if (Vector2.Distance(_rigidbody.position, (Vector2)_path.vectorPath[_currentWaypoint]) < _nextWaypointDistance)
        {
            _currentWaypoint++;
        }
    }

    protected void StartPath(Vector2 targetPosition)
    {
        // Requests made while the seeker is still computing are dropped, not queued.
        if (_seeker.IsDone())
        {
            _seeker.StartPath(transform.position, targetPosition, OnPathGenerated);
        }
    }

    private void OnPathGenerated(Path p)
    {
        // Paths with errors are ignored, so the agent keeps following its previous path.
        if (!p.error)
        {
            _path = p;
            _currentWaypoint = 0;
        }
    }

    protected abstract void OnPathComplete();
}
