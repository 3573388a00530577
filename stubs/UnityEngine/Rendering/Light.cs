// Stand-in for UnityEngine.Light: lights nothing, keeps its settings.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Range = 10f;
        [SerializeField] float m_ShadowStrength = 1f;

        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public float shadowStrength { get => m_ShadowStrength; set => m_ShadowStrength = value; }
    }
}
