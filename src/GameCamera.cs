using UnityEngine;

public class GameCamera : MonoBehaviour
{
    private static GameCamera _instance;
    public static GameCamera Instance => _instance;

    [Header("Default Settings")]
    [SerializeField] private Vector2 _defaultPosition = new Vector3(0f, 0f);
    [SerializeField] private float _defaultOrthographicSize = 12f;

    private Camera _camera;

    public Camera Camera => _camera;

    private void Awake()
    {
        // The instance != this check adds nothing here; only _instance == null decides. The first
        // camera persists across scenes and later ones destroy themselves.
        if (_instance == null && _instance != this)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            
            _camera = GetComponent<Camera>();
            // _camera is assigned just before this call, because ApplyCameraSettings returns early
            // while it is null.
            ApplyCameraSettings(_defaultPosition, _defaultOrthographicSize, false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Applies the specified position and orthographic size to the camera.
    /// The Z position is automatically set to -10 to maintain proper 2D camera settings.
    /// </summary>
    /// <param name="position">The world position to set for the camera</param>
    /// <param name="orthographicSize">The orthographic size (zoom level) to set for the camera</param>
    /// <param name="useDefaultCameraSettings">Whether to use the default camera settings</param>
    public void ApplyCameraSettings(Vector3 position, float orthographicSize, bool useDefaultCameraSettings = false)
    {
        // This returns early on instances destroyed in Awake, and when the object has no Camera
        // component.
        if (_camera == null)
        {
            return;
        }

        // Set camera position with correct Z coordinate for 2D camera
        _camera.transform.position = new Vector3(useDefaultCameraSettings ? _defaultPosition.x : position.x
        ,  useDefaultCameraSettings ? _defaultPosition.y : position.y, -10f);

        // Set orthographic size for zoom
        _camera.orthographicSize = useDefaultCameraSettings ? _defaultOrthographicSize : orthographicSize;
    }

    /// <summary>
    /// Resets the camera to default settings.
    /// </summary>
    public void ResetToDefaultSettings()
    {
        ApplyCameraSettings(_defaultPosition, _defaultOrthographicSize, false);
    }
}
