// Stand-in for UnityEngine.InputSystem.PlayerInputManager (Input System package): joins a player when a device no player owns presses a button while joining is enabled.
using System;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Unity's manager can also join players through a join action or JoinPlayer calls, and it
    /// offers split-screen. This stub joins only through UnpairedDeviceUsed.
    /// </summary>
    public class PlayerInputManager : MonoBehaviour
    {
        internal static PlayerInputManager s_Instance;

        [SerializeField] GameObject m_PlayerPrefab;
        /// <summary>-1: no limit (Unity's default).</summary>
        [SerializeField] int m_MaxPlayerCount = -1;
        /// <summary>Unity's "Joining Enabled By Default".</summary>
        [SerializeField] bool m_AllowJoining = true;

        [field: NonSerialized] public event Action<PlayerInput> onPlayerJoined;
        [field: NonSerialized] public event Action<PlayerInput> onPlayerLeft;

        public static PlayerInputManager instance => s_Instance;

        public int playerCount => PlayerInput.s_AllActivePlayers.Count;
        public bool joiningEnabled => m_AllowJoining;

        public void EnableJoining() => m_AllowJoining = true;
        public void DisableJoining() => m_AllowJoining = false;

        void OnEnable()
        {
            if (s_Instance == null) s_Instance = this;
            else Debug.LogWarning("Multiple PlayerInputManagers in the game. There should only be one PlayerInputManager");
        }

        void OnDisable()
        {
            if (s_Instance == this) s_Instance = null;
        }

        /// <summary>A button press on any device; joins a player if no active player owns the device.</summary>
        internal void UnpairedDeviceUsed(InputDevice device)
        {
            if (!m_AllowJoining || !isActiveAndEnabled) return;
            if (PlayerInput.s_AllActivePlayers.Exists(p => p.HasDevice(device))) return;
            if (m_MaxPlayerCount >= 0 && playerCount >= m_MaxPlayerCount) return;
            if (m_PlayerPrefab == null)
            {
                Debug.LogError("PlayerInputManager has no player prefab to join a player with");
                return;
            }

            PlayerInput.s_InitPlayerIndex = PlayerInput.LowestFreeIndex();
            PlayerInput.s_InitPairWithDevice = device;
            GameObject player;
            try { player = Instantiate(m_PlayerPrefab); }
            finally { PlayerInput.s_InitPlayerIndex = -1; PlayerInput.s_InitPairWithDevice = null; }

            PlayerInput playerInput = player.GetComponentInChildren<PlayerInput>();
            if (playerInput == null)
            {
                Debug.LogError("The player prefab of PlayerInputManager has no PlayerInput component");
                Destroy(player);
                return;
            }
            playerInput.MarkJoined();
            NotifyPlayerJoined(playerInput);
        }

        /// <summary>
        /// Unity raises these C# events only when its notification behaviour is set to invoke C#
        /// events. Here they are always raised.
        /// </summary>
        void NotifyPlayerJoined(PlayerInput player) => Raise(onPlayerJoined, player);
        internal void NotifyPlayerLeft(PlayerInput player) => Raise(onPlayerLeft, player);

        static void Raise(Action<PlayerInput> callbacks, PlayerInput player)
        {
            if (callbacks == null) return;
            foreach (Action<PlayerInput> callback in callbacks.GetInvocationList())
            {
                try { callback(player); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
