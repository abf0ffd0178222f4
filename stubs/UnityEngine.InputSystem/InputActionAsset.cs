// Stand-in for UnityEngine.InputSystem.InputActionAsset and InputActionMap (Input System package): maps of actions found by "Name" or "Map/Name"; the host builds them with AddActionMap/AddAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();
        /// <summary>Unity's InputActionAsset.devices: null admits every device; a PlayerInput sets its paired devices here.</summary>
        [NonSerialized] internal List<InputDevice> deviceFilter;

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{this}'");

        /// <summary>"Map/Action" looks in that map; a bare name takes the first map (in order) that has it. Case-insensitive, as in Unity.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            string mapName = slash >= 0 ? actionNameOrId.Substring(0, slash) : null;
            string actionName = slash >= 0 ? actionNameOrId.Substring(slash + 1) : actionNameOrId;
            foreach (InputActionMap map in maps)
            {
                if (mapName != null && !string.Equals(map.name, mapName, StringComparison.OrdinalIgnoreCase)) continue;
                InputAction action = map.actions.Find(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
                if (action != null) return action;
            }
            if (throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return null;
        }

        internal InputActionMap FindActionMap(string nameOrId) => maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));

        /// <summary>A fresh copy with the same maps and actions, none enabled (as PlayerInput copies its actions per player).</summary>
        internal InputActionAsset Copy()
        {
            var copy = CreateInstance<InputActionAsset>();
            copy.name = name + "(Clone)";
            foreach (InputActionMap map in maps)
            {
                InputActionMap mapCopy = copy.AddActionMap(map.name);
                foreach (InputAction action in map.actions) mapCopy.AddAction(action.name, action.type);
            }
            return copy;
        }

        internal void Disable() { foreach (InputActionMap map in maps) map.Disable(); }
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> actions = new List<InputAction>();

        internal InputActionMap(string name, InputActionAsset asset) { this.name = name; this.asset = asset; }

        public string name { get; }
        internal InputActionAsset asset { get; }

        internal void Enable() { foreach (InputAction a in actions) a.Enable(); }
        internal void Disable() { foreach (InputAction a in actions) a.Disable(); }

        public override string ToString() => name;
    }

    /// <summary>Unity's setup calls, for the host that builds the game's input actions in code.</summary>
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset.FindActionMap(name) != null) throw new InvalidOperationException($"An action map called '{name}' already exists in the asset");
            var map = new InputActionMap(name, asset);
            asset.maps.Add(map);
            return map;
        }

        /// <summary>The action answers the device control of the same name (StandInInput presses controls by action name).</summary>
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default)
        {
            var action = new InputAction(name, type) { map = map };
            map.actions.Add(action);
            return action;
        }
    }
}
