using UnityEngine;

// Needs to be MonoBehaviour to support method injection of GameObject
public class DamageSource : MonoBehaviour
{
    // Damage Source Shared Values
    [Header("Damage Source Parent Values")]
    [SerializeField] private int _damageAmount = 1;
    
    /// <summary>
    /// These defaults can all be overwritten per spawn by ApplyNonPlayerObjectCustomData.
    /// </summary>
    [SerializeField] private bool _canApplyKnockback = true;
    [SerializeField] private DamageSourceKnockbackDirection _knockbackDirection;
    [SerializeField] private float _knockbackForce = 55f;
    
    // Damage Source Properties
    public int DamageAmount => _damageAmount;
    public bool CanApplyKnockback => _canApplyKnockback;
    public float KnockbackForce => _knockbackForce;
    
    // Damage Source Update Methods
    protected int UpdateDamageAmount(int damage) => _damageAmount = damage;
    protected float UpdateKnockbackForce(float force) => _knockbackForce = force;
    
    /// <summary>
    /// Applies knockback. Can be overridden by the inheritors if more complex behavior is needed for knockback
    /// </summary>
    /// <param name="target">The target to apply the force to</param>
    /// <param name="isInvincible">If the target is invincible or not</param>
    public virtual void ApplyKnockback(GameObject target, bool isInvincible)
    {
        target.ApplyKnockbackHelper(transform, CanApplyKnockback, isInvincible, _knockbackDirection, KnockbackForce);
    }

    /// <summary>
    /// With null data the serialized inspector values stay in place.
    /// </summary>
    public void ApplyNonPlayerObjectCustomData(NonPlayerObjectSpawningCustomData customData)
    {
        if (customData == null)
        {
            return;
        }

        _damageAmount = customData.DamageAmount;
        _canApplyKnockback = customData.CanApplyKnockback;
        _knockbackDirection = customData.KnockbackDirection;
        _knockbackForce = customData.KnockbackForce;
    }
}
