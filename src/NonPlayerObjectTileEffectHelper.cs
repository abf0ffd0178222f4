using UnityEngine;

/// <summary>
/// Moves a non-player object under tile effects and stops it dead when it is turned off or its
/// health reaches zero.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class NonPlayerObjectTileEffectHelper : MonoBehaviour
{
    #region Variables

    private NonPlayerObject _nonPlayerObject;

    private TileEffectHandler _tileEffectHandler;

    [SerializeField] private Rigidbody2D _rigidbody;

    [SerializeField] private float _baseLinearDrag = 3.0f;

    #endregion

    #region Core

    private void Start()
    {
        _tileEffectHandler = new TileEffectHandler(_rigidbody, _baseLinearDrag);
        _nonPlayerObject = GetComponent<NonPlayerObject>();

        // This check only logs. Execution carries on, so the subscription below still needs a
        // NonPlayerObject on the same object.
        if (_nonPlayerObject == null)
        {
            Debug.LogError("Non player object movement script could not find non player object: " + this);
        }

        _nonPlayerObject.OnTriggerTurnOffNonPlayer += HandleTurnOff;

        // Health is optional. Objects without one are only turned off through the turn-off event.
        if (_nonPlayerObject.Health != null)
        {
            _nonPlayerObject.Health.OnHealthChanged += HandleCheckIfDefeatedToTurnOff;
        }
    }

    private void OnDestroy()
    {
        _nonPlayerObject.OnTriggerTurnOffNonPlayer -= HandleTurnOff;

        if(_nonPlayerObject.Health != null)
        {
            _nonPlayerObject.Health.OnHealthChanged -= HandleCheckIfDefeatedToTurnOff;
        }
    }

    private void FixedUpdate()
    {
        // Tile effects pause while movement is frozen, between rounds and while the object is
        // toggled off.
        if (LevelManager.Instance.MovementIsFrozen || !LevelManager.Instance.RoundInProgress || !_nonPlayerObject.IsToggledOn())
        {
            return;
        }

        // We need some applied force in order to trigger Enter/Exit/Stay messages from our rigidbody hitting tilemaps.
        _rigidbody.ApplyMovementForce(Vector2.zero, 0.0f);

        _tileEffectHandler.UpdateTileEffects(transform.position);
    }

    #endregion

    #region Turn Off Helpers

    private void HandleTurnOff()
    {
        _rigidbody.linearVelocity = Vector2.zero;
        StartCoroutine(HandleTurnOffExtraDelayed());
    }

    private System.Collections.IEnumerator HandleTurnOffExtraDelayed()
    {
        // Zeroing velocity in the same frame is not enough, so it is zeroed a second time one
        // frame later.
        yield return null; // Handle 1 frame delay so that linear velocity being triggered by the physics rigidbody update doesn't affect us (such as non player objects can still push things while ending).
        _rigidbody.linearVelocity = Vector2.zero;
    }

    private void HandleCheckIfDefeatedToTurnOff(int currentHealth, int maxHealth, bool tookDamage)
    {
        // Any health at or below zero counts as defeated, and repeated damage after that runs the
        // turn-off again.
        if (currentHealth <= 0)
        {
            HandleTurnOff();
        }
    }

    #endregion
}
