/*
 * Per-scene level configuration. ApplyLevelSettings first moves the camera and places the active
 * players at spawn points, then hands back the round targets through out parameters. Points-to-win
 * is scaled by the game difficulty multiplier between the inspector's minimum and maximum.
 * ApplyLevelSettingsShared does only the camera and spawn placement. OnValidate keeps exactly four
 * spawn points and keeps the points fields consistent.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Position is world XY; rotation is degrees about Z, applied through Quaternion.Euler.
/// </summary>
[System.Serializable]
public struct SpawnPoint
{
    public Vector2 position;
    public float rotation;

    public SpawnPoint(Vector2 pos, float rot)
    {
        position = pos;
        rotation = rot;
    }
}

public class LevelSettings : MonoBehaviour
{
    [Header("Camera Settings")]
    [SerializeField]
    private Vector2 _cameraPos = Vector2.zero;
    [SerializeField]
    private float _cameraOrthographicSize = 12f;
    [SerializeField]
    private bool _useDefaultCameraSettings = true;

    [Header("Win Conditions")]
    [SerializeField]
    private float _maxTimerSeconds = 60f;
    /// <summary>
    /// ApplyLevelSettings hands out this same array instance, so callers share it with this
    /// component.
    /// </summary>
    [SerializeField]
    private NonPlayerHealth[] _specificHealthSourcesToDefeatForRoundToEnd = new NonPlayerHealth[] { };

    [Header("Points For Winning")]
    [SerializeField, Min(1)]
    private int _pointsNeededToWin = 5;

    /// <summary>
    /// Min is the target the multiplier moves toward at harder difficulty, and max is the target at
    /// easier difficulty.
    /// </summary>
    [SerializeField, Min(1)]
    private int _minPointsAllowed = 3;

    [SerializeField, Min(1)]
    private int _maxPointsAllowed = 8;

    [SerializeField, Min(1)]
    private int _pointsLostIfDefeatedAndRevived = 1;

    [Header("Player Spawn Points")]
    [SerializeField]
    private List<SpawnPoint> _spawnPoints = new List<SpawnPoint>(4);

    public void ApplyLevelSettings(out int pointsNeededToWinCurrentLevel, out int pointsLostIfDefeatedAndRevivedCurrentLevel, out float maxTimerSecondsCurrentLevel, out NonPlayerHealth[] specificHealthSourcesToDefeatForRoundToEnd)
    {
        // Camera and spawn placement happen before any out value is computed.
        ApplyLevelSettingsShared();

        pointsNeededToWinCurrentLevel = GetAdjustedPointsToWin();

        pointsLostIfDefeatedAndRevivedCurrentLevel = _pointsLostIfDefeatedAndRevived;

        maxTimerSecondsCurrentLevel = _maxTimerSeconds;

        specificHealthSourcesToDefeatForRoundToEnd = _specificHealthSourcesToDefeatForRoundToEnd;
    }

    public void ApplyLevelSettingsShared()
    {
        ApplyCameraAndLightingSettings();

        ApplySpawnPoints();
    }

    private int GetAdjustedPointsToWin()
    {
        float difficultyMultiplier = GameManager.Instance.GameDifficultyMultiplier;

        // Approximately absorbs float noise, so a multiplier of 1 returns the configured value
        // unchanged.
        if (Mathf.Approximately(difficultyMultiplier, 1f))
        {
            return _pointsNeededToWin;
        }

        int pointsToWin;
        if (difficultyMultiplier > 1f)
        {
            // Example: multiplier 1.25 with 5 needed and min 3 gives t 0.5, then 4; anything at or
            // above 1.5 clamps to t 1 and returns min.
            float t = Mathf.InverseLerp(1f, 1.5f, difficultyMultiplier);
            pointsToWin = Mathf.RoundToInt(Mathf.Lerp(_pointsNeededToWin, _minPointsAllowed, t));
        }
        else
        {
            // Example: multiplier 0.8 with 5 needed and max 8 gives t 0.4, then 6.2, rounded to 6;
            // 0.5 or lower returns max.
            float t = Mathf.InverseLerp(1f, 0.5f, difficultyMultiplier);
            pointsToWin = Mathf.RoundToInt(Mathf.Lerp(_pointsNeededToWin, _maxPointsAllowed, t));
        }

        return pointsToWin;
    }

    private void ApplyCameraAndLightingSettings()
    {
        // A missing camera only logs a warning, so the level still loads with spawn placement.
        if (GameCamera.Instance != null)
        {
            GameCamera.Instance.ApplyCameraSettings(_cameraPos, _cameraOrthographicSize, _useDefaultCameraSettings);
        }
        else
        {
            Debug.LogWarning("GameCamera instance not found. Ensure the GameCamera singleton is active in the scene.");
        }
    }

    private void ApplySpawnPoints()
    {
        List<PlayerMovement> activePlayers = PlayerManager.Instance.ActivePlayerMovements;

        for (int i = 0; i < activePlayers.Count; i++)
        {
            // Players beyond the spawn list are placed at the origin with no rotation.
            if (i < _spawnPoints.Count)
            {
                activePlayers[i].transform.SetPositionAndRotation(_spawnPoints[i].position, Quaternion.Euler(0f, 0f, _spawnPoints[i].rotation));
            }
            else
            {
                Debug.LogWarning($"No spawn point defined for player {i}. Using default position.");
                activePlayers[i].transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            }

            // Recorded after the move so the stored spawn is the position just applied.
            activePlayers[i].SetCurrentLevelSpawnPointToCurrentPosition();
        }
    }

    private void OnValidate()
    {
        // Keeps exactly four entries; new ones sit at the origin with rotation 90.
        while (_spawnPoints.Count < 4)
        {
            _spawnPoints.Add(new SpawnPoint(Vector2.zero, 90f)); // Default spawn point
        }

        while (_spawnPoints.Count > 4)
        {
            _spawnPoints.RemoveAt(_spawnPoints.Count - 1); // Remove excess spawn points
        }

        // Keeps min ≤ pointsNeeded ≤ max so both lerp ranges start from the base value; e.g.
        // needed 10, max 8 becomes max 10.
        _minPointsAllowed = Mathf.Min(_minPointsAllowed, _pointsNeededToWin);
        _maxPointsAllowed = Mathf.Max(_maxPointsAllowed, _pointsNeededToWin);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        foreach (var spawnPoint in _spawnPoints)
        {
            Gizmos.DrawSphere(spawnPoint.position, 0.5f);
            Vector2 directionVector = ExtensionMethods.ConvertAngleDegreeFloatToVector2Direction(spawnPoint.rotation + 90f); // Adding 90 degrees for "up" default direction
            Gizmos.DrawLine(spawnPoint.position, spawnPoint.position + directionVector * 2f);
        }

        Gizmos.color = Color.blue; // Color to differentiate camera position
        Gizmos.DrawWireSphere(_cameraPos, 0.5f);
    }
}
