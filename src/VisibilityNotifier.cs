/*
 * Forwards Unity's OnBecameInvisible callback to whatever handler OnInvisible holds.
 */
using System;
using UnityEngine;

public class VisibilityNotifier : MonoBehaviour
{
  public Action OnInvisible;

  void OnBecameInvisible()
  {
    OnInvisible?.Invoke();
  }
}
