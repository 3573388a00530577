/*
 * Drives the scene view of a Ritual unit: Init links it to its ritual and takes pooled life and
 * range effects from the ritual's config, RefreshTransform places the sprite and its light from
 * the config, and RefreshStatus picks an outline color from the unit's selection state. Update
 * eases the range effect toward the ritual's current Range each frame, and RefreshFXPos keeps both
 * effects on the view's position. Release returns the effects and then the view itself to the
 * object pool, and the pool's put-back hook stops tweens on doTweenRenderObj so a reused view
 * starts without a leftover animation.
 */
using System;
using Rewired;
using GameModules.DtAnim;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class RitualView : UnitViewBase, IPoolObjectHandler
{
    public DtAnimWrapper loopAnim;
    public GameObject doTweenRenderObj;
    public MaterialHelper materialHelper;
    public Light light;
    public float rangeLerpSpeed = 0.1f;
    public Vector3 ritualFxOffset;

    [NonSerialized] public Ritual ritual;

    public ManualFX lifeFX;
    public ManualFX rangeFX;

    /// <summary>
    /// Range currently drawn by rangeFX; Update moves it toward ritual.Range by rangeLerpSpeed of
    /// the gap per frame, so with 2 and a target of 4 it reads 2.2 after one frame.
    /// </summary>
    public float currentRange;
    
    public void Init(Ritual _ritual)
    {
        ritual = _ritual;
        loopAnim.enabled = _ritual.config.loopDtAnim;

        //生命特效(只有当对象存在的时候)
        if (_ritual.config.lifeFx != null)
        {
            // The effect fields are set in the enable callback and cleared in the disable
            // callback, so the null checks in Update, RefreshFXPos and Release follow whether each
            // effect is live.
            ObjectPoolManager.Instance.Get<ManualFX>(_ritual.config.lifeFx)
                .OnEnable((a) =>
                {
                    lifeFX = a;
                    a.SetColor(_ritual.config.faith.color);
                })
                .OnDisable((_) => { lifeFX = null; })
                .StartUpImmediately();
        }

        //范围特效
        if (_ritual.config.rangeFx != null)
        {
            ObjectPoolManager.Instance.Get<ManualFX>(_ritual.config.rangeFx)
                .OnEnable((a) =>
                {
                    rangeFX = a;
                    rangeFX.SetSize(_ritual.Range);
                })
                .OnDisable((_) => { rangeFX = null; })
                .StartUpImmediately();
        }

        // Starting at the full range leaves Update no gap to ease at first; later changes to
        // ritual.Range are then approached gradually.
        currentRange = _ritual.Range;
        RefreshFXPos();
    }

    public override Renderer Renderer => materialHelper.renderer;

    void IPoolObjectHandler.OnTakeOut()
    {
    }

    void IPoolObjectHandler.OnPutBack()
    {
        DtAnimBehavior.Kill(doTweenRenderObj);
    }

    private void Update()
    {
        if (rangeFX != null)
        {
            currentRange = Mathf.Lerp(currentRange, ritual.Range, rangeLerpSpeed);
            rangeFX.SetSize(currentRange);
        }
    }

    public override void Release()
    {
        if (lifeFX != null)
        {
            ObjectPoolManager.Instance.Release<ManualFX>(lifeFX, true);
        }

        if (rangeFX != null)
        {
            ObjectPoolManager.Instance.Release<ManualFX>(rangeFX, true);
        }

        ObjectPoolManager.Instance.Release<RitualView>(this, true);
    }

    public override void RefreshTransform()
    {
        //坐标变换
        Vector2 pos = (Vector2) ritual.PivotPos + new Vector2((ritual.config.size.x - 1) / 2f, 0);
        materialHelper.SetLocalPos(ritual.config.renderOffset);
        materialHelper.rotation = ritual.config.renderRotation;
        // pos shifts the pivot right by half the footprint width minus one cell, so a config
        // size.x of 3 moves it by 1 to the middle of the three cells; its y becomes the world z,
        // with height 0.
        Pos = new Vector3(pos.x, 0, pos.y);

        //灯光变换
        light.intensity = ritual.config.lightIntensity;
        // Light range grows with footprint width, e.g. size.x 3 gives 24.
        light.range = ritual.config.size.x * 8;
        light.color = ritual.config.faith.color;
        materialHelper.ignoreLight = light;

        materialHelper.gameObject.SetActive(true);
        materialHelper.SetSprite(ritual.config.sprite);

        // RefreshLight runs after the light color is set, since it copies light.color into the
        // emission color.
        RefreshLight();
        RefreshFXPos();
    }

    private void RefreshFXPos()
    {
        if (lifeFX != null)
        {
            lifeFX.transform.position = transform.position + ritualFxOffset;
        }

        if (rangeFX != null)
        {
            rangeFX.transform.position = transform.position;
        }
    }

    public override void RefreshStatus()
    {
        bool isEffective = false;
        Color color = Color.white;
        // Checks go from strongest to weakest: selected, highlighted, pre-highlighted, collect,
        // then the faith color while the level shows the Belief view; the first match wins and no
        // match leaves the outline off and white.
        if (ritual.unitLinker.unitViewHandler.GetSelectedStatus())
        {
            isEffective = true;
            color = Art_Level.I.selectColor;
        }
        else if (ritual.unitLinker.unitViewHandler.GetHighlightStatus())
        {
            isEffective = true;
            color = Art_Level.I.highlightColor;
        }
        else if (ritual.unitLinker.unitViewHandler.GetPreHighlightStatus())
        {
            isEffective = true;
            color = Art_Level.I.preHighlightColor;
        }
        else if (ritual.unitLinker.unitViewHandler.GetCollectStatus())
        {
            isEffective = true;
            color = Art_Level.I.collectColor;
        }
        else if (Level.I.CurUnitViewType == UnitViewType.Belief && ritual.AttributeHandler.currentFaith != null && !ritual.AttributeHandler.IsEmptyFaith)
        {
            isEffective = true;
            color = ritual.AttributeHandler.currentFaith.color;
        }
        else
        {
            isEffective = false;
            color = Color.white;
        }

        materialHelper.isOutline = isEffective;
        materialHelper.outlineColor = color;
        materialHelper.RefreshRenderer();

        RefreshLight();
    }

    private void RefreshLight()
    {
        // The point light is shown only in the main world and only when the render pipeline allows
        // additional lights; otherwise the sprite also drops its emission.
        if (ritual.unitLinker.GetWorld() == Config_Level.I.mainWorld && Game.I.graphicsQuality.renderPipelineAsset.additionalLightsRenderingMode != UnityEngine.Rendering.Universal.LightRenderingMode.Disabled)
        {
            light.gameObject.SetActive(true);
            // RefreshRenderer is called only when the emission state or color actually changes.
            if (!materialHelper.isEmissive || materialHelper.emissionColor != light.color)
            {
                materialHelper.isEmissive = true;
                materialHelper.emissionColor = light.color;
                materialHelper.RefreshRenderer();
            }
        }
        else
        {
            light.gameObject.SetActive(false);
            if (materialHelper.isEmissive)
            {
                materialHelper.isEmissive = false;
                materialHelper.RefreshRenderer();
            }
        }
    }

    public override (float, float) AnimEvent(AnimEventType _e, float _ratio = 1)
    {
        switch (_e)
        {
            case AnimEventType.Show:
                DtAnimBehavior.Play(doTweenRenderObj, Art_Level.I.objShowDtAnim);
                break;
            case AnimEventType.Hited:
                DtAnimBehavior.Play(doTweenRenderObj, Art_Level.I.buildingHitedDtAnim);
                break;
        }

        // Both show and hit tweens play on doTweenRenderObj; the returned pair is always (0, 0).
        return default;
    }

    public override void StopAnim()
    {
    }

    public override void SetDefaultAnim(AnimName _animName)
    {
    }
        
    public override Vector3 RendererPos => transform.position;

    public override Vector3 Pos
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    public override Quaternion Rotation => materialHelper.transform.rotation;

    public override void SetLightActive(bool _isActive)
    {
    }
}
