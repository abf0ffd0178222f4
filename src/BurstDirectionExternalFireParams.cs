/*
 * Serializable burst settings that a multi-spawner hands to a burst spawner;
 * ExternalMultiSpawnerTriggeringPrepForFutureSpawn copies each read-only property below over the
 * spawner's own field of the same meaning before it fires.
 */
using UnityEngine;

[System.Serializable]
public class BurstDirectionExternalFireParams : ExternalFireParams
{
    [Header("Burst Direction Spawner Vars")]
    [SerializeField, Min(1)] private int _bulletsPerBurst = 5;
    [SerializeField, Range(0, 360)] private float _spreadAngle = 45f;
    /// <summary>
    /// The spawner adds a random whole number in the range minus this value to plus this value to
    /// the bullet count each burst; 0 turns that off.
    /// </summary>
    [SerializeField, Min(0)] private int _randomizeBulletsPerBurstPlusOrMinusThisValue = 0;
    [SerializeField, Range(0, 360)] private float _startingAngle;
    
    [Header("Randomize Direction")]
    [SerializeField] private bool _randomizeStartAngle;
    [SerializeField, Range(-360, 360)] private float _minRandomAngle;
    [SerializeField, Range(-360, 360)] private float _maxRandomAngle = 90;

    public int BulletsPerBurst => _bulletsPerBurst;
    public int RandomizeBulletsPerBurstPlusOrMinusThisValue => _randomizeBulletsPerBurstPlusOrMinusThisValue;
    public float SpreadAngle => _spreadAngle;
    public float StartingAngle => _startingAngle;
    public bool RandomizeStartAngle => _randomizeStartAngle;
    public float MinRandomAngle => _minRandomAngle;
    public float MaxRandomAngle => _maxRandomAngle;
}
