// Stand-in for TMPro.TMP_Text: the text, style and material of a TextMeshPro text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private Material m_sharedMaterial;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;

        /// <summary>
        /// Setting text here only stores the string, while TMPro also marks the text's layout and
        /// mesh for rebuild.
        /// </summary>
        public virtual string text { get => m_text; set => m_text = value; }
        public virtual Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        public virtual TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
    }
}
