// Stand-in for UnityEngine.Renderer: draws nothing, keeps its materials and sorting settings.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[1];
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;
        [SerializeField] uint m_RenderingLayerMask = 1u;
        bool m_instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public uint renderingLayerMask { get => m_RenderingLayerMask; set => m_RenderingLayerMask = value; }

        /// <summary>A name the project lacks falls back to Default.</summary>
        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => m_SortingLayerName = value;
        }

        public int sortingLayerID => SortingLayer.NameToID(m_SortingLayerName);

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = (Material[])value.Clone(); m_instanced = false; }
        }

        /// <summary>This renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!m_instanced && sharedMaterial != null)
                {
                    m_Materials[0] = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    m_instanced = true;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        /// <summary>The unscaled box the drawn shape spans around the object's origin.</summary>
        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>Enabled on an active object whose position lies in view of the main camera.</summary>
        public bool isVisible
        {
            get
            {
                Camera cam = Camera.main;
                if (!m_Enabled || !gameObject.activeInHierarchy || cam == null) return false;
                Vector3 v = cam.WorldToViewportPoint(transform.position);
                return v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
            }
        }
    }
}
