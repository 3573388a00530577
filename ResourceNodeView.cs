/*
 * Unity view for a resource node, taken from and returned to an object pool. RefreshTransform
 * places it at the node's centre on the ground plane, with the node's sprite on the main renderer
 * and, if assigned, a far-distance renderer. RefreshStatus picks an outline colour from the node's
 * view state. AnimEvent plays show and hit tweens only for non-small nodes seen up close. Pos
 * hides a small random depth offset, so callers work in logical coordinates while the transform
 * carries the offset.
 */
using System;
using GameModules.DtAnim;
using UnityEngine;

/// <summary>
/// 资源节点视图
/// </summary>
public class ResourceNodeView : UnitViewBase, IPoolObjectHandler
{
    /// <summary>
    /// 主渲染
    /// 当前下方是以高度为基准点的，所以修改sprite的时候，pivot必须是在物体底部中心偏右
    /// </summary>
    public MaterialHelper materialHelper;

    /// <summary>
    /// 远距离下的渲染
    /// </summary>
    public MaterialHelper farMaterialHelper;

    /// <summary>
    /// 对应的资源节点
    /// </summary>
    [NonSerialized]
    public ResourceNode resourceNode;

    public override Renderer Renderer { get => this.materialHelper.renderer; }

    public override Vector3 RendererPos { get => this.transform.position; }

    /// <summary>
    /// The getter and setter remove and add the same offset, so a value written through Pos reads
    /// back unchanged once Start has set offset.
    /// </summary>
    public override Vector3 Pos
    {
        get => this.transform.position - this.offset;
        set => this.transform.position = value + this.offset;
    }

    public override Quaternion Rotation { get => this.materialHelper.transform.rotation; }

    /// <summary>
    /// World-space depth shift added on top of the logical position.
    /// </summary>
    public Vector3 offset;

    void Start()
    {
        // Drawn once per component between 0 and 0.1 on z only, from the level random, so nodes on
        // the same spot are not all at one depth.
        this.offset = new Vector3(0f, 0f, RandomExtend.Range(Level.I.levelRandom, 0f, 0.1f));
    }

    void IPoolObjectHandler.OnTakeOut()
    {
    }
    /// <summary>
    /// Stops any DtAnim tween still running on this object, so a view taken out of the pool again
    /// does not carry an earlier animation.
    /// </summary>
    void IPoolObjectHandler.OnPutBack()
    {
        DtAnimBehavior.Kill(this.gameObject);
    }

    public override void Release()
    {
        ObjectPoolManager.Instance.Release<ResourceNodeView>(this);
    }

    public override void RefreshTransform()
    {
        // The index is clamped to the last sprite. With 3 sprites and spriteIndex 5, sprite 2 is
        // used, whereas ResourceNode.Sprite would throw.
        var sprite = this.resourceNode.config.sprites[Mathf.Min(this.resourceNode.spriteIndex, this.resourceNode.config.sprites.Count - 1)];
        this.materialHelper.SetSprite(sprite);
        if (this.farMaterialHelper != null)
        {
            this.farMaterialHelper.SetSprite(sprite);
        }
        // The node's 2D CenterPos maps x to world x and y to world z, at height 0.
        this.Pos = new Vector3(this.resourceNode.CenterPos.x, 0, this.resourceNode.CenterPos.y);

        var newScale = Vector3.one;

        // 随机横向翻转
        newScale.x *= RandomExtend.Random(Level.I.levelRandom, 0.5f) ? 1 : -1;

        this.transform.localScale = newScale;
    }

    public override void RefreshStatus()
    {
        bool isOutline = false; var outlineColor = Color.white;
        // The checks run in priority order: highlight, then pre-highlight, then selected, then
        // collect. The first state that holds sets the outline, even when several hold at once.
        if (this.resourceNode.unitLinker.unitViewHandler.GetHighlightStatus())
        {
            // 高亮显示
            isOutline = true;
            outlineColor = Art_Level.I.highlightColor;
        }
        else if (this.resourceNode.unitLinker.unitViewHandler.GetPreHighlightStatus())
        {
            // 预高亮显示
            isOutline = true;
            outlineColor = Art_Level.I.preHighlightColor;
        }
        else if (this.resourceNode.unitLinker.unitViewHandler.GetSelectedStatus())
        {
            // 选中状态
            isOutline = true;
            outlineColor = Art_Level.I.selectColor;
        }
        else if (this.resourceNode.unitLinker.unitViewHandler.GetCollectStatus())
        {
            // 采集状态
            isOutline = true;
            outlineColor = Art_Level.I.collectColor;
        }
        else
        {
            isOutline = false; outlineColor = Color.white;
        }
        this.materialHelper.isOutline = isOutline;
        this.materialHelper.outlineColor = outlineColor;
        this.materialHelper.RefreshRenderer();
        // The far renderer is optional. When present, it always gets the same outline state as the
        // main one.
        if (this.farMaterialHelper != null)
        {
            this.farMaterialHelper.isOutline = isOutline;
            this.farMaterialHelper.outlineColor = outlineColor;
            this.farMaterialHelper.RefreshRenderer();
        }
    }

    public override (float, float) AnimEvent(AnimEventType _e, float _ratio = 1f)
    {
        // All three conditions must hold: the body is not Small, the renderer is inside the
        // camera, and IsDistance_0_3 is true. Otherwise no tween plays.
        if (this.resourceNode.config.bodySizeType != BodySizeType.Small &&
        PlayerControl.I.IsInCamera(this.materialHelper.transform.position) &&
        PlayerControl.I.IsDistance_0_3)
        {
            switch (_e)
            {
                case AnimEventType.Show:
                    {
                        // Tweens target the parent of the renderer's transform rather than the
                        // renderer itself.
                        DtAnimBehavior.Play(this.materialHelper.transform.parent.gameObject, Art_Level.I.objShowDtAnim);
                    }
                    break;
                case AnimEventType.Hited:
                    {
                        DtAnimBehavior.Play(this.materialHelper.transform.parent.gameObject, Art_Level.I.objTriggerDtAnim);
                    }
                    break;
            }
        }

        // Always returns (0, 0), including when an animation was started.
        return default;
    }
    /// <summary>
    /// These three overrides do nothing for resource nodes, so calls to them from shared unit code
    /// have no effect here.
    /// </summary>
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
