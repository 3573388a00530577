// Stand-in for UnityEngine.UI.Selectable: base of the interactive widgets.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private SpriteState m_SpriteState;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }

        /// <summary>
        /// Unity also returns false when a parent CanvasGroup blocks interaction, but here only the
        /// flag counts.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }
    }
}
