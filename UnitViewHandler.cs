/*
 * Ties one unit to its pooled scene view and its screen panels. RefreshView releases the current
 * view, takes a new one from the pool by unit type, places it and then derives the snapshot
 * positions. OnPanelRefresh opens or closes the unit and gathering panels to match the current
 * state. The highlight, selection and visibility flags live here, and the view reads them back
 * when it refreshes its outline. Animation events pass through TriggerAnimEvent, which can queue a
 * callback and mark the unit busy. Save and load go through Data, and the view is rebuilt after
 * loading.
 */
using DG.Tweening;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitViewHandler
{
    /// <summary>
    /// Saved form of the handler; the pre-highlight flag is not part of it.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public bool isHighlight;

        [ProtoMember(2)]
        public bool isSelected;

        [ProtoMember(3)]
        public bool isViewActive;

        [ProtoMember(4)]
        public UnitViewSnapshot.Data snapshot;
    }

    /// <summary>
    /// Every pooled AnimalBody currently bound to a unit, across all handlers; entries are added on
    /// enable and removed on disable.
    /// </summary>
    public static HashSet<AnimalBody> animalBodys = new HashSet<AnimalBody>();

    public UnitBase holder;

    public UnitViewBase unitView;

    public bool isViewActive = true;

    public bool isPreHighlight;

    public bool isHighlight;

    public bool isSelected;

    public Panel_Unit unitPanel;

    public Panel_Gathering gatheringPanel;

    public UnitViewSnapshot snapshot;

    /// <summary>
    /// True only while the view is enabled and a view object is actually bound.
    /// </summary>
    public bool IsShowing => isViewActive && unitView != null;

    /// <summary>
    /// Resource nodes never get a unit panel; TryOpenUnitPanel checks this.
    /// </summary>
    public bool WithoutUnitPanel => holder is ResourceNode;

    public static List<UnitBasicType> showFeatureViewUnitTypes = new List<UnitBasicType>();

    /// <summary>
    /// Registers itself on the unit's linker, which other methods read back (for example
    /// CalculateViewSnapshot reaches the unit panel through it).
    /// </summary>
    public UnitViewHandler(UnitBase _holder)
    {
        holder = _holder;
        holder.unitLinker.unitViewHandler = this;
    }

    /// <summary>
    /// Does nothing while the unit is not showing, so damage taken off-screen makes no animation,
    /// number or panel.
    /// </summary>
    public void OnHurt(int _dmg, DamageSourceType _damageSourceType)
    {
        if (!IsShowing)
        {
            return;
        }
        // The hit ratio scales with damage over 20 times view size, capped at 1: 10 damage at view
        // size 1 gives 0.5, and 40 damage gives 1.
        TriggerAnimEvent(AnimEventType.Hited, null, Mathf.Min(1f, (float)_dmg / 20f / holder.unitLinker.ViewSize));
        ObjectPoolManager.Instance.Get<Anim>(Art_Level.I.damageNumAnimPrefab, true).OnEnable(delegate (Anim _anim)
        {
            // The number spawns one unit in front of the center along the view rotation, plus a
            // random offset of up to 0.5, and is turned to match the main camera.
            _anim.transform.position = holder.unitLinker.GetCenterViewPos() + holder.unitLinker.GetViewRotation() * (-Vector3.forward + Level.I.levelRandom.NextOffset(Level.I.rogueRandom.Range(0f, 0.5f)));
            _anim.transform.rotation = Camera.main.transform.localRotation;
            TMPro.TextMeshPro componentInChildren = _anim.GetComponentInChildren<TMPro.TextMeshPro>();
            componentInChildren.text = _dmg.ToString();
            // The number is red when the unit has a faith that is not paganism; it is white
            // otherwise, including when the unit has no faith.
            bool flag = holder.AttributeHandler.currentFaith != null && !holder.AttributeHandler.currentFaith.IsPaganism;
            componentInChildren.color = (flag ? Color.red : Color.white);
        });
        // Opening the panel first means the health display appears even when no panel was open
        // before.
        TryOpenUnitPanel();
        unitPanel?.Show_Hp();
    }

    /// <summary>
    /// Without a bound view the unit's pivot on the ground plane is used with an identity rotation.
    /// Top is the height plus ground clearance, scaled and along the rotated up axis. Center is
    /// halfway to the top, and the panel point is 0.3 units toward the viewer.
    /// </summary>
    public void CalculateViewSnapshot()
    {
        Vector3 value = (unitView != null) ? unitView.Pos : new Vector3(holder.PivotPos.x, 0f, holder.PivotPos.y);
        Quaternion quaternion = unitView?.Rotation ?? Quaternion.identity;
        // Example: height 2, clearance 0.5, scale 2 at origin with identity rotation gives top
        // (0,5,0), center (0,2.5,0), and for a Human a panel point of (0,5,-0.3).
        float num = (holder.unitLinker.GetHeight() + holder.unitLinker.GetGroundClearance()) * holder.unitLinker.Scale;
        Vector3 topPos = value + quaternion * Vector3.up * num;
        Vector3 centerPos = (value + topPos) * 0.5f;
        Vector3 frontOffset = quaternion * (-Vector3.forward * 0.3f);
        // Creatures and rituals put the panel above the top; buildings, ships and every other type
        // put it at the center.
        switch (holder)
        {
            case Human _:
            case Beast _:
            case Derivant _:
            case Ritual _:
                snapshot.panelPos = topPos + frontOffset;
                break;
            default:
                snapshot.panelPos = centerPos + frontOffset;
                break;
            case Building _:
            case Ship _:
                snapshot.panelPos = centerPos + frontOffset;
                break;
        }
        snapshot.pos = value;
        snapshot.rotation = quaternion;
        snapshot.topPos = topPos;
        snapshot.centerPos = centerPos;
        // Moves an already open unit panel so it follows the freshly computed position.
        Panel_Unit panel_Unit = holder.unitLinker.unitViewHandler.unitPanel;
        if (panel_Unit != null)
        {
            panel_Unit.SetPos(snapshot.panelPos);
        }
    }

    public bool GetViewActiveStatus()
    {
        return isViewActive;
    }

    public bool GetPreHighlightStatus()
    {
        return isPreHighlight;
    }

    public bool GetHighlightStatus()
    {
        return isHighlight;
    }

    public bool GetSelectedStatus()
    {
        return isSelected;
    }

    /// <summary>
    /// Collect highlighting is not stored here; it is read from the player's collect set each time.
    /// </summary>
    public bool GetCollectStatus()
    {
        return PlayerControl.I.collectReadables.Contains(holder);
    }

    /// <summary>
    /// Each status setter refreshes the view right away so its outline matches the new flag.
    /// </summary>
    public void SetPreHighlightStatus(bool _status)
    {
        isPreHighlight = _status;
        RefreshStatus();
    }

    public void SetHighlightStatus(bool _status)
    {
        isHighlight = _status;
        RefreshStatus();
    }

    public void SetSelectedStatus(bool _status)
    {
        isSelected = _status;
        RefreshStatus();
    }

    /// <summary>
    /// The rebuild is requested through the linker with false, meaning it is not a level
    /// initialization.
    /// </summary>
    public void SetViewActive(bool _isViewActive)
    {
        isViewActive = _isViewActive;
        holder.unitLinker.RefreshView(false);
    }

    public void RefreshStatus()
    {
        if (unitView != null)
        {
            unitView.RefreshStatus();
        }
    }

    /// <summary>
    /// Rebuilds the scene view from scratch. Whether a view exists afterwards depends on the world
    /// being controlled and the view flag. Buff views, feature views and panels are then synced to
    /// the same result.
    /// </summary>
    public void RefreshView(bool _isLevelInit)
    {
        // The old view goes back to its pool before a new one is chosen.
        if (unitView != null)
        {
            unitView.Release();
        }
        // isHidden means "hidden": the world isn't controlled or the view was switched off.
        bool isHidden = !Config_Level.I.controlWorlds.Contains(holder.World) || !isViewActive;
        if (!isHidden)
        {
            switch (holder)
            {
                case Human _:
                case Beast _:
                case Derivant _:
                case Ship _:
                    // Humans, beasts, derivants and ships get a sprite-sheet body from the unit
                    // config's prefab. A missing sprite sheet config is logged, but the body is
                    // still bound.
                    ObjectPoolManager.Instance.Get<AnimalBody>(holder.unitLinker.unitConfig.prefab, true).OnEnable(delegate (AnimalBody _body)
                    {
                        Config_SpriteSheetAnim spriteSheetAnim = holder.unitLinker.SpriteSheetAnim;
                        if (spriteSheetAnim == null)
                        {
                            Debug.LogError(spriteSheetAnim, _body);
                        }
                        _body.unit = holder;
                        _body.spriteSheet.SetConfig(spriteSheetAnim);
                        _body.rotation = _body.materialHelper.transform.rotation;
                        unitView = _body;
                        // Also tracked in the shared static set until its disable callback removes
                        // it.
                        animalBodys.Add(_body);
                    }).OnDisable(delegate (AnimalBody _body)
                    {
                        unitView = null;
                        animalBodys.Remove(_body);
                    })
                        .StartUpImmediately();
                    break;
                default:
                {
                    // Resource nodes, buildings and rituals each get their own pooled view; other
                    // unit types are given none here.
                    if (!(holder is ResourceNode resourceNode))
                    {
                        if (!(holder is Building building))
                        {
                            if (holder is Ritual ritual)
                            {
                                ObjectPoolManager.Instance.Get<RitualView>(holder.unitLinker.unitConfig.prefab, true).OnEnable(delegate (RitualView _view)
                                {
                                    _view.Init(ritual);
                                    unitView = _view;
                                }).OnDisable(delegate
                                {
                                    unitView = null;
                                }).StartUpImmediately();
                            }
                        }
                        else
                        {
                            GameObject buildingPrefab;
                            if (building.config.WithLight)
                            {
                                buildingPrefab = Art_Level.I.buildingWithLightPrefab;
                            }
                            else
                            {
                                buildingPrefab = Art_Level.I.buildingWithoutLightPrefab;
                            }
                            ObjectPoolManager.Instance.Get<BuildingView>(buildingPrefab, true).OnEnable(delegate (BuildingView _view)
                            {
                                _view.Init(building);
                                unitView = _view;
                            }).OnDisable(delegate
                            {
                                unitView = null;
                            }).StartUpImmediately();
                        }
                    }
                    else
                    {
                        // Plants pick a prefab by body size, while minerals and mountains have
                        // fixed art; any other node type or size keeps the config's prefab.
                        GameObject prefab = holder.unitLinker.unitConfig.prefab;
                        switch (resourceNode.config.resourceNodeType)
                        {
                            case ResourceNodeType.Plant:
                                switch (resourceNode.config.bodySizeType)
                                {
                                    case BodySizeType.Small:
                                        prefab = Art_Level.I.herbPrefab;
                                        break;
                                    case BodySizeType.Middle:
                                        prefab = Art_Level.I.shrubsPrefab;
                                        break;
                                    case BodySizeType.Big:
                                        prefab = Art_Level.I.treePrefab;
                                        break;
                                }
                                break;
                            case ResourceNodeType.Mineral:
                                prefab = Art_Level.I.mineralPrefab;
                                break;
                            case ResourceNodeType.Mountain:
                                prefab = Art_Level.I.mountainPrefab;
                                break;
                        }
                        ObjectPoolManager.Instance.Get<ResourceNodeView>(prefab, true).OnEnable(delegate (ResourceNodeView _view)
                        {
                            _view.resourceNode = resourceNode;
                            unitView = _view;
                        }).OnDisable(delegate
                        {
                            unitView = null;
                        }).StartUpImmediately();
                    }
                    break;
                }
            }
            // These steps use the view that the enable callback above bound to unitView. The view
            // is placed at the unit's detail position on the ground plane before the snapshot is
            // derived from it.
            Vector2 detailPos = holder.unitLinker.GetDetailPos();
            unitView.Pos = new Vector3(detailPos.x, 0f, detailPos.y);
            unitView.RefreshTransform();
            unitView.RefreshStatus();
            CalculateViewSnapshot();
            if (holder.LifeStatus == LifeStatus.Dying)
            {
                unitView.SetDefaultAnim(AnimName.Dying);
            }
            // The Show event is skipped during level initialization and after loading, so views
            // that already exist do not replay their entrance.
            if (!_isLevelInit)
            {
                TriggerAnimEvent(AnimEventType.Show);
            }
        }
        // Buff and feature views follow the same hidden flag as the unit view.
        BuffHandler buffHandler = holder.unitLinker.buffHandler;
        if (buffHandler != null)
        {
            if (isHidden)
            {
                buffHandler.HideViews();
            }
            else
            {
                buffHandler.ShowViews();
            }
        }
        FeatureHandler featureHandler = holder.unitLinker.featureHandler;
        if (featureHandler != null)
        {
            if (isHidden)
            {
                featureHandler.HideViews();
            }
            else
            {
                featureHandler.ShowViews();
            }
        }
        OnPanelRefresh();
    }

    /// <summary>
    /// Syncs panels with state: with no showing view the unit panel is closed. Dying, or any buff
    /// marked for resident display, opens the panel and shows that section; otherwise the section
    /// is hidden.
    /// </summary>
    public void OnPanelRefresh()
    {
        if (!IsShowing && unitPanel != null)
        {
            UIManager.Instance.ClosePanel<Panel_Unit>(unitPanel, true);
        }
        if (IsShowing && holder.LifeStatus == LifeStatus.Dying)
        {
            TryOpenUnitPanel();
            unitPanel?.Show_Dying();
        }
        else if (unitPanel != null)
        {
            unitPanel.Hide_Dying();
        }
        BuffHandler buffHandler = holder.unitLinker.buffHandler;
        // Only buffs whose config flags them for resident display count here; other buffs never
        // open the panel.
        if (IsShowing && buffHandler != null && buffHandler.buffs.Where((Buff _buff) => _buff.config.isResidentShow).Count() > 0)
        {
            TryOpenUnitPanel();
            unitPanel?.Show_Status();
        }
        else if (unitPanel != null)
        {
            unitPanel.Hide_Status();
        }
        // Only buildings have a gathering panel; every other type stops here.
        Building building = holder as Building;
        if (!(building != null))
        {
            return;
        }
        // The gathering panel is opened at most once, while a showing building is gathering, and
        // closed when either condition ends.
        bool flag = IsShowing && building != null && building.isGathering;
        if (flag && gatheringPanel == null)
        {
            // The position is given as a callback, so the panel follows the unit: one unit above
            // the panel position along the view's up axis.
            UIManager.Instance.OpenPanel<Panel_Gathering>(new PanelRequest_Gathering
            {
                GetPos = () => holder.unitLinker.GetPanelViewPos() + holder.unitLinker.GetViewRotation() * Vector3.up * 1f,
                Building = building
            }, true).OnEnable(delegate (Panel_Gathering _panel)
            {
                gatheringPanel = _panel;
            }).OnDisable(delegate
            {
                gatheringPanel = null;
            })
                .StartUpImmediately();
        }
        else if (!flag && gatheringPanel != null)
        {
            UIManager.Instance.ClosePanel<Panel_Gathering>(gatheringPanel, true);
        }
    }

    /// <summary>
    /// Without a view the result is (0,0), so any action still runs with zero delay and the unit is
    /// not marked busy. With (0.2,0.5) the action fires after 0.2, and the unit stays busy until an
    /// unlock action runs after 0.5.
    /// </summary>
    public (float, float) TriggerAnimEvent(AnimEventType _animEvent, InvokeAction _invokeAction = null, float _ratio = 1f)
    {
        (float, float) result = default((float, float));
        if (unitView != null)
        {
            result = unitView.AnimEvent(_animEvent, _ratio);
        }
        if (_invokeAction != null)
        {
            InvokeActionControl.I.Invoke(result.Item1, _invokeAction);
        }
        // The busy count goes up here and is matched by the scheduled unlock action.
        if (result.Item2 > 0f)
        {
            holder.unitLinker.moveBehaviorHandler.busyCounter++;
            InvokeActionControl.I.Invoke(result.Item2, InvokeAction.CreateUnlockBusyKeyAction(holder));
        }
        return result;
    }

    public void SetFlipX(bool _isFlipX)
    {
        if (unitView != null)
        {
            unitView.SetFlipX(_isFlipX);
        }
    }

    /// <summary>
    /// Only living units with a view turn; a target left of the unit flips it. A target at exactly
    /// the same x leaves the facing unchanged.
    /// </summary>
    public void FaceTo(Vector3 _pos)
    {
        if (!(unitView == null) && holder.LifeStatus == LifeStatus.Alive)
        {
            float x = (_pos - holder.ViewPos).x;
            if (Mathf.Abs(x) > 0f)
            {
                unitView.SetFlipX(x < 0f);
            }
        }
    }

    /// <summary>
    /// Opens a panel only when none is open and the unit may have one. The callbacks keep unitPanel
    /// pointing at the live panel and clear it when the panel is disabled.
    /// </summary>
    public void TryOpenUnitPanel()
    {
        if (!(unitPanel != null) && !WithoutUnitPanel)
        {
            UIManager.Instance.OpenPanel<Panel_Unit>(new PanelRequest_Unit
            {
                Unit = holder
            }, true).OnEnable(delegate (Panel_Unit _panel)
            {
                unitPanel = _panel;
            }).OnDisable(delegate
            {
                unitPanel = null;
            })
                .StartUpImmediately();
        }
    }

    /// <summary>
    /// The snapshot is saved as last computed, not recomputed here.
    /// </summary>
    public Data Serialize()
    {
        return new Data
        {
            isHighlight = isHighlight,
            isSelected = isSelected,
            isViewActive = isViewActive,
            snapshot = snapshot.Serialize()
        };
    }

    /// <summary>
    /// Restores flags and snapshot only; OnAfterDeserialize must be called afterwards to rebuild
    /// the view.
    /// </summary>
    public void Deserialize(Data data)
    {
        isHighlight = data.isHighlight;
        isSelected = data.isSelected;
        isViewActive = data.isViewActive;
        snapshot.Deserialize(data.snapshot);
    }

    /// <summary>
    /// Rebuilds as level initialization so loaded units do not play their Show event.
    /// </summary>
    public void OnAfterDeserialize()
    {
        holder.unitLinker.RefreshView(_isLevelInit: true);
        OnPanelRefresh();
    }
}
