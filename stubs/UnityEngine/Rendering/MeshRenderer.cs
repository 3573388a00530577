// Stand-in for UnityEngine.MeshRenderer: a renderer of the MeshFilter's mesh.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        public override Bounds localBounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? mesh.bounds : base.localBounds;
            }
        }
    }
}
