// Stand-in for UnityEngine.Rendering.Universal.ScriptableRenderer and the per-frame data (RenderingData, CameraData) passes receive.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public class ScriptableRenderer
    {
        internal readonly List<ScriptableRenderPass> m_activePasses = new List<ScriptableRenderPass>();

        public RenderTargetIdentifier cameraColorTarget { get; internal set; } = BuiltinRenderTextureType.CameraTarget;
        public RenderTargetIdentifier cameraDepthTarget { get; internal set; } = BuiltinRenderTextureType.CameraTarget;

        public void EnqueuePass(ScriptableRenderPass _pass) => m_activePasses.Add(_pass);
    }

    public struct RenderingData
    {
        public CameraData cameraData;
        public CullingResults cullResults;
    }

    public struct CameraData
    {
        public Camera camera;
        public ScriptableRenderer renderer;
        public RenderTextureDescriptor cameraTargetDescriptor;
    }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        public abstract void Create();
        public abstract void AddRenderPasses(ScriptableRenderer _renderer, ref RenderingData _renderingData);
    }

    /// <summary>A render target named by a shader property.</summary>
    public struct RenderTargetHandle
    {
        public int id { get; set; }

        public void Init(string _shaderProperty) => id = Shader.PropertyToID(_shaderProperty);
    }
}
