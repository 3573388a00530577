/*
 * Renders a placed building and keeps its sprite, construction walls, light and outline in step
 * with the Building model passed to Init. RefreshTransform places the view and chooses between the
 * finished sprite, the base building's sprite or the rising structure. RefreshStatus picks an
 * outline colour from the unit's view state. Both end in RefreshLight, which also runs when
 * SetLightActive changes isLightOn. Init must run before any refresh because every method reads
 * building, and the pool hooks clear the text and kill tweens.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GameModules.DtAnim;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class BuildingView : UnitViewBase, IPoolObjectHandler
{
    /// <summary>
    /// Tween target for animations of the finished or base sprite: show, hit and build.
    /// </summary>
    public GameObject doTweenRenderObj;

    /// <summary>
    /// Tween target for the construction structure; it is animated only while the building is
    /// unfinished or upgrading from a base.
    /// </summary>
    public GameObject doTweenStructureObj;

    public MaterialHelper materialHelper;

    public Light light;

    [NonSerialized]
    public Building building;

    /// <summary>
    /// One of the conditions RefreshLight checks before turning the light on; SetLightActive sets
    /// it.
    /// </summary>
    public bool isLightOn;

    public MaterialHelper structureBase;

    public MaterialHelper backWall;

    public MaterialHelper frontWall;

    public TextMeshPro text;

    public void Init(Building _building)
    {
        building = _building;
    }

    /// <summary>
    /// Falls back to the structure base's renderer while the main sprite object is inactive in the
    /// hierarchy. RefreshTransform leaves it inactive for an unfinished building that has no base
    /// sprite to show.
    /// </summary>
    public override Renderer Renderer
    {
        get
        {
            if (!materialHelper.gameObject.activeInHierarchy)
            {
                return structureBase.renderer;
            }
            return materialHelper.renderer;
        }
    }

    void IPoolObjectHandler.OnTakeOut()
    {
        SetText(null);
    }

    void IPoolObjectHandler.OnPutBack()
    {
        DtAnimBehavior.Kill(doTweenRenderObj);
        DtAnimBehavior.Kill(doTweenStructureObj);
    }

    public override void Release()
    {
        ObjectPoolManager.Instance.Release<BuildingView>(this, true);
    }

    public override void RefreshTransform()
    {
        // Centres wide footprints on x: for Size.x = 3 the pivot shifts by (3-1)/2 = 1 cell. The
        // 2D y becomes world z at the Pos assignment.
        Vector2 vector = building.PivotPos + new Vector2((float)(building.config.Size.x - 1) / 2f, 0f);
        materialHelper.SetLocalPos(building.config.renderOffset);
        materialHelper.rotation = building.config.renderRotation;
        Pos = new Vector3(vector.x, 0f, vector.y);
        if (building.isBuildComplete)
        {
            structureBase.gameObject.SetActive(false);
            backWall.gameObject.SetActive(false);
            frontWall.gameObject.SetActive(false);
            SetBuildingSprite(building.config);
        }
        else
        {
            // An unfinished upgrade keeps showing the sprite of the building it upgrades from. Any
            // other unfinished building hides the main sprite.
            if (building.isUpgradeFromBase && building.config.baseBuilding != null)
            {
                SetBuildingSprite(building.config.baseBuilding);
            }
            else
            {
                materialHelper.gameObject.SetActive(false);
            }
            if (!building.IsPlanStage)
            {
                structureBase.gameObject.SetActive(true);
                structureBase.GetComponent<SpriteRenderer>().size = new Vector3(building.config.Size.x, (float)building.config.Size.y, 1f);
                structureBase.SetLocalPos(Vector3.zero);
                // Wall height grows with build progress. For example, buildHour 2 of buildTimeCost
                // 4 with height 3 gives 1.5. At zero progress both walls stay hidden.
                float num = building.buildHour / building.config.buildTimeCost * building.config.height;
                backWall.gameObject.SetActive(num > 0f);
                frontWall.gameObject.SetActive(num > 0f);
                int x = building.config.Size.x;
                backWall.GetComponent<SpriteRenderer>().size = new Vector2(x, num);
                // The back wall sits on the far row, Size.y - 1 cells forward, and half the width
                // to the right. The front wall sits half the width to the left. Both get the same
                // -0.01 z offset.
                backWall.SetLocalPos(new Vector3(0f, 0f, -0.01f) + (float)(building.config.Size.y - 1) * Vector3.forward + (float)building.config.Size.x / 2f * Vector3.right);
                frontWall.GetComponent<SpriteRenderer>().size = new Vector2(x, num);
                frontWall.SetLocalPos(new Vector3(0f, 0f, -0.01f) - (float)building.config.Size.x / 2f * Vector3.right);
            }
            else
            {
                structureBase.gameObject.SetActive(false);
                backWall.gameObject.SetActive(false);
                frontWall.gameObject.SetActive(false);
            }
        }
        RefreshLight();
    }

    /// <summary>
    /// Reads building.spriteIndex into the given config's sprite list. For a lit config, the light
    /// range is twice the footprint width (Size.x 3 gives 6), and the light is placed from Pos, so
    /// Pos must already be set, as RefreshTransform does first. Its depth offset uses the current
    /// config's Size.y, not _config's.
    /// </summary>
    public void SetBuildingSprite(Config_Building _config)
    {
        if (_config.WithLight)
        {
            light.intensity = _config.LightIntensity;
            light.range = (float)_config.Size.x * 2f;
            light.transform.position = Pos + new Vector3(0f, 1f, (float)building.config.Size.y / 2f) + _config.LightOffset;
            materialHelper.ignoreLight = light;
        }
        materialHelper.gameObject.SetActive(true);
        materialHelper.SetSprite(_config.sprites[building.spriteIndex]);
        // Moves the text label to the building's panel view position whenever a sprite is shown.
        text.transform.position = building.unitLinker.GetPanelViewPos();
    }

    /// <summary>
    /// Checks outline states in priority order and uses the first that matches: selected,
    /// highlight, pre-highlight, collect, then faith colour in Belief view for a building with a
    /// faith. Both the sprite and the structure base get the same outline, so it also shows during
    /// construction.
    /// </summary>
    public override void RefreshStatus()
    {
        bool isOutline = false;
        Color outlineColor = Color.white;
        if (building.unitLinker.unitViewHandler.GetSelectedStatus())
        {
            isOutline = true;
            outlineColor = Art_Level.I.selectColor;
        }
        else if (building.unitLinker.unitViewHandler.GetHighlightStatus())
        {
            isOutline = true;
            outlineColor = Art_Level.I.highlightColor;
        }
        else if (building.unitLinker.unitViewHandler.GetPreHighlightStatus())
        {
            isOutline = true;
            outlineColor = Art_Level.I.preHighlightColor;
        }
        else if (building.unitLinker.unitViewHandler.GetCollectStatus())
        {
            isOutline = true;
            outlineColor = Art_Level.I.collectColor;
        }
        else if (Level.I.CurUnitViewType == UnitViewType.Belief && !building.AttributeHandler.IsEmptyFaith)
        {
            isOutline = true;
            outlineColor = building.AttributeHandler.currentFaith.color;
        }
        else
        {
            isOutline = false;
            outlineColor = Color.white;
        }
        materialHelper.isOutline = isOutline;
        materialHelper.outlineColor = outlineColor;
        materialHelper.RefreshRenderer();
        structureBase.isOutline = isOutline;
        structureBase.outlineColor = outlineColor;
        structureBase.RefreshRenderer();
        RefreshLight();
    }

    /// <summary>
    /// The light is on only when isLightOn is set, the building is complete or upgrading from a
    /// base, it is in the main world, and the pipeline's additional lights are not disabled. Sprite
    /// emission copies the light colour, and the renderer refreshes only when emission actually
    /// changes. Configs without WithLight are left untouched.
    /// </summary>
    private void RefreshLight()
    {
        if (building.config.WithLight)
        {
            if (isLightOn && building.IsBuildCompleteOrUpgradeFromBase && building.unitLinker.GetWorld() == Config_Level.I.mainWorld && Game.I.graphicsQuality.renderPipelineAsset.additionalLightsRenderingMode != UnityEngine.Rendering.Universal.LightRenderingMode.Disabled)
            {
                light.gameObject.SetActive(true);
                if (!materialHelper.isEmissive)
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
    }

    /// <summary>
    /// Build animates the structure while unfinished and the sprite once complete. An
    /// upgrade-from-base building animates both, since both are visible. The returned tuple is
    /// always (0, 0).
    /// </summary>
    public override ValueTuple<float, float> AnimEvent(AnimEventType _e, float _ratio = 1f)
    {
        switch (_e)
        {
            case AnimEventType.Show:
                DtAnimBehavior.Play(doTweenRenderObj, Art_Level.I.objShowDtAnim);
                break;
            case AnimEventType.Hited:
                DtAnimBehavior.Play(doTweenRenderObj, Art_Level.I.buildingHitedDtAnim);
                break;
            case AnimEventType.Build:
                if (!building.isBuildComplete || building.isUpgradeFromBase)
                {
                    DtAnimBehavior.Play(doTweenStructureObj, Art_Level.I.objTriggerDtAnim);
                }
                if (building.isBuildComplete || building.isUpgradeFromBase)
                {
                    DtAnimBehavior.Play(doTweenRenderObj, Art_Level.I.objTriggerDtAnim);
                }
                break;
        }
        return default(ValueTuple<float,float>);
    }

    public override void StopAnim()
    {
    }

    public override void SetDefaultAnim(AnimName _animName)
    {
    }

    public override Vector3 RendererPos => base.transform.position;

    /// <summary>
    /// Pos is the root transform's world position, which is also the value RendererPos returns.
    /// </summary>
    public override Vector3 Pos
    {
        get
        {
            return base.transform.position;
        }
        set
        {
            base.transform.position = value;
        }
    }

    /// <summary>
    /// Rotation comes from the sprite child, which RefreshTransform turns by config.renderRotation.
    /// </summary>
    public override Quaternion Rotation => materialHelper.transform.rotation;

    public override void SetLightActive(bool _isActive)
    {
        isLightOn = _isActive;
        RefreshLight();
    }

    /// <summary>
    /// A null or empty string hides the label; OnTakeOut uses null to hide it for a reused view.
    /// </summary>
    public override void SetText(string _text)
    {
        text.gameObject.SetActive(!string.IsNullOrEmpty(_text));
        text.text = _text;
    }

    /// <summary>
    /// Sets the gathering start time to the lowest float value, then grants the owning society 999
    /// of every resource listed in the gathering needs.
    /// </summary>
    public void CoolDownGathering()
    {
        building.gatheringStartTime = float.MinValue;
        List<SerializableKeyValue<Config_Resource, int>> list = new List<SerializableKeyValue<Config_Resource, int>>();
        foreach (SerializableKeyValue<Config_Resource, int> needResource in building.config.gathering.needResources)
        {
            list.Add(new SerializableKeyValue<Config_Resource, int>(needResource.key, 999));
        }
        building.SocietyOwner.GetResources(list);
    }
}
