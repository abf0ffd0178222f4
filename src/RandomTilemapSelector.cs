/*
 * Keeps an inspector list of Tilemaps, strips null entries once in Start and returns a uniformly
 * chosen survivor on request.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class RandomTilemapSelector : MonoBehaviour
{
    [SerializeField] private Tilemap[] _tilemapOptions;

    private void Start()
    {
        int originalLength = _tilemapOptions.Length;
        // Filtering replaces the array with a new one, so the warning can report how many entries
        // were dropped.
        _tilemapOptions = _tilemapOptions.Where(t => t != null).ToArray();
        if (_tilemapOptions.Length != originalLength)
        {
            Debug.LogWarning($"{name}: Removed {originalLength - _tilemapOptions.Length} null Tilemap references from options.");
        }
        if (_tilemapOptions.Length == 0)
        {
            Debug.LogError($"{name}: No valid Tilemaps available in _tilemapOptions!");
        }
    }

    public Tilemap GetRandomTilemap()
    {
        if (_tilemapOptions == null || _tilemapOptions.Length == 0)
        {
            Debug.LogError($"{name}: Cannot select random Tilemap — options list is empty.");
            return null;
        }

        // The integer overload of Random.Range excludes its maximum, so the index runs from 0 to
        // Length minus 1.
        int randomIndex = Random.Range(0, _tilemapOptions.Length);
        return _tilemapOptions[randomIndex];
    }
}
