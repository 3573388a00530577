// Stand-in for UnityEngine.Rendering.Universal.ScriptableRenderPass: a pass of the universal pipeline, keeping its targets and settings.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; }
        public RenderTargetIdentifier colorAttachment { get; private set; } = BuiltinRenderTextureType.CameraTarget;
        RenderTargetIdentifier m_depthAttachment = BuiltinRenderTextureType.CameraTarget;
        internal ClearFlag m_clearFlag;
        internal Color m_clearColor;

        public virtual void OnCameraSetup(CommandBuffer _cmd, ref RenderingData _renderingData) { }
        public virtual void Configure(CommandBuffer _cmd, RenderTextureDescriptor _cameraTextureDescriptor) { }
        public abstract void Execute(ScriptableRenderContext _context, ref RenderingData _renderingData);
        public virtual void FrameCleanup(CommandBuffer _cmd) { }

        public void ConfigureTarget(RenderTargetIdentifier _colorAttachment, RenderTargetIdentifier _depthAttachment)
        {
            colorAttachment = _colorAttachment;
            m_depthAttachment = _depthAttachment;
        }

        public void ConfigureClear(ClearFlag _clearFlag, Color _clearColor)
        {
            m_clearFlag = _clearFlag;
            m_clearColor = _clearColor;
        }

        /// <summary>Copies are drawing, which is not rebuilt here.</summary>
        public void Blit(CommandBuffer _cmd, RenderTargetIdentifier _source, RenderTargetIdentifier _destination, Material _material = null, int _passIndex = 0) { }

        /// <summary>
        /// Ignores _renderingData, which URP reads for the camera's sorting, per-object data and
        /// batching.
        /// </summary>
        public DrawingSettings CreateDrawingSettings(List<ShaderTagId> _shaderTagIdList, ref RenderingData _renderingData, SortingCriteria _sortingCriteria)
        {
            return new DrawingSettings { m_shaderTags = new List<ShaderTagId>(_shaderTagIdList), m_sortingCriteria = _sortingCriteria };
        }
    }

    public enum RenderPassEvent
    {
        BeforeRenderingPostProcessing = 550,
    }
}
