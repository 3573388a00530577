// Stand-in for UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset / LightRenderingMode: the pipeline's quality settings, kept as set.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] LightRenderingMode m_AdditionalLightsRenderingMode = LightRenderingMode.PerPixel;
        [SerializeField] float m_ShadowDistance = 50f;

        public LightRenderingMode additionalLightsRenderingMode => m_AdditionalLightsRenderingMode;

        public float shadowDistance
        {
            get => m_ShadowDistance;
            set => m_ShadowDistance = Mathf.Max(0f, value);
        }
    }

    /// <summary>
    /// URP's PerVertex (2) is absent in this stub.
    /// </summary>
    public enum LightRenderingMode
    {
        Disabled = 0,
        PerPixel = 1,
    }
}
