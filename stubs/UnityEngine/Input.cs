// Stand-in for UnityEngine.Input and KeyCode (Unity's old input manager): a button or key is down in the frame a stand-in device pressed it.
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum KeyCode { Return = 13, KeypadEnter = 271, JoystickButton0 = 330 }

    public static class Input
    {
        static bool DownThisFrame<T>(string control) where T : InputDevice =>
            InputSystem.InputSystem.ConnectedDevices.OfType<T>().Any(d => d.downFrames.TryGetValue(control, out int f) && f == Time.frameCount);

        /// <summary>"Submit" is down on any device.</summary>
        public static bool GetButtonDown(string buttonName) => DownThisFrame<InputDevice>(buttonName);

        /// <summary>Return and KeypadEnter are a keyboard's Submit; JoystickButton0 is a gamepad's.</summary>
        public static bool GetKeyDown(KeyCode key) => key == KeyCode.JoystickButton0 ? DownThisFrame<Gamepad>("Submit") : DownThisFrame<Keyboard>("Submit");
    }
}
