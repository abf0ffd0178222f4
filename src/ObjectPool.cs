using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A generic object pool that stores a collection of objects that can be retrieved and returned.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    [SerializeField]
    private int _initialSize = 6; // Initial size of the pool, used to determine how many objects should be instantiated in advance.
    
    [SerializeField]
    private GameObject _prefab; // Prefab to be instantiated and stored in the pool, assigned in the inspector.
    
    private Queue<GameObject> _pool = new Queue<GameObject>(); // The queue that holds inactive objects, sorted by "first in, first out".
    
    private HashSet<GameObject> _activeSet = new HashSet<GameObject>(); // Set to hold active objects, order held doesn't matter.

    public int TotalActiveObjects => _activeSet.Count;

    #region Unity Methods

    /// <summary>
    /// Unity's Awake method, called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        // Pre-instantiate objects up to the initial size and add them to the pool.
        for (int i = 0; i < _initialSize; i++)
        {
            GameObject obj = Instantiate(_prefab, transform);
            InitializePoolableInterface(obj);
            obj.SetActive(false);
            _pool.Enqueue(obj);
        }
    }

    /// <summary>
    /// Unity's OnDestroy method, called when the MonoBehaviour is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        
    }

    #endregion Unity Methods

    #region Get/Return Methods

    /// <summary>
    /// Retrieves an object from the pool.
    /// If no inactive objects are available, a new one is instantiated.
    /// </summary>
    /// <returns>A GameObject from the pool.</returns>
    public GameObject GetObject(params object[] parameters)
    {
        GameObject obj;

        // Retrieve an object from the pool or instantiate a new one if the pool is empty.
        if (_pool.Count > 0)
        {
            obj = _pool.Dequeue();
        }
        else
        {
            // Objects created on an empty pool stay owned by the pool after return, so the pool
            // grows to its peak demand.
            obj = Instantiate(_prefab, transform);
            InitializePoolableInterface(obj);
        }

        // Configure the object with parameters if needed.
        obj.GetComponent<IPoolable>()?.Configure(parameters);

        // Configure runs before SetActive, so OnEnable on the object sees the configured values.
        obj.SetActive(true);

        _activeSet.Add(obj);

        return obj;
    }

    /// <summary>
    /// Returns an object back to the pool for future reuse.
    /// </summary>
    /// <param name="obj">The object to return to the pool.</param>
    public void ReturnObject(GameObject obj)
    {
        // Objects from another pool or ones already returned are ignored, so a double return never
        // queues an object twice.
        if (obj == null || !_activeSet.Contains(obj))
        {
            return;
        }

        // An object deactivated elsewhere stays in the active set and is not queued again.
        if(!obj.activeSelf)
        {
            return;
        }
        
        obj.SetActive(false);
        _activeSet.Remove(obj);
        _pool.Enqueue(obj);
    }
    
    private void InitializePoolableInterface(GameObject obj)
    {
        obj.GetComponent<IPoolable>()?.Initialize(this);
    }

    #endregion Get/Return Methods

    
    #region Resize Methods

    /// <summary>
    /// Resize the pool after initialization by updating how many objects should be held in reserve.
    /// The number isn't a hard cap, there is a chance more objects will exist in the scene when the number is exceeded
    /// </summary>
    /// <param name="targetSize">Size in number of objectsthat this pool should try to stay at </param>
    protected void ResizePool(int targetSize)
    {
        // keep destroying inactive objects while the pool exceeds the target size, but never go below the initial size
        while (_pool.Count + _activeSet.Count > targetSize && _pool.Count > _initialSize)
        {
            // Only queued inactive objects are destroyed; active ones are never removed, which
            // lets the total stay above the target.
            Destroy(_pool.Dequeue()); 
        }
    }

    #endregion Resize Methods

    
    #region Pausing
    
    /// <summary>
    /// Pause all active objects in the pool by calling their Pause method, if they implement IPausable.
    /// </summary>
    public void PauseAll()
    {
        foreach (var obj in _activeSet)
        {
            obj.GetComponent<IPausable>()?.Pause();
        }
    }

    /// <summary>
    /// Resume all active objects in the pool by calling their Resume method, if they implement IPausable.
    /// </summary>
    public void ResumeAll()
    {
        foreach (var obj in _activeSet)
        {
            obj.GetComponent<IPausable>()?.Resume();
        }
    }
    
    /// <summary>
    /// Iterates a copy because ReturnObject removes entries from the active set.
    /// </summary>
    public void ForceReturnAllObjects()
    {
        // Create a copy of the active set to safely modify it while iterating
        List<GameObject> activeObjectsCopy = new List<GameObject>(_activeSet);

        foreach (var obj in activeObjectsCopy)
        {
            if (obj != null && obj.activeSelf)
            {
                ReturnObject(obj);
            }
        }
    }
    
    #endregion Pausing
}
