// Stand-in for UnityEngine.UI.ScrollRect: dragging moves its content along the allowed axes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        private bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            m_Dragging = eventData.button == PointerEventData.InputButton.Left && IsActive();
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || m_Content == null) return;
            // The pointer delta is added as it comes, with no conversion into the content's local
            // space and none of the bounds, elasticity or inertia of Unity's ScrollRect.
            Vector2 position = m_Content.anchoredPosition;
            if (m_Horizontal) position.x += eventData.delta.x;
            if (m_Vertical) position.y += eventData.delta.y;
            m_Content.anchoredPosition = position;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }
    }
}
