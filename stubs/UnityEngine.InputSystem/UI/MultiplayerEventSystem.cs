// Stand-in for UnityEngine.InputSystem.UI.MultiplayerEventSystem (Input System package): one player's event system with its own selection, bounded to playerRoot.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class MultiplayerEventSystem : EventSystem
    {
        [SerializeField] GameObject m_PlayerRoot;

        /// <summary>The root of this player's UI; navigation from inside it stays inside it (see Selectable.FindSelectable).</summary>
        public GameObject playerRoot { get => m_PlayerRoot; set => m_PlayerRoot = value; }

        /// <summary>The playerRoots of the enabled multiplayer event systems.</summary>
        internal static List<GameObject> ActivePlayerRoots()
        {
            var roots = new List<GameObject>();
            foreach (MultiplayerEventSystem system in Engine.Behaviours<MultiplayerEventSystem>())
                if (system.isActiveAndEnabled && system.m_PlayerRoot != null) roots.Add(system.m_PlayerRoot);
            return roots;
        }
    }
}
