// Stand-in for UnityEngine.UI.Text: the legacy UI text.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value; }
    }
}
