// Stand-in for UnityEngine.InputSystem.InputAction (Input System package): performed/canceled from the named control of the devices its asset admits, ReadValue, IsPressed.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public sealed class InputAction
    {
        internal const float PressPoint = 0.5f;
        enum Phase { Waiting, Performed }

        readonly string m_Name;
        readonly InputActionType m_Type;
        internal InputActionType type => m_Type;
        Phase m_Phase;
        Vector2 m_Value;
        int m_PerformedFrame = -1;

        internal InputActionMap map;

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal InputAction(string name, InputActionType type) { m_Name = name; m_Type = type; }

        public string name => m_Name;
        public bool enabled { get; private set; }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            m_Phase = Phase.Waiting;
            m_Value = Vector2.zero;
            InputSystem.EnabledActions.Add(this);
            // Unity's initial state check: a Value action already actuated when enabled reports it on the next input update.
            if (m_Type == InputActionType.Value) InputSystem.InitialStateChecks.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            bool inProgress = m_Phase != Phase.Waiting;
            enabled = false;
            m_Phase = Phase.Waiting;
            m_Value = Vector2.zero;
            InputSystem.EnabledActions.Remove(this);
            if (inProgress) Raise(canceled);
        }

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(enabled ? m_Value : Vector2.zero);

        public bool IsPressed() => enabled && m_Value.magnitude >= PressPoint;

        /// <summary>Used by the UI input module, as Unity's module reads submit and cancel.</summary>
        internal bool WasPerformedThisFrame() => enabled && m_PerformedFrame == Time.frameCount;

        internal bool Admits(InputDevice device)
        {
            List<InputDevice> devices = map?.asset?.deviceFilter;
            return devices == null || devices.Contains(device);
        }

        /// <summary>The strongest actuation of this action's control among the connected devices it admits (Unity's conflict resolution).</summary>
        Vector2 Evaluate()
        {
            Vector2 best = Vector2.zero;
            foreach (InputDevice device in InputSystem.ConnectedDevices)
            {
                if (!Admits(device)) continue;
                Vector2 v = device.ReadControl(m_Name);
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }

        internal void ControlChanged()
        {
            Vector2 old = m_Value;
            m_Value = Evaluate();
            if (m_Value == old) return;
            bool actuated = m_Value != Vector2.zero;
            switch (m_Type)
            {
                case InputActionType.PassThrough:
                    m_Phase = Phase.Performed;
                    Perform();
                    break;
                case InputActionType.Button:
                    bool pressed = m_Value.magnitude >= PressPoint, wasPressed = old.magnitude >= PressPoint;
                    if (pressed && !wasPressed)
                    {
                        m_Phase = Phase.Performed;
                        Perform();
                    }
                    else if (!actuated && m_Phase != Phase.Waiting) { m_Phase = Phase.Waiting; Raise(canceled); }
                    break;
                default:
                    if (actuated)
                    {
                        m_Phase = Phase.Performed;
                        Perform();
                    }
                    else if (m_Phase != Phase.Waiting) { m_Phase = Phase.Waiting; Raise(canceled); }
                    break;
            }
        }

        void Perform()
        {
            m_PerformedFrame = Time.frameCount;
            Raise(performed);
        }

        /// <summary>Unity catches and logs exceptions thrown by action callbacks.</summary>
        void Raise(Action<CallbackContext> callbacks)
        {
            if (callbacks == null) return;
            var context = new CallbackContext(m_Value);
            foreach (Action<CallbackContext> callback in callbacks.GetInvocationList())
            {
                try { callback(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static TValue Convert<TValue>(Vector2 value) where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)value;
            // Reading a float gives the vector's length here. Unity throws when the requested type
            // does not match the control's value type, so a float read from a two-axis control
            // fails there.
            if (typeof(TValue) == typeof(float)) return (TValue)(object)value.magnitude;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from an action (stand-in reads Vector2 and float)");
        }

        public override string ToString() => map != null ? map.name + "/" + m_Name : m_Name;

        public struct CallbackContext
        {
            readonly Vector2 m_Value;
            internal CallbackContext(Vector2 value) { m_Value = value; }

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value);
        }
    }
}
