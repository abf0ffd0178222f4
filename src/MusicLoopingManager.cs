/*
 * A persistent singleton that moves background music between at least two IntroloopPlayer slots,
 * so the old track fades out as the new one fades in. LevelManager region changes map to a
 * MusicName, whose integer value indexes an array of addressable audio references. Each switch
 * runs as a coroutine: it waits for any earlier switch, loads the audio if needed, swaps slots,
 * then releases the earlier load handle after the fade. _musicChangeInProgress makes these
 * coroutines run one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using E7.Introloop;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


public class MusicLoopingManager : MonoBehaviour
{
    public static MusicLoopingManager Instance;

    [System.Serializable]
    private class ActiveMusicPlayers
    {
        [System.NonSerialized]
        public MusicName MusicCurrentlyLoaded;

        [SerializeField]
        private IntroloopPlayer _musicSourceIntroloopPlayer; 
        public IntroloopPlayer MusicSourceIntroloopPlayer => _musicSourceIntroloopPlayer;
    }
    [SerializeField]
    private AssetReference[] _introloopMusicFileReferences;

    /// <summary>
    /// Index of the slot now playing; each switch moves it on by one and wraps to 0.
    /// </summary>
    private int _activeMusicIndexCurrentlyPlaying;
    [SerializeField]
    private ActiveMusicPlayers[] _activeMusicPlayers = new ActiveMusicPlayers[2];
    private AsyncOperationHandle LoadMusicAsyncHandler;
    private bool _musicChangeInProgress;

    private MusicName SongCurrentlyPlaying => _activeMusicPlayers[_activeMusicIndexCurrentlyPlaying].MusicCurrentlyLoaded;
    

    private void Awake()
    {
        // Called before the duplicate check, so the surviving instance persists across scene
        // loads.
        DontDestroyOnLoad(gameObject);

        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        LevelManager.OnPlanetRegionChanged += PlayMusicBasedOnPlanetRegion;
    }

    private void OnDestroy()
    {
        LevelManager.OnPlanetRegionChanged -= PlayMusicBasedOnPlanetRegion;
    }

    private void OnValidate()
    {
        // A transition needs a second slot to fade into, so the editor grows the array to 2.
        if (_activeMusicPlayers.Length <= 1)
        {
            System.Array.Resize(ref _activeMusicPlayers, 2);
            Debug.LogWarning("MUST have at least 2 active music players for music manager to work properly with transitions.");
        }
    }

    private void PlayMusicBasedOnPlanetRegion(PlanetRegionName newPlanetRegion, bool isGameStart)
    {
        // Regions not listed fall back to the space track.
        MusicName regionMusic = newPlanetRegion switch
        {
            PlanetRegionName.Space => MusicName.P0_Space,
            PlanetRegionName.Tundra => MusicName.P1_Tundra,
            PlanetRegionName.Factory => MusicName.P2_Factory,
            PlanetRegionName.Lava => MusicName.P3_Lava,
            PlanetRegionName.Spider => MusicName.P4_Spider,
            PlanetRegionName.Bouncy => MusicName.P5_Bouncy,
            _ => MusicName.P0_Space,
        };
        
        PlayMusicBasedOnEnum(regionMusic);
    }

    /// <summary>
    /// Returns at once; the change happens over later frames in the coroutine.
    /// </summary>
    public void PlayMusicBasedOnEnum(MusicName newMusicEnum, float smoothTransitionTime = 0.1f)
    {
        StartCoroutine(PlayMusicBasedOnEnumCoroutine(newMusicEnum, smoothTransitionTime));
    }
    
    private IEnumerator PlayMusicBasedOnEnumCoroutine(MusicName newMusicEnum, float smoothTransitionTime)
    {
        // A change still loading or fading finishes first, so two changes never share the load
        // handle or the next player.
        while (_musicChangeInProgress)
        {
            yield return null;
        }

        // check that the introloop audio file reference exists and that the index is within bounds
        if (newMusicEnum == MusicName.None
            || (int)newMusicEnum >= _introloopMusicFileReferences.Length
            || _introloopMusicFileReferences[(int)newMusicEnum] == null)
        {
            Debug.LogError($"unable to play music with name {newMusicEnum}. Possible that index in the introlop file references array is empty or the array isn't long enough");
            yield break;
        }
        

        // Asking for the song already in the current slot does nothing, so repeated region events
        // do not restart it.
        if (SongCurrentlyPlaying == newMusicEnum)
        {
            yield break;
        }
        
        _musicChangeInProgress = true;
        // Example: with 2 slots, slot 0 moves to 1 and slot 1 wraps to 0.
        var newMusicIndexCurrentlyPlaying = _activeMusicIndexCurrentlyPlaying + 1 >= _activeMusicPlayers.Length ? 0 : _activeMusicIndexCurrentlyPlaying + 1;
        
        // The handle from the previous load holds the song now playing; it is released once that
        // song has faded out.
        AsyncOperationHandle previousLoad = LoadMusicAsyncHandler;
        
        IntroloopAudio outputAudioFile;
        // If the reference already holds a loaded IntroloopAudio, it is used directly and
        // LoadMusicAsyncHandler keeps its earlier value.
        if (_introloopMusicFileReferences[(int)newMusicEnum].IsDone && _introloopMusicFileReferences[(int)newMusicEnum].Asset as IntroloopAudio != null)
        {
            outputAudioFile = _introloopMusicFileReferences[(int)newMusicEnum].Asset as IntroloopAudio;
            
            Debug.Log("since music already laoded, just apply the asset");
            Debug.Log(outputAudioFile);
        }
        else
        {
            LoadMusicAsyncHandler = _introloopMusicFileReferences[(int)newMusicEnum].LoadAssetAsync<IntroloopAudio>();
            // Yields until the addressable load finishes.
            yield return LoadMusicAsyncHandler;

            outputAudioFile = LoadMusicAsyncHandler.Result as IntroloopAudio;
        }

        _activeMusicPlayers[newMusicIndexCurrentlyPlaying].MusicCurrentlyLoaded = newMusicEnum;
        _activeMusicPlayers[newMusicIndexCurrentlyPlaying].MusicSourceIntroloopPlayer.DefaultIntroloopAudio = outputAudioFile;
        
        // Both calls use the same fade time, which gives a crossfade between the two slots.
        _activeMusicPlayers[_activeMusicIndexCurrentlyPlaying].MusicSourceIntroloopPlayer.Stop(smoothTransitionTime);
        _activeMusicPlayers[newMusicIndexCurrentlyPlaying].MusicSourceIntroloopPlayer.Play(smoothTransitionTime, 0f);

        _activeMusicIndexCurrentlyPlaying = newMusicIndexCurrentlyPlaying;

        if (previousLoad.IsValid())
        {
            // Waits in real time, so the release comes after the fade even when the game's time
            // scale has been changed.
            yield return new WaitForSecondsRealtime(smoothTransitionTime);
            Addressables.Release(previousLoad);
        }
        _musicChangeInProgress = false;
    }
}
