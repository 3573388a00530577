// Stand-in for UnityEngine.UI.Graphic: a drawn UI element with a colour and a mesh.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [System.NonSerialized] private VertexHelper m_Mesh;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public RectTransform rectTransform => transform as RectTransform;

        // The mesh is rebuilt at once; nothing draws it here.
        public virtual void SetVerticesDirty() { OnPopulateMesh(m_Mesh ??= new VertexHelper()); }

        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }
}
