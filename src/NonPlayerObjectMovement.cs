/*
 * Launches and steers a NonPlayerObject's Rigidbody2D. Once the round is in progress and the
 * sibling NonPlayerObject reports itself toggled on, it applies one impulse, then each frame holds
 * speed at _forceMultiplier and turns the body to face its motion. Turn-on events restart the
 * launch task, while turn-off events or zero health freeze the body. Pooled objects are launched
 * from ApplyNonPlayerObjectCustomData, which Configure reaches, instead of from OnEnable.
 */
using System.Collections;
using UnityEngine;

public class NonPlayerObjectMovement : MonoBehaviour
{
    #region Inspector Variables
    [SerializeField] private float _forceMultiplier = 10f;
    [SerializeField, Range(0, 360)] protected float _startingDirectionAngle = 0f;


    [SerializeField] private bool _randomizeStartingDirectionAngle;

    #endregion

    #region Local Variables

    /// <summary>
    /// Set after the first impulse, so later launches push along the body's current rotation
    /// instead of the configured angle.
    /// </summary>
    private bool _alreadyInitialized;
    private NonPlayerObject _nonPlayerObject;

    /// <summary>
    /// Handle to the pending launch. It is checked so that only one launch waits at a time.
    /// </summary>
    private Task _applyInitialForceTask;

    private Rigidbody2D _rigidbody;
    #endregion

    private void Start()
    {
        _alreadyInitialized = false;
        _nonPlayerObject = GetComponent<NonPlayerObject>();
        if (_nonPlayerObject == null)
        {
            Debug.LogError("Non player object movement script could not find non player object: " + this);
        }

        if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody2D>();
        }

        if (_rigidbody == null)
        {
            Debug.LogError("Non player object movement script could not find rigidbody: " + this);
        }

        _nonPlayerObject.OnTriggerTurnOffNonPlayer += HandleTurnOff;
        _nonPlayerObject.OnTriggerTurnOnNonPlayer += HandleTurnOn;
        if (_nonPlayerObject.Health != null)
        {
            _nonPlayerObject.Health.OnHealthChanged += HandleCheckIfDefeatedToTurnOff;
        }
    }

    private void OnDestroy()
    {
        _nonPlayerObject.OnTriggerTurnOffNonPlayer -= HandleTurnOff;
        _nonPlayerObject.OnTriggerTurnOnNonPlayer -= HandleTurnOn;
        if (_nonPlayerObject.Health != null)
        {
            _nonPlayerObject.Health.OnHealthChanged -= HandleCheckIfDefeatedToTurnOff;
        }
    }

    private void OnEnable()
    {
        if (_nonPlayerObject == null)
        {
            _nonPlayerObject = GetComponent<NonPlayerObject>();
        }

        // Pooled objects skip this launch, because Configure starts theirs through
        // ApplyNonPlayerObjectCustomData.
        if (_nonPlayerObject.IsPartOfPool) // return since this will be returned after a pooling process
        {
            return;
        }

        _alreadyInitialized = false;
        if (_applyInitialForceTask.IsTaskRunning() == false)
        {
            _applyInitialForceTask = new Task(ApplyInitialForce());
        }
    }

    private void OnDisable()
    {
        _alreadyInitialized = false;
        _applyInitialForceTask.StopTask();
    }

    private IEnumerator ApplyInitialForce()
    {
        if (_nonPlayerObject == null)
        {
            _nonPlayerObject = GetComponent<NonPlayerObject>();
        }

        // Pooled objects may launch before Start has run, so the Rigidbody2D is looked up here.
        if (_nonPlayerObject.IsPartOfPool == false)
        {
            yield return null;
        }
        else if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody2D>();
        }

        // IsToggledOn stays false while the on/off brightness transition runs, so the impulse
        // waits until that transition has finished.
        while (LevelManager.Instance.RoundInProgress == false ||
               _nonPlayerObject.IsToggledOn() == false) // wait until the round is in progress and the object is turned on
        {
            yield return null;
        }

        if (_rigidbody != null)
        {
            _rigidbody.bodyType = RigidbodyType2D.Dynamic;
            _rigidbody.linearVelocity = Vector2.zero; // reset velocity
            float angleUsedToApplyForce = _randomizeStartingDirectionAngle ? UnityEngine.Random.Range(0f, 360f) : _startingDirectionAngle;
            // For example, with randomizing off and an angle of 90, the first launch pushes along
            // 90 degrees, while a relaunch after turning back on uses the body's rotation and
            // keeps the old heading.
            Vector2 startingDirection = _alreadyInitialized ?
                _rigidbody.rotation.ConvertAngleDegreeFloatToVector2Direction() :
                angleUsedToApplyForce.ConvertAngleDegreeFloatToVector2Direction();
            // This same _forceMultiplier is the speed that Update holds with
            // MaintainConstantSpeed.
            _rigidbody.AddForce(startingDirection * _forceMultiplier, ForceMode2D.Impulse);

            _alreadyInitialized = true;
        }
    }

    private void Update()
    {
        // Speed and facing are enforced only while the object is toggled on, a round is in
        // progress and movement is not frozen.
        if (_rigidbody != null &&
            _nonPlayerObject.IsToggledOn() &&
            LevelManager.Instance.RoundInProgress &&
            LevelManager.Instance.MovementIsFrozen == false)
        {
            _rigidbody.MaintainConstantSpeed(_forceMultiplier);
            _rigidbody.RotateInDirectionOfMovementInstant();
        }
    }

    private void HandleTurnOn()
    {
        if (_applyInitialForceTask.IsTaskRunning() == false)
        {
            _applyInitialForceTask = new Task(ApplyInitialForce());
        }
    }

    private void HandleTurnOff()
    {
        // Kinematic stops forces from moving the body until ApplyInitialForce sets it back to
        // Dynamic.
        _rigidbody.bodyType = RigidbodyType2D.Kinematic;
        _rigidbody.linearVelocity = Vector2.zero; // need to trigger to try to stop before frame-delayed applied velocity

        StartCoroutine(HandleTurnOffExtraDelayed());
    }

    private IEnumerator HandleTurnOffExtraDelayed()
    {
        yield return null;
        _rigidbody.linearVelocity = Vector2.zero; // need to trigger after frame-delayed applied velocity is processed
    }

    private void HandleCheckIfDefeatedToTurnOff(int currentHealth, int maxHealth, bool tookDamage)
    {
        // On defeat the body is frozen directly from the health event.
        if (currentHealth <= 0)
        {
            HandleTurnOff();
        }
    }

    public void ApplyNonPlayerObjectCustomData(NonPlayerObjectSpawningCustomData customData)
    {
        if (customData == null)
        {
            return; // exit if no custom data is provided
        }

        _startingDirectionAngle = customData.StartingDirectionAngle;
        _randomizeStartingDirectionAngle = customData.RandomizeStartingDirectionAngle;
        _forceMultiplier = customData.ForceMultiplier;

        _alreadyInitialized = false;
        // The launch is restarted so that the new angle and force take effect.
        _applyInitialForceTask.StopTask();
        _applyInitialForceTask = new Task(ApplyInitialForce());

        if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody2D>();
        }

        // Mass and damping come from the custom data, which does not serialize them.
        if (_rigidbody != null)
        {
            _rigidbody.mass = customData.MassRigidbody;
            _rigidbody.linearDamping = customData.LinearDampingRigidbody;
        }
        else
        {
            Debug.LogError("tried to apply non player object custom data in movmeent code for rigidobdy but no rigidbody found: " + this);
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Editor aid: a red three-unit line shows the configured starting direction and ignores
        // randomization.
        Vector2 startingDirection = _startingDirectionAngle.ConvertAngleDegreeFloatToVector2Direction();
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + (Vector3)startingDirection * 3f);
    }
}
