/*
 * Serializable circular-pattern settings that a multi-spawner hands to a spawner, adding to the
 * shared fire params a bullet count, its random plus-or-minus range and a pattern randomizing
 * flag.
 */
using UnityEngine;

[System.Serializable]
public class CircularExternalFireParams : ExternalFireParams
{
    [Header("Circular Params")]
    [SerializeField, Min(2)] private int _bulletCount = 6;
    [SerializeField, Min(0)] private int _randomizeBulletsPerBurstPlusOrMinusThisValue = 0;
    [SerializeField] private bool _randomizePattern = false;

    public int BulletCount => _bulletCount;
    public int RandomizeBulletsPerBurstPlusOrMinusThisValue => _randomizeBulletsPerBurstPlusOrMinusThisValue;
    public bool RandomizePattern => _randomizePattern;
}
