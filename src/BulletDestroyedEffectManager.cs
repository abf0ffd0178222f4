/*
 * A scene-wide singleton that plays bullet impact and explosion particles from two shared particle
 * systems and turns each explosion into a short damage window. PlayExplosionEffect emits
 * particles, plays the sound and starts a coroutine. For _explosionDuration seconds, that
 * coroutine damages and knocks back players inside _explosionRadius on every frame. Both particle
 * systems are cleared when the level has faded out before a new scene loads.
 */
using System.Collections;
using Mole.AudioManagement;
using UnityEngine;

public class BulletDestroyedEffectManager : MonoBehaviour
{
    public static BulletDestroyedEffectManager Instance;
    
    [SerializeField] private ParticleSystem _bulletImpactEffect;
    [SerializeField] private ParticleSystem _explosionEffect;
    [SerializeField] private LayerMask _playerLayer;
    [SerializeField] private float _explosionRadius = 1.5f;
    [SerializeField] private float _explosionDuration = 0.5f;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Only this component is removed from a duplicate; its GameObject stays.
            Destroy(this);
            return;
        }
        
        Instance = this;
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += ClearAllParticles;
    }

    private void OnDestroy()
    {
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= ClearAllParticles;
    }

    private void ClearAllParticles()
    {
        if (_bulletImpactEffect != null)
        {
            _bulletImpactEffect.Clear();
        }

        if (_explosionEffect != null)
        {
            _explosionEffect.Clear();
        }
    }

    public void PlayRegularEffect(Vector3 position)
    {
        if (_bulletImpactEffect == null)
        {
            return;
        }
        
        // applyShapeToPosition keeps the shape module's spread around the given position instead
        // of placing the particle exactly on it.
        ParticleSystem.EmitParams emitParams = new()
        {
            position = position,
            applyShapeToPosition = true
        };

        _bulletImpactEffect.Emit(emitParams, 1);
    }

    public void PlayExplosionEffect(Vector3 position, int damageAmount, Transform explosionTransform)
    {
        if (_explosionEffect == null)
        {
            return;
        }
        
        ParticleSystem.EmitParams emitParams = new()
        {
            position = position,
            applyShapeToPosition = true
        };

        _explosionEffect.Emit(emitParams, 50);
        
        SoundManager.PlaySound(SoundType.Explosion, 1f);

        StartCoroutine(ExplosionDamageCoroutine(position, damageAmount, explosionTransform));
    }

    private IEnumerator ExplosionDamageCoroutine(Vector3 explosionPosition, int damageAmount, Transform explosionTransform)
    {
        float timer = 0f;

        // The one-frame wait means damage starts on the frame after the particles are emitted.
        yield return null;
        while (timer < _explosionDuration)
        {
            // When the round ends, the explosion deals no further damage.
            if (!LevelManager.Instance.RoundInProgress)
            {
                yield break;
            }
            
            // The check repeats on every frame of the duration, so a player who walks in
            // mid-explosion is also hit. With the defaults the window is 0.5 seconds within 1.5
            // units.
            foreach (var playerCollider in Physics2D.OverlapCircleAll(explosionPosition, _explosionRadius, _playerLayer))
            {
                // Trigger colliders are skipped, so only a player's solid collider counts.
                if (playerCollider.isTrigger)
                {
                    continue;
                }
                
                // Invincible players and players in a fully charged dash take no damage. Knockback
                // is worked out from the explosion transform using the default explosion force.
                if (playerCollider.TryGetComponent(out PlayerHealth playerHealth) &&
                    !playerHealth.IsInvincible &&
                    !playerHealth.PlayerMovement.IsFullyChargedDash)
                {
                    playerHealth.gameObject.ApplyKnockbackHelper(explosionTransform, true, playerHealth.IsInvincible, DamageSourceKnockbackDirection.PositionCalculation, Globals.DefaultExplosionKnockbackForce);
                    playerHealth.TakeDamage(damageAmount, null, false);
                }
            }

            timer += Time.deltaTime;

            yield return null;
        }
    }
    
    private void OnDrawGizmosSelected()
    {
        if (_explosionRadius > 0)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _explosionRadius);
        }
    }
}
