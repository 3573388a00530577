// Stand-in for the render pipeline enums of UnityEngine.Rendering (BlendMode, CullMode, BuiltinRenderTextureType, ClearFlag, SortingCriteria), with the engine's values.
namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcAlpha = 5,
        OneMinusSrcAlpha = 10,
    }

    public enum CullMode
    {
        Off = 0,
        Back = 2,
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CameraTarget = 2,
    }

    [System.Flags]
    public enum ClearFlag
    {
        None = 0,
        Color = 1,
    }

    [System.Flags]
    public enum SortingCriteria
    {
        None = 0,
        SortingLayer = 1,
        RenderQueue = 2,
        QuantizedFrontToBack = 8,
        OptimizeStateChanges = 16,
        CanvasOrder = 32,
        CommonOpaque = SortingLayer | RenderQueue | QuantizedFrontToBack | OptimizeStateChanges | CanvasOrder,
    }
}
