// Stand-in for UnityEngine.Rendering.ScriptableRenderContext and the drawing settings it takes: runs command buffers; drawing itself is not rebuilt.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
        public void ExecuteCommandBuffer(CommandBuffer _commandBuffer)
        {
            // Commands run at once here. Unity's ExecuteCommandBuffer only schedules them, and
            // they run when the context is submitted.
            foreach (System.Action command in _commandBuffer.m_commands) command();
        }

        /// <summary>
        /// Empty here, so nothing is drawn. Unity draws the culled renderers that pass the filter.
        /// </summary>
        public void DrawRenderers(CullingResults _cullingResults, ref DrawingSettings _drawingSettings, ref FilteringSettings _filteringSettings) { }
        public void SetupCameraProperties(Camera _camera) { }
    }

    public struct CullingResults
    {
    }

    public struct DrawingSettings
    {
        internal List<ShaderTagId> m_shaderTags;
        internal SortingCriteria m_sortingCriteria;
    }

    public struct ShaderTagId
    {
        public ShaderTagId(string _name) { name = _name; }
        public string name { get; }
    }

    public struct FilteringSettings
    {
        public FilteringSettings(RenderQueueRange _renderQueueRange, int _layerMask, uint _renderingLayerMask)
        {
            renderQueueRange = _renderQueueRange;
            layerMask = _layerMask;
            renderingLayerMask = _renderingLayerMask;
        }

        public RenderQueueRange renderQueueRange { get; set; }
        public int layerMask { get; set; }
        public uint renderingLayerMask { get; set; }
    }

    public struct RenderQueueRange
    {
        public int lowerBound;
        public int upperBound;

        public static RenderQueueRange all => new RenderQueueRange { lowerBound = 0, upperBound = 5000 };
    }
}
