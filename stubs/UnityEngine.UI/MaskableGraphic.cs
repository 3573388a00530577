// Stand-in for UnityEngine.UI.MaskableGraphic: a Graphic that masks may clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
