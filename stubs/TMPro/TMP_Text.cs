// Stand-in for TMPro.TMP_Text (TextMeshPro package): keeps its string, colour and font material; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] Material m_fontMaterial;

        public virtual string text { get => m_text; set => m_text = value; }

        /// <summary>The text's own material; a placeholder TextMeshPro material is made on first read when none is set.</summary>
        public virtual Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null) m_fontMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
                return m_fontMaterial;
            }
            set => m_fontMaterial = value;
        }
    }
}
