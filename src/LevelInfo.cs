/*
 * Serializable per-level entry exposing its inspector-set win condition as read-only.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelInfo
{
    [SerializeField]
    private LevelWinCondition _levelWinCondition;

    public LevelWinCondition LevelWinCondition => _levelWinCondition;
}
