using System.Collections;
using UnityEngine;
using UnityEngine.Tilemaps;

// This class is used to control the co op rouge game
public class CoopRougeManager : MonoBehaviour
{
    /// <summary>
    /// Carries everything a listener needs to start the round: whether it is the first round in the
    /// scene, the tilemap picked, the win condition and the timer limit.
    /// </summary>
    public delegate void FinishedInitializingNextRound(bool firstRoundInNewScene, Tilemap newActiveTilemap, LevelWinCondition levelWinCondition, float maxTimerSecondsCurrentLevel);
    public static event FinishedInitializingNextRound OnFinishedInitializingNextRound;

    //private variables associated with the co op rouge game
    [SerializeField] RandomTilemapSelector _randomTilemapSelector;
    [SerializeField] NonPlayerHealth[] _finalRoundBossHealthSources;


    private void Awake()
    {
        // Add subscriptions
        LevelManager.OnTriggerCoopReadyToSetupNextRoundOnSamePlanet += NextRoundOnSamePlanetReadyToBeSetup;

        // Find the tilemap selector if none is assigned
        if (_randomTilemapSelector == null)
        {
            // If no selector is found here, SetupNextRound at the end of Awake will throw a
            // NullReferenceException when it calls GetRandomTilemap.
            _randomTilemapSelector = FindAnyObjectByType<RandomTilemapSelector>();
            if (_randomTilemapSelector == null) { Debug.LogError("No RandomTilemapSelector found in the current scene."); }
        }

        // Apply the level settings of the current scene
        LevelSettings levelSettings = FindAnyObjectByType<LevelSettings>();
        if (levelSettings != null)
        {
            levelSettings.ApplyLevelSettingsShared();
        }

        else { Debug.LogError("No LevelSettings found in the current scene."); }

        // Hide the final round bosses, then play the next round setup
        foreach (var item in _finalRoundBossHealthSources)
        {
            // Every entry must be assigned. A null element throws here, before the first round is
            // started.
            item.gameObject.SetActive(false);
        }
        // The first round starts from Awake. Listeners that subscribe to
        // OnFinishedInitializingNextRound later than this miss it.
        StartCoroutine(SetupNextRound(true));
    }

    private void OnDestroy()
    {
        // Remove subscriptions
        LevelManager.OnTriggerCoopReadyToSetupNextRoundOnSamePlanet -= NextRoundOnSamePlanetReadyToBeSetup;
    }

    // This Method is subscribed to the OnTriggerCoopReadyToSetupNextRoundOnSamePlanet event and is invoked when a new round is ready to be setup
    private void NextRoundOnSamePlanetReadyToBeSetup()
    {
        StartCoroutine(SetupNextRound(false));
    }

    private IEnumerator SetupNextRound(bool firstRoundInNewScene)
    {
        // The win condition and the 20-second limit are the same for every round.
        LevelWinCondition levelWinCondition = LevelWinCondition.EarnMostPointsTimed;
        float maxTimerSecondsCurrentLevel = 20f;


        // The final round of the planet brings the bosses.
        foreach (var item in _finalRoundBossHealthSources)
        {
            item.gameObject.SetActive(LevelManager.Instance.IsFinalCoopRoundOnPlanet);
        }

        // The event fires before the first yield, so listeners run in the same frame
        // StartCoroutine was called.
        OnFinishedInitializingNextRound?.Invoke(firstRoundInNewScene, _randomTilemapSelector.GetRandomTilemap(), levelWinCondition, maxTimerSecondsCurrentLevel);
        yield return null;
    }
}
