/*
 * Starts an endless hue shift on this object's material when it wakes and stops it when destroyed,
 * taking the material from a SpriteRenderer or, failing that, from a ParticleSystem's renderer.
 */
using UnityEngine;

public class EndlessHueShiftHelper : MonoBehaviour
{
  [SerializeField] private float saturationConstantValue = 1f;
  [SerializeField] private float brightnessConstantValue = 1f;
  [SerializeField] private float timeToLerp = 15f;
  private Material _targetMaterial;
  private Task _hueShiftEndlessTask;

  private void Awake()
  {
    if (this._targetMaterial == null)
    {
      var spriteRenderer = GetComponent<SpriteRenderer>();
      if (spriteRenderer != null)
      {
        // Renderer.material gives this renderer its own instance, so the shift does not change
        // other objects that share the asset.
        _targetMaterial = spriteRenderer.material;
      }
      else
      {
        var particleSystem = GetComponent<ParticleSystem>();
        if (particleSystem != null && particleSystem.TryGetComponent(out ParticleSystemRenderer particleSystemRenderer))
        {
          _targetMaterial = particleSystemRenderer.material;
        }
      }
    }
    
    if (this._targetMaterial != null)
    {
      // The task is passed by ref so the field holds it for OnDestroy to stop.
      this._targetMaterial.SetupTaskToEndlessLerpHueShiftAmount(ref _hueShiftEndlessTask, saturationConstantValue,
        brightnessConstantValue, timeToLerp);
    }
    else
    {
      Debug.LogError($"{nameof(EndlessHueShiftHelper)} on {gameObject.name} could not find a target material.");
    }
  }
  
  private void OnDestroy()
  {
    _hueShiftEndlessTask.StopTask();
  }
}
