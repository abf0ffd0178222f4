// Stand-in for UnityEngine.InputSystem.PlayerInput (Input System package): one player's copy of the actions, seeing only the devices paired to it.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Unlike Unity's PlayerInput, this one sends no action messages or events and never switches
    /// control schemes, so scripts read the copied actions themselves.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        internal static readonly List<PlayerInput> s_AllActivePlayers = new List<PlayerInput>();
        /// <summary>Set by PlayerInputManager around Instantiate, as Unity's PlayerInput.Instantiate does.</summary>
        internal static InputDevice s_InitPairWithDevice;
        internal static int s_InitPlayerIndex = -1;

        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_DefaultActionMap;
        [SerializeField] InputSystemUIInputModule m_UIInputModule;

        [NonSerialized] bool m_ActionsInitialized;
        [NonSerialized] int m_PlayerIndex = -1;
        [NonSerialized] List<InputDevice> m_PairedDevices = new List<InputDevice>();
        [NonSerialized] InputActionMap m_CurrentActionMap;
        [NonSerialized] bool m_Joined;

        /// <summary>This player's own copy of the asset once it is enabled (Unity copies the asset per player).</summary>
        public InputActionAsset actions
        {
            get
            {
                if (!m_ActionsInitialized && gameObject.activeInHierarchy) InitializeActions();
                return m_Actions;
            }
            set
            {
                if (m_ActionsInitialized) { m_Actions.Disable(); m_ActionsInitialized = false; m_CurrentActionMap = null; }
                m_Actions = value;
                if (isActiveAndEnabled && awoken) { InitializeActions(); ActivateInput(); }
            }
        }

        /// <summary>The map ActivateInput enables.</summary>
        public string defaultActionMap { get => m_DefaultActionMap; set => m_DefaultActionMap = value; }

        public InputSystemUIInputModule uiInputModule
        {
            get => m_UIInputModule;
            set
            {
                m_UIInputModule = value;
                if (m_ActionsInitialized && value != null) value.actionsAsset = m_Actions;
            }
        }

        public int playerIndex => m_PlayerIndex;
        public IReadOnlyList<InputDevice> devices => m_PairedDevices;
        public InputUser user => new InputUser(this);

        /// <summary>The control scheme of the paired device: "Keyboard&amp;Mouse" for a keyboard, else "Gamepad" (Unity's default scheme names).</summary>
        public string currentControlScheme => m_PairedDevices.Count == 0 ? null : m_PairedDevices[0] is Keyboard ? "Keyboard&Mouse" : "Gamepad";

        public void DeactivateInput()
        {
            m_CurrentActionMap?.Disable();
        }

        /// <summary>
        /// Public in Unity; here only OnEnable and the actions setter call it, so input that
        /// DeactivateInput turned off stays off until one of them runs again.
        /// </summary>
        void ActivateInput()
        {
            if (m_Actions == null) return;
            if (m_CurrentActionMap == null && !string.IsNullOrEmpty(m_DefaultActionMap))
                m_CurrentActionMap = m_Actions.FindActionMap(m_DefaultActionMap);
            m_CurrentActionMap?.Enable();
        }

        void InitializeActions()
        {
            if (m_ActionsInitialized || m_Actions == null) return;
            m_Actions = m_Actions.Copy();
            m_Actions.deviceFilter = m_PairedDevices;
            m_ActionsInitialized = true;
            if (m_UIInputModule != null) m_UIInputModule.actionsAsset = m_Actions;
        }

        internal void UnpairDevices() => m_PairedDevices.Clear();

        internal bool HasDevice(InputDevice device) => m_PairedDevices.Contains(device);

        void OnEnable()
        {
            if (m_PlayerIndex < 0)
            {
                m_PlayerIndex = s_InitPlayerIndex >= 0 ? s_InitPlayerIndex : LowestFreeIndex();
                if (s_InitPairWithDevice != null) m_PairedDevices.Add(s_InitPairWithDevice);
                s_InitPlayerIndex = -1;
                s_InitPairWithDevice = null;
            }
            s_AllActivePlayers.Add(this);
            s_AllActivePlayers.Sort((a, b) => a.m_PlayerIndex.CompareTo(b.m_PlayerIndex));
            InitializeActions();
            ActivateInput();
        }

        void OnDisable()
        {
            s_AllActivePlayers.Remove(this);
            DeactivateInput();
            if (m_Joined) PlayerInputManager.s_Instance?.NotifyPlayerLeft(this);
        }

        void OnDestroy()
        {
            if (m_ActionsInitialized) m_Actions.Disable();
        }

        internal void MarkJoined() => m_Joined = true;

        internal static int LowestFreeIndex()
        {
            int index = 0;
            while (s_AllActivePlayers.Exists(p => p.m_PlayerIndex == index)) index++;
            return index;
        }
    }
}
