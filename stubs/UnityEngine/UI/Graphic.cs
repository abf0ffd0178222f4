// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI package): colour, material and RectTransform of a UI element; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        // Unity's shared default UI material, used while none is set.
        static Material s_DefaultUI;

        static Graphic() { Engine.ResetHooks += () => s_DefaultUI = null; }

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public virtual Material material
        {
            get => m_Material != null ? m_Material : s_DefaultUI ??= new Material(Shader.Find("UI/Default"));
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
