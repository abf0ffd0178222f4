/*
 * Shows or hides its GameObject on Awake according to DebugGlobals.IsDemo, with the flag choosing
 * which.
 */
using UnityEngine;

public class UseBasedOnDemoStatus : MonoBehaviour
{
  [SerializeField] private bool UseIfDemoElseDisable = true;
  
  private void Awake()
  {
    if (DebugGlobals.IsDemo)
      gameObject.SetActive(UseIfDemoElseDisable);
    else 
      gameObject.SetActive(!UseIfDemoElseDisable);
  }
}
