// Stand-in for UnityEngine.Rendering.GraphicsSettings / RenderPipelineAsset: which pipeline asset renders.
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }

        /// <summary>No quality level overrides the pipeline here, so this is renderPipelineAsset.</summary>
        public static RenderPipelineAsset currentRenderPipeline => renderPipelineAsset;
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }
}

namespace UnityEngine.Rendering.VirtualTexturing
{
    /// <summary>Stand-in for the virtual texturing debug class; the game imports it and uses none of it.</summary>
    public static class Debugging
    {
    }
}
