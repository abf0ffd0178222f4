using System.Collections;
using UnityEngine;

/// <summary>
/// An extension of the pool object class that persist throughout the entirety of bullet ring gameplay.
/// </summary>
public class PersistantObjectPool : ObjectPool
{
    [Header("Persistant Pool Values")]
    [SerializeField]
    private int _maxSizeBetweenRounds = 50; // How many objects should be reserved at the minimum in between rounds.
    
    #region Unity Methods

    private void Start()
    {
        // Trimming happens while the screen is fully faded, so no visible object is lost.
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += ReducePoolSizeToMax;
    }
    
    private void OnDestroy()
    {
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= ReducePoolSizeToMax;
    }
    
    #endregion Unity Methods
    
    #region Pool Size Related Methods

    /// <summary>
    /// Reduce the pool size to the max as we transition between rounds.
    /// </summary>
    private void ReducePoolSizeToMax()
    {
        // waiting until the next frame for the active set to trimmed of expiring objects.
        StartCoroutine(DelaySizeReduction());
    }
    
    private IEnumerator DelaySizeReduction()
    {
        // Waits one frame so objects returning at the end of the round are queued before trimming.
        yield return null;
        ResizePool(_maxSizeBetweenRounds);
    }
    
    #endregion Pool Size Related Methods
}
