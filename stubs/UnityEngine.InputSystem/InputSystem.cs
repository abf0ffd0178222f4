// Stand-in for UnityEngine.InputSystem.InputSystem (Input System package): the device list, onDeviceChange, and the input update that delivers queued device changes to enabled actions at frame start.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected }

    public static class InputSystem
    {
        /// <summary>One queued device change; StandInInput fills the queue, the input update applies it.</summary>
        internal sealed class QueuedEvent
        {
            public InputDevice Device; public string Control; public Vector2 Value; public bool Button;
            public InputDeviceChange? Change;
            public float Due; public int NotBeforeFrame;
            public float ReleaseAfter = -1f;
        }

        static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        static readonly List<QueuedEvent> s_Queue = new List<QueuedEvent>();
        internal static readonly List<InputAction> EnabledActions = new List<InputAction>();
        internal static readonly List<InputAction> InitialStateChecks = new List<InputAction>();
        static int s_NextDeviceId = 1;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        static InputSystem()
        {
            Engine.FrameStarted += Update;
            Engine.ResetHooks += Reset;
        }

        static void Reset()
        {
            s_Devices.Clear();
            s_Queue.Clear();
            EnabledActions.Clear();
            InitialStateChecks.Clear();
            s_NextDeviceId = 1;
            onDeviceChange = null;
            PlayerInput.s_AllActivePlayers.Clear();
            PlayerInputManager.s_Instance = null;
            Engine.FrameStarted -= Update;
            Engine.FrameStarted += Update;
        }

        /// <summary>
        /// The new() constraint is extra here: Unity's AddDevice builds the device from its
        /// registered layout rather than with a parameterless constructor.
        /// </summary>
        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            device.displayName = name ?? typeof(TDevice).Name;
            string unique = device.displayName;
            for (int i = 1; s_Devices.Exists(d => d.name == unique); i++) unique = device.displayName + i;
            device.name = unique;
            device.deviceId = s_NextDeviceId++;
            device.added = true;
            s_Devices.Add(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        internal static IReadOnlyList<InputDevice> ConnectedDevices => s_Devices;

        internal static void Enqueue(QueuedEvent e)
        {
            e.Due = Time.unscaledTime;
            s_Queue.Add(e);
        }

        /// <summary>The input update, at frame start before any Update (Unity processes input events there).</summary>
        static void Update()
        {
            foreach (InputAction action in InitialStateChecks.ToArray())
                if (action.enabled) action.ControlChanged();
            InitialStateChecks.Clear();

            var batch = s_Queue.FindAll(e => e.Due <= Time.unscaledTime && e.NotBeforeFrame <= Time.frameCount);
            s_Queue.RemoveAll(batch.Contains);
            foreach (QueuedEvent e in batch)
            {
                if (e.Change.HasValue) ApplyChange(e.Device, e.Change.Value);
                else ApplyControl(e);
            }
        }

        static void ApplyChange(InputDevice device, InputDeviceChange change)
        {
            if (change == InputDeviceChange.Reconnected)
            {
                if (s_Devices.Contains(device) || !device.added) return;
                s_Devices.Add(device);
            }
            else
            {
                if (!s_Devices.Contains(device)) return;
                // A device that goes away reads as released: its held controls cancel their actions.
                foreach (string control in new List<string>(device.controls.Keys))
                    SetControl(device, control, Vector2.zero);
                s_Devices.Remove(device);
                if (change == InputDeviceChange.Removed) device.added = false;
            }
            onDeviceChange?.Invoke(device, change);
        }

        static void ApplyControl(QueuedEvent e)
        {
            if (!s_Devices.Contains(e.Device)) return;
            bool wasPressed = e.Device.ReadControl(e.Control).magnitude >= InputAction.PressPoint;
            SetControl(e.Device, e.Control, e.Value);
            bool pressed = e.Value.magnitude >= InputAction.PressPoint;
            if (e.Button && pressed && !wasPressed) PlayerInputManager.s_Instance?.UnpairedDeviceUsed(e.Device);
            if (e.ReleaseAfter >= 0f)
                s_Queue.Add(new QueuedEvent { Device = e.Device, Control = e.Control, Value = Vector2.zero, Button = true, Due = Time.unscaledTime + e.ReleaseAfter, NotBeforeFrame = Time.frameCount + 1 });
        }

        static void SetControl(InputDevice device, string control, Vector2 value)
        {
            if (device.ReadControl(control) == value) return;
            if (value.magnitude >= InputAction.PressPoint && device.ReadControl(control).magnitude < InputAction.PressPoint) device.downFrames[control] = Time.frameCount;
            device.controls[control] = value;
            foreach (InputAction action in EnabledActions.ToArray())
                if (action.enabled && string.Equals(action.name, control, StringComparison.OrdinalIgnoreCase) && action.Admits(device))
                    action.ControlChanged();
        }
    }
}
