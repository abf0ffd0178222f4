// Stand-in for UnityEngine.InputSystem.UI.InputSystemUIInputModule (Input System package): turns its asset's UI/Navigate, UI/Submit and UI/Cancel into OnMove/OnSubmit/OnCancel on its EventSystem's selection.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// Unlike Unity's module, this one has no pointer, click, scroll or tracked-device input, and
    /// it finds its actions by fixed paths rather than through assignable action references.
    /// </summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        // The actions of Unity's default UI action map that this module drives.
        static readonly string[] s_ActionPaths = { "UI/Navigate", "UI/Submit", "UI/Cancel" };
        /// <summary>
        /// Unity exposes these as the settable moveRepeatDelay and moveRepeatRate properties, with
        /// these values as defaults. Here they are fixed.
        /// </summary>
        const float MoveRepeatDelay = 0.5f, MoveRepeatRate = 0.1f;

        [SerializeField] InputActionAsset m_ActionsAsset;

        [NonSerialized] int m_ConsecutiveMoveCount;
        [NonSerialized] MoveDirection m_LastMoveDirection = MoveDirection.None;
        [NonSerialized] float m_LastMoveTime;

        /// <summary>Setting it moves the module's enabled actions over to the new asset (PlayerInput gives the module its own copy).</summary>
        public InputActionAsset actionsAsset
        {
            get => m_ActionsAsset;
            set
            {
                if (value == m_ActionsAsset) return;
                bool live = awoken && isActiveAndEnabled;
                if (live) SetActionsEnabled(false);
                m_ActionsAsset = value;
                if (live) SetActionsEnabled(true);
            }
        }

        InputAction Action(int i) => m_ActionsAsset != null ? m_ActionsAsset.FindAction(s_ActionPaths[i]) : null;

        void SetActionsEnabled(bool enable)
        {
            for (int i = 0; i < s_ActionPaths.Length; i++)
            {
                InputAction action = Action(i);
                if (action == null) continue;
                if (enable) action.Enable(); else action.Disable();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetActionsEnabled(true);
        }

        protected override void OnDisable()
        {
            SetActionsEnabled(false);
            base.OnDisable();
        }

        /// <summary>Unity's EventSystem.Update runs its module: a MultiplayerEventSystem always, a plain one only while it is current.</summary>
        void Update()
        {
            EventSystem system = eventSystem;
            if (system == null || !system.isActiveAndEnabled) return;
            if (!(system is MultiplayerEventSystem) && EventSystem.current != system) return;
            ProcessNavigation(system);
        }

        void ProcessNavigation(EventSystem system)
        {
            InputAction move = Action(0), submit = Action(1), cancel = Action(2);
            Vector2 movement = move != null ? move.ReadValue<Vector2>() : Vector2.zero;
            bool usedSelectionChange = false;

            // Like Unity's MultiplayerEventSystem, a player's system navigates only inside its playerRoot.
            GameObject root = (system as MultiplayerEventSystem)?.playerRoot, selected = system.currentSelectedGameObject;
            if (root != null && selected != null && !selected.transform.IsChildOf(root.transform)) movement = Vector2.zero;

            if (!Mathf.Approximately(movement.x, 0f) || !Mathf.Approximately(movement.y, 0f))
            {
                float time = Time.unscaledTime;
                MoveDirection direction = Mathf.Abs(movement.x) > Mathf.Abs(movement.y)
                    ? (movement.x > 0 ? MoveDirection.Right : MoveDirection.Left)
                    : (movement.y > 0 ? MoveDirection.Up : MoveDirection.Down);
                if (direction != m_LastMoveDirection) m_ConsecutiveMoveCount = 0;

                bool allow = true;
                if (m_ConsecutiveMoveCount != 0)
                    allow = m_ConsecutiveMoveCount > 1 ? time > m_LastMoveTime + MoveRepeatRate : time > m_LastMoveTime + MoveRepeatDelay;
                if (allow)
                {
                    var eventData = new AxisEventData(system) { moveDir = direction };
                    ExecuteEvents.Execute(system.currentSelectedGameObject, eventData, ExecuteEvents.moveHandler);
                    usedSelectionChange = eventData.used;
                    m_ConsecutiveMoveCount++;
                    m_LastMoveTime = time;
                    m_LastMoveDirection = direction;
                }
            }
            else m_ConsecutiveMoveCount = 0;

            if (!usedSelectionChange && system.currentSelectedGameObject != null)
            {
                var data = new BaseEventData(system);
                if (cancel != null && cancel.WasPerformedThisFrame())
                    ExecuteEvents.Execute(system.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
                if (!data.used && submit != null && submit.WasPerformedThisFrame() && system.currentSelectedGameObject != null)
                    ExecuteEvents.Execute(system.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
            }
        }
    }
}
