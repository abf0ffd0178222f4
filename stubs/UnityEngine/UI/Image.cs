// Stand-in for UnityEngine.UI.Image (Unity UI package): keeps its sprite, colour and fill amount; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        /// <summary>Unity's rule at the default 100 pixels per unit on both sprite and canvas: the RectTransform takes the sprite's pixel size.</summary>
        public void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null) return;
            float pixelsPerUnit = m_Sprite.pixelsPerUnit / 100f;
            rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width / pixelsPerUnit, m_Sprite.rect.height / pixelsPerUnit);
        }
    }
}
