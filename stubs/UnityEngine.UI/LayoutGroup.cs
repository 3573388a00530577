// Stand-in for UnityEngine.UI.LayoutGroup and its horizontal/vertical kinds (layout values only).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ReverseArrangement;

        /// <summary>
        /// Setting these only stores the value, whereas Unity also marks the group's layout dirty.
        /// </summary>
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
