// Stand-in only (no Unity counterpart): what the host program and tests do with the stand-in devices; each change is applied at the next frame start, in call order.

namespace UnityEngine.InputSystem
{
    public static class StandInInput
    {
        /// <summary>Presses, then releases once this many unscaled seconds have passed (never in the frame of the press).</summary>
        public static void Hold(InputDevice device, string control, float seconds) => Enqueue(device, control, new Vector2(1f, 0f), Mathf.Max(0f, seconds));

        /// <summary>Pressed for one frame.</summary>
        public static void Tap(InputDevice device, string control) => Hold(device, control, 0f);

        /// <summary>Sets a stick (Vector2 control, e.g. "Navigate") until set again; Unity's stick deadzone (0.125..0.925) applies.</summary>
        public static void SetStick(InputDevice device, string control, Vector2 value)
        {
            float magnitude = value.magnitude;
            float scaled = magnitude < 0.125f ? 0f : magnitude > 0.925f ? 1f : (magnitude - 0.125f) / (0.925f - 0.125f);
            InputSystem.Enqueue(new InputSystem.QueuedEvent { Device = device, Control = control, Value = value.normalized * scaled });
        }

        /// <summary>Unplugs the device: its held controls release and onDeviceChange raises Disconnected. It stays paired to its player.</summary>
        public static void Disconnect(InputDevice device) => InputSystem.Enqueue(new InputSystem.QueuedEvent { Device = device, Change = InputDeviceChange.Disconnected });

        /// <summary>Plugs a disconnected device back in: onDeviceChange raises Reconnected.</summary>
        public static void Reconnect(InputDevice device) => InputSystem.Enqueue(new InputSystem.QueuedEvent { Device = device, Change = InputDeviceChange.Reconnected });

        static void Enqueue(InputDevice device, string control, Vector2 value, float releaseAfter) =>
            InputSystem.Enqueue(new InputSystem.QueuedEvent { Device = device, Control = control, Value = value, Button = true, ReleaseAfter = releaseAfter });
    }
}
