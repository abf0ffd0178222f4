// Stand-in for UnityEngine.UI.Selectable (Unity UI package): interactable state, navigation (explicit or nearest by position), selection through the EventSystem.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { ColorTint }

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        /// <summary>
        /// The colours and target graphic are only stored here; no state change ever tints the
        /// graphic, unlike Unity's ColorTint transition.
        /// </summary>
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        /// <summary>Unity's rule: interactable itself and no enabled CanvasGroup above (or on) it with interactable off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // The walk up the parents never stops at a CanvasGroup that ignores parent groups,
            // unlike Unity, where such a group ends the search so groups above it have no say.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Selecting and deselecting do nothing here, unlike Unity, which moves the Selectable into
        /// its selected or normal state and applies that state's transition.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }

        public virtual Selectable FindSelectableOnLeft() => FindOn(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => FindOn(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => FindOn(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => FindOn(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

        Selectable FindOn(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * dir);
            return null;
        }

        /// <summary>
        /// Unity's automatic navigation: the active, interactable, navigable Selectable that lies most in the given
        /// direction from this one's rect edge, weighted by distance. Like the multiplayer event system's player
        /// roots in Unity, a Selectable inside one player's root does not reach into another player's root.
        /// </summary>
        Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
            List<GameObject> roots = MultiplayerEventSystem.ActivePlayerRoots();
            GameObject myRoot = RootContaining(roots, transform);
            float maxScore = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (Selectable sel in Engine.Behaviours<Selectable>().ToList())
            {
                if (sel == this || !sel.isActiveAndEnabled) continue;
                if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                GameObject selRoot = RootContaining(roots, sel.transform);
                if (myRoot != null && selRoot != null && selRoot != myRoot) continue;
                var selRect = sel.transform as RectTransform;
                Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
                float dot = Vector3.Dot(dir, myVector);
                if (dot <= 0) continue;
                float score = dot / myVector.sqrMagnitude;
                if (score > maxScore) { maxScore = score; bestPick = sel; }
            }
            return bestPick;
        }

        static GameObject RootContaining(List<GameObject> roots, Transform t) => roots.FirstOrDefault(r => t.IsChildOf(r.transform));

        static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            Rect r = rect.rect;
            return r.center + Vector2.Scale(r.size, dir * 0.5f);
        }
    }
}
