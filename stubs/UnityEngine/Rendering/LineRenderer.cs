// Stand-in for UnityEngine.LineRenderer: keeps its points.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[2];

        /// <summary>Sets the first positionCount points.</summary>
        public void SetPositions(Vector3[] _positions)
        {
            System.Array.Copy(_positions, m_Positions, System.Math.Min(_positions.Length, m_Positions.Length));
        }
    }
}
