/*
 * A plain pooled unit view placed directly by its transform, with rotation taken from its material
 * helper. It has no animation, transform refresh or light handling. Its outline reflects the
 * owning unit's status, read from that unit's view handler. Release returns it to the object pool.
 */
using DG.Tweening;
using UnityEngine;

public class UniversalView : UnitViewBase
{
    public MaterialHelper materialHelper;

    public UnitBase unit;

    public override Renderer Renderer => materialHelper.renderer;

    public override Vector3 RendererPos => transform.position;

    public override Vector3 Pos
    {
        get
        {
            return transform.position;
        }
        set
        {
            transform.position = value;
        }
    }

    public override Quaternion Rotation => materialHelper.transform.rotation;

    public override void Release()
    {
        ObjectPoolManager.Instance.Release<UniversalView>(this, true);
    }

    public override void RefreshTransform()
    {
    }

    /// <summary>
    /// Only one outline shows, chosen in priority order: selected, then highlight, then
    /// pre-highlight, then collect. A unit that is both selected and highlighted shows the select
    /// color. With no status the outline is turned off and reset to white.
    /// </summary>
    public override void RefreshStatus()
    {
        bool isOutline = false;
        Color outlineColor = Color.white;
        if (unit.unitLinker.unitViewHandler.GetSelectedStatus())
        {
            isOutline = true;
            outlineColor = Art_Level.I.selectColor;
        }
        else if (unit.unitLinker.unitViewHandler.GetHighlightStatus())
        {
            isOutline = true;
            outlineColor = Art_Level.I.highlightColor;
        }
        else if (unit.unitLinker.unitViewHandler.GetPreHighlightStatus())
        {
            isOutline = true;
            outlineColor = Art_Level.I.preHighlightColor;
        }
        else if (unit.unitLinker.unitViewHandler.GetCollectStatus())
        {
            isOutline = true;
            outlineColor = Art_Level.I.collectColor;
        }
        else
        {
            isOutline = false;
            outlineColor = Color.white;
        }
        materialHelper.isOutline = isOutline;
        materialHelper.outlineColor = outlineColor;
        materialHelper.RefreshRenderer();
    }

    /// <summary>
    /// Always (0,0): callers run their action without delay and never mark the unit busy.
    /// </summary>
    public override (float, float) AnimEvent(AnimEventType _e, float _ratio = 1)
    {
        return default((float, float));
    }

    public override void StopAnim()
    {
    }

    public override void SetDefaultAnim(AnimName _animName)
    {
    }

    public override void SetLightActive(bool _isActive)
    {
    }
}
