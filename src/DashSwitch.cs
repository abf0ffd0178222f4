/*
 * A toggle that flips its on/off state when an object carrying PlayerMovement touches it during a
 * fully charged dash, through either trigger or solid collision, on enter or stay. Each hit plays
 * a sound, starts a 1.1 second cooldown that makes further contacts be ignored, flips the state
 * and refreshes the Animator. A subclass can keep the state fixed by overriding
 * ToggleIsOnStateOnHit, and then a hit only fires the "reanimate" trigger. Subclasses can also set
 * the state through the protected helpers, with no sound.
 */
using System.Collections;
using Mole.AudioManagement;
using UnityEngine;

public class DashSwitch : MonoBehaviour
{
  [SerializeField]
  private bool _defaultIsOn;
  [SerializeField]
  private SoundType _soundToPlay = SoundType.SqueezeHit;
  
  private bool _isOn;
  private SpriteRenderer _spriteRenderer;
  private Animator _animator;
  private Task _cooldownTask;
  
  protected bool IsOn => _isOn;
  protected virtual bool ToggleIsOnStateOnHit => true;

  protected virtual void Awake()
  {
    _spriteRenderer = GetComponent<SpriteRenderer>();
    _animator = GetComponent<Animator>();
    // Stored inverted because Start calls ToggleSwitch(true), which flips it once more: with
    // _defaultIsOn true, Awake sets false and Start restores true while pushing it to the
    // Animator.
    _isOn = ToggleIsOnStateOnHit ? !_defaultIsOn : _defaultIsOn;
  }

  private void Start()
  {
    ToggleSwitch(true);
  }
  
  private void OnTriggerEnter2D(Collider2D collider)
  {
    SharedCollisionTriggerLogic(collider);
  }
  
  private void OnTriggerStay2D(Collider2D collider)
  {
    // The stay callbacks let a player who is still in contact and still fully charged toggle it
    // again as soon as the cooldown ends.
    SharedCollisionTriggerLogic(collider);
  }

  private void OnCollisionEnter2D(Collision2D collision)
  {
    SharedCollisionTriggerLogic(collision.collider);
  }
  
  private void OnCollisionStay2D(Collision2D collision)
  {
    SharedCollisionTriggerLogic(collision.collider);
  }

  private void SharedCollisionTriggerLogic(Collider2D collider)
  {
    // The running cooldown task is what blocks repeated hits; CooldownProcessor itself only waits.
    if (_cooldownTask.IsTaskRunning()) 
    {
      Debug.Log($"On off dash switch collided but still cooling down: {this}");
      return;
    }
    
    var playerMovement = collider.GetComponent<PlayerMovement>();
    if (playerMovement != null && playerMovement.IsFullyChargedDash)
    {
      ToggleSwitch(false);
      playerMovement.DashSwitchToggled();
    }
  }

  protected virtual void ToggleSwitch(bool initialize)
  {
    if (!initialize)
    {
      SoundManager.PlaySound(_soundToPlay, 1);
      _cooldownTask = new Task(CooldownProcessor(), true);
    }
    else if (!ToggleIsOnStateOnHit)
    {
      _animator.SetBool("isOn", _isOn);
      return;
    }

    if (ToggleIsOnStateOnHit)
    {
      _isOn = !_isOn;
    }

    UpdateSwitchVisuals();
  }

  protected void ToggleSwitchOnOffViaAnotherSwitch(bool turnOn)
  {
    // When this passes, turnOn differs from _isOn, so flipping sets _isOn to turnOn; restarting
    // the cooldown also blocks player hits for 1.1 seconds.
    if (turnOn == _isOn)
      return;

    _cooldownTask.StopTask();
    _cooldownTask = new Task(CooldownProcessor(), true);
    _animator.SetBool("isOn", turnOn);
    _isOn = !_isOn;
  }

  protected virtual void UpdateSwitchVisuals()
  {
    if (ToggleIsOnStateOnHit)
    {
      _animator.SetBool("isOn", _isOn);
    }
    else
    {
      _animator.SetTrigger("reanimate");
    }
  }

  /// <summary>
  /// Sets the state and the Animator directly, with no cooldown, sound or toggle-mode check.
  /// </summary>
  protected void ForceIsOnStateChange(bool isOn)
  {
    _isOn = isOn;
    _animator.SetBool("isOn", _isOn);
  }
  
  protected void UpdateSpriteColor(Color newColor)
  {
    _spriteRenderer.color = newColor;
  }

  private IEnumerator CooldownProcessor()
  {
    yield return new WaitForSeconds(1.1f);
  }
}
