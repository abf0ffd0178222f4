// Stand-in for UnityEngine.InputSystem.InputDevice, Gamepad and Keyboard (Input System package): devices whose named controls StandInInput presses and moves.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        /// <summary>Control values by name; a control is named after the action it drives ("Submit", "Dash", "Navigate"...).</summary>
        internal readonly Dictionary<string, Vector2> controls = new Dictionary<string, Vector2>(System.StringComparer.OrdinalIgnoreCase);
        internal bool added;
        /// <summary>The frame each control last went down, for the legacy Input calls.</summary>
        internal readonly Dictionary<string, int> downFrames = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);

        public int deviceId { get; internal set; }
        public string name { get; internal set; }
        public string displayName { get; internal set; }

        internal Vector2 ReadControl(string control) => controls.TryGetValue(control, out Vector2 v) ? v : Vector2.zero;

        public override string ToString() => name;
    }

    public class Gamepad : InputDevice { }

    public class Keyboard : InputDevice { }
}
