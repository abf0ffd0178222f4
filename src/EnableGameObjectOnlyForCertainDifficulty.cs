/*
 * Turns its GameObject on or off once, in Awake, by comparing the game's difficulty multiplier
 * against an inspector threshold.
 */
using UnityEngine;

public class EnableGameObjectOnlyForCertainDifficulty : MonoBehaviour
{
    [SerializeField, Range(0.5f, 1.5f)] private float _difficulty;
    [SerializeField] private bool _enableIfGreaterOrEqualElseLessOrEqual = true; // Can enable if setting >= difficulty or <= difficulty
    private void Awake()
    {
        bool shouldEnable = GameManager.Instance.GameDifficultyMultiplier >= _difficulty;
        // With the flag cleared, the object stays active only when the multiplier is strictly
        // below the threshold: 1.0 against 1.2 gives false == false, so it is active.
        gameObject.SetActive(shouldEnable == _enableIfGreaterOrEqualElseLessOrEqual);
    }
}
