/*
 * Runs the in-level heads-up display. Each frame OnUpdateInternal refreshes the counters, the
 * faith sliders and the stage markers. It then rebuilds the onSubmit and onCancel actions from
 * whatever the pointer hovers (a unit, a society, or an ability's target area), fires them on
 * input, and drives camera zoom, pan and follow. Pooled UI elements (society tips, resident unit
 * tips, off-screen arrows, task lines, ability groups) are reused by index or by key, and spare
 * ones are hidden. Windows opened from the HUD go through Pause and Resume, which record one key
 * per window so game speed comes back only after the last window closes. OnInitInternal wires
 * listeners once, and OnOpenInternal, which builds the sandbox faith list that
 * InitFaithWorldPosCache reads, must run before any of the faith world-position getters.
 */
using DG.Tweening;
using GameModules.DtAnim;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_LevelHud : UI_Base<UIRequest_LevelHud>
{
    public TextMeshProUGUI timeText;
    public RectTransform timeArrow;
    public ToggleGroup speedToggleGroup;
    /// <summary>
    /// Each key is the time scale written to Level.I.targetTimeScale when its toggle turns on, and
    /// a key of 1 also completes the Play guide. Index 0 is the toggle that Pause and
    /// OnOpenInternal switch on. The UIPause, Speed_One and Speed_Two inputs select indices 0, 1
    /// and 2, so the list needs at least three entries.
    /// </summary>
    public List<SerializableKeyValue<int, Toggle>> speedToggles;
    public UIPart_IconText resourceNodeUI;
    public UIPart_IconText beastUI;
    public UIPart_IconText humanUI;
    public UIPart_IconText derivantUI;
    public UIPart_IconText societyUI;
    public UIPart_ArtifactItem artifactPrefab;

    public CanvasGroup screenTipCanvas;
    public TextMeshProUGUI screenTipText;

    public Toggle societyViewToggle;
    public Toggle beliefViewToggle;
    public Toggle societyUnitToggle;
    public Toggle beliefUnitToggle;
    public Toggle showBuffFeatureToggle;

    public Button btnPause;
    public Button btnRanking;

    public Image faithSlider;
    public Image painSlider;
    public Image sandBoxLoadSlider;
    public TextMeshProUGUI sandBoxLoadText;
    /// <summary>
    /// Pause and Resume set and clear one key per open window here, and read it as a bool to decide
    /// when to stop and restart the game speed.
    /// </summary>
    public MultiBool isPause = new();
    /// <summary>
    /// Maps a stage-boundary fill ratio in 0..1 to that sign's "Finish" child. UpdateStageSigns
    /// shows each child once the slider fill passes its key. These are separate from the lowercase
    /// olympionStageSigns list, which holds the sign components themselves.
    /// </summary>
    Dictionary<float, GameObject> OlympionStageSigns { get; } = new();
    Dictionary<float, GameObject> PaganismStageSigns { get; } = new();
    /// <summary>
    /// Filled by UpdateRoundInvadeData with each invasion event's share of the round duration, and
    /// compared against invadeSlider in UpdateView.
    /// </summary>
    Dictionary<float, GameObject> PaganInvadeStageSigns { get; } = new();

    public TextMeshProUGUI faithText;
    public TextMeshProUGUI painText;

    public Transform olympionStageSignPoint;
    public Transform paganismStageSignPoint;
    public List<GuideTipUI> guideUIs = new();
    /// <summary>
    /// Links a guide type to god abilities whose buttons show an arrow while the pointer is over
    /// that guide's tip in ShowGuideTip.
    /// </summary>
    public List<SerializableKeyValue<GuideType, Config_GodAbility>> guideAbilities = new();

    public UIPart_HUDBottomBtn godAbilityBtn;
    public UIPart_HUDBottomBtn godTaskBtn;

    public UIPart_HUDBottomBtn techTreeBtn;
    public UIPart_GodAbilitiesBox godAbilitiesBox;
    public UIPart_VHLayout godAbilitiesLayout;

    public TextMeshProUGUI cellInfoText;

    public Image invadeSlider;
    public DtAnimWrapper[] invadeEffectAnims;
    public Transform paganismAbilityPoint;

    public Transform invasionTrans;
    public List<RectTransform> invadeStageSigns;

    public Transform olympionStageEndSignPoint;
    public Transform paganismStageEndSignPoint;

    public GameObject rougeBottom;
    public GameObject sandBoxBottom;
    public GameObject sandBoxLoadObj;
    public GameObject sandBoxAbilitiesObj;
    public Transform sandBoxAbilityGroup;

    public UIPart_InfoPanel infoPanelUI;
    public UIPart_CollectUnitPanel collectUnitPanel;
    public UIPart_CollectUnitPanel societyPanel;
    public UIPart_EventTrigger olympainAddition;
    public UIPart_EventTrigger olympainMultiply;
    public UIPart_EventTrigger paganAddition;
    public UIPart_EventTrigger paganMultiply;
    public UIPart_EventTrigger bgEventTrigger;
    public SpriteRenderer rangeTip;
    public Color rangeTipEnableColor;
    public Color rangeTipDisableColor;
    public GameObject screenWarning;
    public UIPart_OutScreenTip outScreenTip;

    public List<UIPart_GodTaskButton> godTaskButtonUIs;
    public List<UIPart_Readable> collectUnitUIs;
    public List<Image> residentUnitTips;
    public List<UIPart_PaganAbility> paganismAbilities;
    public List<Button> interactions;

    /// <summary>
    /// True while the camera tracks CameraFollowReadable. It is set only from the follow toggle's
    /// listener, so turning the toggle off is the way to stop following.
    /// </summary>
    public bool isFollowReadable;
    /// <summary>
    /// Level.I.hourTime at the moment ScreenTip last showed text; OnUpdateInternal fades the tip
    /// out one game hour later.
    /// </summary>
    public float screenTipTime;
    /// <summary>
    /// Time.time of the last full refresh of the pooled world tips, which happens at most every 0.2
    /// seconds.
    /// </summary>
    public float lastUpdateAllViewTime;

    /// <summary>
    /// Per-frame cache of UI-to-world positions. Slot 0 is Olympian, slot 1 is paganism, and slot 2
    /// + faith.index belongs to each sandbox faith; m_frames holds the frame number each slot was
    /// last computed on.
    /// </summary>
    UnityEngine.Vector3[] m_positions = null;
    int[] m_frames = null;
    Transform[] m_sandboxBgTransforms = null;
    const int IDX_OLYMPIAN = 0;
    const int IDX_PAGANISM = 1;

    /// <summary>
    /// Sizes the position caches and collects the "Bg" transform of each sandbox faith's toggle. It
    /// reads sandBoxFaiths and sandBoxToggles, so it must run after OnOpenInternal has rebuilt
    /// them, which is why OnOpenInternal calls it last.
    /// </summary>
    public void InitFaithWorldPosCache()
    {
        // Sizing by the largest faith index, not by the faith count, lets faith.index address the
        // arrays directly. Example: if the largest index is 4, _faithMaxIndex is 5, the caches get
        // 2 + 5 = 7 slots, and the sandbox faiths use slots 2 to 6.
        int _faithMaxIndex = ConfigTables.I.faiths.Max((Config_Faith a) => a.index) + 1;
        int _cacheSize = IDX_PAGANISM + 1 + _faithMaxIndex;
        m_frames = new int[_cacheSize];
        m_positions = new UnityEngine.Vector3[_cacheSize];

        // Entries stay null for faiths that have no sandbox toggle; GetSandBoxFaithWorldPos must
        // only be asked about faiths in sandBoxFaiths.
        m_sandboxBgTransforms = new Transform[_faithMaxIndex];
        foreach (var f in ConfigTables.I.faiths)
        {
            int idx = this.sandBoxFaiths.IndexOf(f);
            if (idx != -1)
            {
                m_sandboxBgTransforms[f.index] = this.sandBoxToggles[idx].transform.parent.Find("Bg");
            }
        }
    }

    /// <summary>
    /// Converts a HUD element to a world point. It projects the element to the screen through the
    /// UI camera, then casts that screen point into the main camera's view at a fixed depth.
    /// </summary>
    private UnityEngine.Vector3 UIToWorldPos(Transform _uiTransform)
    {
        UnityEngine.Vector2 _screenPos = RectTransformUtility.WorldToScreenPoint(UIManager.Instance.ViewCamera, _uiTransform.position);
        // Depth is half the camera distance, capped at 100. Example: a camera distance of 60 gives
        // a depth of 30, and a distance of 400 gives 100.
        float _distanceFrom = UnityEngine.Mathf.Min(PlayerControl.I.CameraDistance / 2.0f, 100.0f);
        return UnityEngine.Camera.main.ScreenToWorldPoint(new UnityEngine.Vector3(
            _screenPos.x,
            _screenPos.y,
            _distanceFrom
        ));
    }

    /// <summary>
    /// Returns a cached world position for a slot, computing it at most once per frame however many
    /// callers ask during that frame.
    /// </summary>
    private UnityEngine.Vector3 GetFrameCachedWorldPos(int index,
        Transform t)
    {
        int frame = Time.frameCount;
        if (m_frames[index] == frame)
        {
            return m_positions[index];
        }

        UnityEngine.Vector3 pos = UIToWorldPos(t);

        m_frames[index] = frame;
        m_positions[index] = pos;

        return pos;
    }

    /// <summary>
    /// Picks the stage sign a faith effect should fly to. At or past the last stage it uses the end
    /// point. Otherwise it uses the sign for the current stage, clamped to the last sign that
    /// exists. Example: with 4 stages, index 3 returns endSign and index 1 returns signs[1]; with
    /// only 2 signs, index 2 returns signs[1].
    /// </summary>
    private Transform GetStageTransform(
        int index,
        int maxIndex,
        List<UIPart_EventTrigger> signs,
        Transform endSign)
    {
        if (index >= maxIndex - 1)
            return endSign;

        return signs[
            UnityEngine.Mathf.Min(index, signs.Count - 1)
        ].transform;
    }

    /// <summary>
    /// World point of the current Olympian stage marker, cached in slot 0 for the frame.
    /// </summary>
    public UnityEngine.Vector3 OlympionFaithWorldPos
    {
        get
        {
            Transform t = GetStageTransform(
                Level.I.olympionStageIndex,
                Level.I.processNodeData.duration.faithRequests.Count,
                this.olympionStageSigns,
                this.olympionStageEndSignPoint
            );

            return GetFrameCachedWorldPos(
                IDX_OLYMPIAN,
                t
            );
        }
    }

    /// <summary>
    /// World point of the current paganism stage marker, cached in slot 1 for the frame; it counts
    /// stages by PaganFaithStageCount.
    /// </summary>
    public UnityEngine.Vector3 PaganismFaithWorldPos
    {
        get
        {
            Transform t = GetStageTransform(
                Level.I.paganismStageIndex,
                Level.I.processNodeData.duration.PaganFaithStageCount,
                this.paganismStageSigns,
                this.paganismStageEndSignPoint
            );

            return GetFrameCachedWorldPos(
                IDX_PAGANISM,
                t
            );
        }
    }

    /// <summary>
    /// World point of a sandbox faith's tab background, cached per frame.
    /// </summary>
    public UnityEngine.Vector3 GetSandBoxFaithWorldPos(Config_Faith _faith)
    {
        int idx = _faith.index;
        // The offset of 2 skips the Olympian and paganism slots, matching the IDX_PAGANISM + 1
        // layout set up in InitFaithWorldPosCache.
        int cacheIndex = idx + 2;
        return GetFrameCachedWorldPos(
            cacheIndex,
            m_sandboxBgTransforms[idx]
        );
    }

    /// <summary>
    /// Replays the shake on the current Olympian stage sign. Nothing plays on the last stage, which
    /// has no sign of its own, and the index is clamped the same way as in GetStageTransform.
    /// </summary>
    public void ShakeOlympianFaithStagePoint()
    {
        if (Level.I.olympionStageIndex < Level.I.processNodeData.duration.faithRequests.Count - 1)
            this.olympionStageSignDtAnims[
                UnityEngine.Mathf.Min(Level.I.olympionStageIndex, this.olympionStageSigns.Count - 1)
            ].Replay();
    }

    /// <summary>
    /// Paganism version of the stage-sign shake; it counts stages by PaganFaithStageCount.
    /// </summary>
    public void ShakePaganismFaithStagePoint()
    {
        if (Level.I.paganismStageIndex < Level.I.processNodeData.duration.PaganFaithStageCount - 1)
            this.paganismStageSignDtAnims[
                UnityEngine.Mathf.Min(Level.I.paganismStageIndex, this.paganismStageSigns.Count - 1)].Replay();
    }
    /// <summary>
    /// One-time setup. It gathers child components into lists, turns template items into the first
    /// slot of their pools, and subscribes every button, toggle and pointer handler. Because the
    /// subscriptions use AddListener and +=, running it twice would attach each handler twice.
    /// </summary>
    protected override void OnInitInternal()
    {
        this.canvas = GetComponent<Canvas>();
        this.canvasRectTransform = this.canvas.GetComponent<RectTransform>();

        this.useIconImage.gameObject.SetActive(false);
        this.useCountText.gameObject.SetActive(false);
        this.canUseSign.gameObject.SetActive(false);

        // Orders the task buttons by their sibling index under their parents, so the list follows
        // the layout order instead of search order.
        this.godTaskButtonUIs = GetComponentsInChildren<UIPart_GodTaskButton>(true).GroupBy(a => a.transform.GetSiblingIndex()).OrderBy(a => a.Key).SelectMany(a => a).ToList();
        this.collectUnitUIs = GetComponentsInChildren<UIPart_Readable>(true).ToList();

        this.rightCellTips = rightCellTipObj.GetComponentsInChildren<SpriteRenderer>(true).Select(a => a.gameObject).ToList();
        this.wrongCellTips = wrongCellTipObj.GetComponentsInChildren<SpriteRenderer>(true).Select(a => a.gameObject).ToList();
        // The sign lists and their DtAnimWrapper lists are built from the same sequence, so index
        // i of one matches index i of the other for the shake methods.
        this.olympionStageSigns = this.olympionStageSignPoint.GetComponentsInChildren<UIPart_EventTrigger>(true).ToList();
        this.olympionStageSignDtAnims = this.olympionStageSigns.Select(a => a.GetComponentInChildren<DtAnimWrapper>()).ToList();
        this.paganismStageSigns = this.paganismStageSignPoint.GetComponentsInChildren<UIPart_EventTrigger>(true).ToList();
        this.paganismStageSignDtAnims = this.paganismStageSigns.Select(a => a.GetComponentInChildren<DtAnimWrapper>()).ToList();
        this.societyTips = this.worldTipsObj.GetComponentsInChildren<UIPart_SocietyTip>(true).ToList();
        this.paganismAbilities = this.paganismAbilityPoint.GetComponentsInChildren<UIPart_PaganAbility>(true).ToList();
        this.interactions = this.interactionsObj.GetComponentsInChildren<Button>(true).ToList();

        // Each template becomes slot 0 of its pool and is hidden. Later refreshes clone it beside
        // itself whenever more items are needed.
        this.artifactItems = new() { this.artifactPrefab };
        this.artifactPrefab.gameObject.SetActive(false);

        this.residentUnitTips = new() { residentUnitTip };
        this.residentUnitTip.gameObject.SetActive(false);

        this.godTaskTips = new() { this.taskTipItem };
        this.taskTipItem.gameObject.SetActive(false);
        this.taskTipsShowPart.SetActive(true);
        this.btnShowTaskTip.gameObject.SetActive(false);

        this.guideTips = new() { this.guideTip };
        this.guideTip.gameObject.SetActive(false);

        // Opening the HUD starts with no pause keys held.
        this.isPause.Clear();

        // isHoverBg gates almost all map input in OnUpdateInternal and UseAbility. Society and
        // resident tips also set it on pointer enter, so hovering them still counts as hovering
        // the map.
        this.bgEventTrigger.OnPointerEnter += _ => { this.isHoverBg = true; };
        this.bgEventTrigger.OnPointerExit += _ => { this.isHoverBg = false; };
        // Dragging records where the drag started in world space, so CameraControl can move the
        // focus by the mouse's offset from that point. It also stops camera follow so the two
        // movements don't fight.
        this.bgEventTrigger.OnBeginDrag += _ =>
        {
            this.isDragging = true;
            this.lastWorldPos = PlayerControl.I.MouseWorldPos;
            this.infoPanelUI.followToggle.isOn = false;
        };
        this.bgEventTrigger.OnEndDrag += _ => { this.isDragging = false; };
        // The press position is kept so the click handler can tell a click from the end of a drag.
        this.bgEventTrigger.OnPointerDown += a =>
        {
            if (a != null)
            {
                this.m_pointerDownPos = a.position;
            }
        };

        // A click fires onSubmit or onCancel, which OnUpdateInternal rebuilds every frame. Clicks
        // are ignored if the pointer travelled more than 10 pixels since it was pressed, so
        // releasing a camera drag does not also select or cast.
        this.bgEventTrigger.OnPointerClick += a =>
        {
            if (a != null)
            {
                var pd = a;
                if (Vector2.Distance(this.m_pointerDownPos, pd.position) > 10.0f)
                    return;

                // Left click confirms and right click cancels, the same actions the UISubmit and
                // UICancel inputs fire.
                switch (pd.button)
                {
                    case PointerEventData.InputButton.Left:
                        this.onSubmit?.Invoke();
                        break;
                    case PointerEventData.InputButton.Right:
                        this.onCancel?.Invoke();
                        break;
                }
            }
        };

        // Opens the sandbox or the normal ability window. Any ability being aimed is cancelled,
        // and the game pauses under the "Ability" key until that window's OnClose resumes the same
        // key.
        this.godAbilityBtn.button.onClick.AddListener(() =>
        {
            if (Level.I.IsSandBox)
            {
                UIManager.Instance.StackView(new UIRequest_SandBoxAbility() { OnClose = () => { this.Resume("Ability"); } });
            }
            else
            {
                UIManager.Instance.StackView(new UIRequest_GodAbility() { OnClose = () => { this.Resume("Ability"); } });
            }
            this.EndUse();
            this.Pause("Ability");
        });
        // A new-task tip opens the popup view, otherwise the full task view. Each pauses and
        // resumes under its own key, so the two never release each other's pause.
        this.godTaskBtn.button.onClick.AddListener(() =>
        {
            if (PlayerControl.I.TaskNewTip)
            {
                this.Pause("TaskPopup");
                UIManager.Instance.StackView(new UIRequest_GodTaskPopup() { OnClose = () => { this.Resume("TaskPopup"); } });
            }
            else
            {
                this.Pause("Task");
                UIManager.Instance.StackView(new UIRequest_GodTask() { OnClose = () => { this.Resume("Task"); } });
            }
            this.EndUse();
        });
        // The tech tree preselects Level.I.techTreeSociety only while that society is still alive.
        // The field is cleared afterwards so the next plain open starts without a preset.
        this.techTreeBtn.button.onClick.AddListener(() =>
        {

            if (Level.I.techTreeSociety != null && Level.I.techTreeSociety.isAlive)
            {
                UIManager.Instance.GetView<UI_TechTree>().selectSociety = Level.I.techTreeSociety;
            }
            UIManager.Instance.StackView(new UIRequest_TechTree() { OnClose = () => { this.Resume("TechTree"); } });
            this.EndUse();

            Level.I.techTreeSociety = null;
            this.Pause("TechTree");
        });
        // Follow only works for readables in the main world. Otherwise a tip is shown and the
        // toggle is set back off, which calls this listener again with false and clears
        // isFollowReadable.
        this.infoPanelUI.followToggle.onValueChanged.AddListener(
        a =>
        {
            if (a)
            {
                if (PlayerControl.I.CurrentReadable.World != Config_Level.I.mainWorld)
                {
                    this.ShowTip(Config_LocalizedText.I.cantFollowWorld.Text.Text);
                    this.infoPanelUI.followToggle.isOn = false;
                }
                else
                {
                    this.CameraFollowReadable = PlayerControl.I.CurrentReadable;
                    this.isFollowReadable = true;
                }
            }
            else
            {
                this.isFollowReadable = false;
            }
        });
        // Keeps PlayerControl.I.collectReadables in step with the collect toggle, without
        // duplicates, then redraws the collected-unit panel.
        this.infoPanelUI.collectToggle.onValueChanged.AddListener(
        a =>
        {
            if (a)
            {
                if (!PlayerControl.I.collectReadables.Contains(PlayerControl.I.CurrentReadable))
                {
                    PlayerControl.I.collectReadables.Add(PlayerControl.I.CurrentReadable);
                }
            }
            else
            {
                if (PlayerControl.I.collectReadables.Contains(PlayerControl.I.CurrentReadable))
                {
                    PlayerControl.I.collectReadables.Remove(PlayerControl.I.CurrentReadable);
                }
            }
            this.RefreshCollectUnitPanel();
        });

        // Each listener closes over its own entry, because a C# foreach variable is fresh on every
        // pass.
        foreach (var toggle in this.speedToggles)
        {
            toggle.value.onValueChanged.AddListener(a =>
            {
                if (a == true)
                {
                    Level.I.targetTimeScale = toggle.key;
                    if (toggle.key == 1)
                    {
                        Level.I.CompleteGuide(GuideType.Play);
                    }
                }
            });
        }
        // Hides every cell tip left over from the scene before the HUD first shows.
        this.HighlightCells(null, null);
        this.resourceNodeUI.iconImage.sprite = Config_Level.I.resouceNodeUnitConfig.uiIcon;
        this.beastUI.iconImage.sprite = Config_Level.I.beastUnitConfig.uiIcon;
        this.humanUI.iconImage.sprite = Config_Level.I.humanUnitConfig.uiIcon;
        this.derivantUI.iconImage.sprite = Config_Level.I.derivantUnitConfig.uiIcon;
        this.societyUI.iconImage.sprite = Art_Level.I.societyIcon;
        // Detail callbacks run each time the tooltip opens, so the per-type counts are live. The
        // text is the config description followed by one "name:count" line per config key in the
        // unit dictionary.
        this.resourceNodeUI.EventTrigger.SetDetail(() =>
        {
            string str = Config_Level.I.resouceNodeUnitConfig.Description.Text;
            foreach (KeyValuePair<Config_ResourceNode, HashSet<ResourceNode>> valuePair in UnitControl.I.worldResourceNodeDict)
            {
                str += $"\n{valuePair.Key.DisplayName.Text}:{valuePair.Value.Count}";
            }

            return new Detail()
            {
                title = Config_Level.I.resouceNodeUnitConfig.DisplayName.Text ?? "",
                description = str
            };
        }, null, DetailDirection.Down, 2.0f, new Vector2(8.0f, 0.0f));
        this.beastUI.EventTrigger.SetDetail(() =>
        {
            string str = Config_Level.I.beastUnitConfig.Description.Text;
            foreach (KeyValuePair<Config_Beast, List<Beast>> valuePair in UnitControl.I.worldBeastDict)
            {
                str += $"\n{valuePair.Key.DisplayName.Text}:{valuePair.Value.Count}";
            }

            return new Detail()
            {
                title = Config_Level.I.beastUnitConfig.DisplayName.Text ?? "",
                description = str
            };
        }, null, DetailDirection.Down, 2.0f, new Vector2(8.0f, 0.0f));
        this.humanUI.EventTrigger.SetDetail(() =>
        {
            string str = Config_Level.I.humanUnitConfig.Description.Text;
            foreach (KeyValuePair<Config_Faith, List<Human>> valuePair in UnitControl.I.worldFaithHumanDict)
            {
                str += $"\n{valuePair.Key.DisplayName.Text}:{valuePair.Value.Count}";
            }

            return new Detail()
            {
                title = Config_Level.I.humanUnitConfig.DisplayName.Text ?? "",
                description = str
            };
        }, null, DetailDirection.Down, 2.0f, new Vector2(8.0f, 0.0f));
        this.derivantUI.EventTrigger.SetDetail(() =>
        {
            string str = Config_Level.I.derivantUnitConfig.Description.Text;
            foreach (KeyValuePair<Config_Derivant, List<Derivant>> valuePair in UnitControl.I.worldDerivantDict)
            {
                str += $"\n{valuePair.Key.DisplayName.Text}:{valuePair.Value.Count}";
            }

            return new Detail()
            {
                title = Config_Level.I.derivantUnitConfig.DisplayName.Text ?? "",
                description = str
            };
        }, null, DetailDirection.Down, 2.0f, new Vector2(8.0f, 0.0f));
        this.societyUI.EventTrigger.SetDetail(() =>
        {
            string str = Art_Level.I.societyDetail.Description.Text;
            foreach (Society society in SocietyControl.I.OrderSocieties)
                str += $"\n{society.DisplayName}:{society.humans.Count}";

            return new Detail()
            {
                title = Art_Level.I.societyDetail.DisplayName.Text ?? "",
                description = str
            };
        }, null, DetailDirection.Down, 2.0f, new Vector2(8.0f, 0.0f));

        // Clicking a counter cycles through that unit type in the main world. FindIndex gives -1
        // when the current readable is not in the list, so (-1 + 1) % n starts at the first unit;
        // otherwise it moves to the next and wraps. Example with 3 units: current at index 2 goes
        // to 0.
        this.resourceNodeUI.EventTrigger.OnPointerClick += (a) =>
        {
            var units = UnitControl.I.GetAllUnits(new List<Config_World>() { Config_Level.I.mainWorld }, UnitBasicType.ResourceNode);
            if (units.Count > 0)
            {
                int index = units.FindIndex(u => u == PlayerControl.I.CurrentReadable);
                index = (index + 1) % units.Count;
                this.StartRead(units[index], true);
            }
        };
        this.beastUI.EventTrigger.OnPointerClick += (a) =>
        {
            var units = UnitControl.I.GetAllUnits(new List<Config_World>() { Config_Level.I.mainWorld }, UnitBasicType.Beast);
            if (units.Count > 0)
            {
                int index = units.FindIndex(u => u == PlayerControl.I.CurrentReadable);
                index = (index + 1) % units.Count;
                this.StartRead(units[index], true);
            }
        };
        // Humans and derivants are taken directly from the main-world dictionaries, not through
        // GetAllUnits; the cycling rule is the same.
        this.humanUI.EventTrigger.OnPointerClick += (a) =>
        {
            var units = UnitControl.I.worldHumans[Config_Level.I.mainWorld];
            if (units.Count > 0)
            {
                int index = units.FindIndex(u => u == PlayerControl.I.CurrentReadable);
                index = (index + 1) % units.Count;
                this.StartRead(units[index], true);
            }
        };
        this.derivantUI.EventTrigger.OnPointerClick += (a) =>
        {
            var units = UnitControl.I.worldDerivants[Config_Level.I.mainWorld];
            if (units.Count > 0)
            {
                int index = units.FindIndex(u => u == PlayerControl.I.CurrentReadable);
                index = (index + 1) % units.Count;
                this.StartRead(units[index], true);
            }
        };
        // Cycles through SocietyControl.I.OrderSocieties with the same wrap-around rule.
        this.societyUI.EventTrigger.OnPointerClick += (a) =>
        {
            var units = SocietyControl.I.OrderSocieties;
            if (units.Count > 0)
            {
                int index = units.FindIndex(u => u == PlayerControl.I.CurrentReadable);
                index = (index + 1) % units.Count;
                this.StartRead(units[index], true);
            }
        };
        this.btnShowTaskTip.onClick.AddListener(() =>
        {
            this.taskTipsShowPart.SetActive(true);
            this.btnShowTaskTip.gameObject.SetActive(false);
        });
        this.btnHideTaskTip.onClick.AddListener(() =>
        {
            this.taskTipsShowPart.SetActive(false);
            this.btnShowTaskTip.gameObject.SetActive(true);
        });
        // Map view and unit view each have a pair of toggles. Turning either one off writes None,
        // so the resulting view type depends on the order in which toggles report changes.
        this.societyViewToggle.onValueChanged.AddListener(a =>
        {
            if (a)
            {
                Level.I.CurMapViewType = MapViewType.Society;
            }
            else
            {
                Level.I.CurMapViewType = MapViewType.None;
            }
        });
        this.beliefViewToggle.onValueChanged.AddListener(a =>
        {
            if (a)
            {
                Level.I.CurMapViewType = MapViewType.Belief;
            }
            else
            {
                Level.I.CurMapViewType = MapViewType.None;
            }
        });
        // The buff/feature toggle shows or hides the whole shared panel canvas.
        this.showBuffFeatureToggle.onValueChanged.AddListener(a =>
        {
            if (a)
            {
                UIManager.Instance.PanelCanvas.enabled = true;
            }
            else
            {
                UIManager.Instance.PanelCanvas.enabled = false;
            }
        });
        this.societyUnitToggle.onValueChanged.AddListener(a =>
        {
            if (a)
            {
                Level.I.CurUnitViewType = UnitViewType.Society;
            }
            else
            {
                Level.I.CurUnitViewType = UnitViewType.None;
            }
        });
        this.beliefUnitToggle.onValueChanged.AddListener(a =>
        {
            if (a)
            {
                Level.I.CurUnitViewType = UnitViewType.Belief;
            }
            else
            {
                Level.I.CurUnitViewType = UnitViewType.None;
            }
        });
        // Pause button: pauses under "Pause" and resumes when the pause menu closes.
        // OnUpdateInternal opens the same menu for the UIExit input.
        this.btnPause.onClick.AddListener(() =>
        {
            this.Pause("Pause");
            UIManager.Instance.StackView(new UIRequest_PauseMenu() { OnClose = () => { this.Resume("Pause"); } });
        });
        this.btnRanking.onClick.AddListener(() =>
        {
            this.Pause("Ranking");
            UIManager.Instance.StackView(new UIRequest_SearchRanking() { OnClose = () => { this.Resume("Ranking"); } });
        });

        // The search leaves out inactive children, so only the toggles under "Tag" that are active
        // at init time are managed. OnOpenInternal uses one toggle per sandbox faith plus one more
        // for artifacts.
        this.sandBoxToggles = this.sandBoxBottom.transform.Find("Tag").GetComponentsInChildren<Toggle>().ToList();
        // The scene's single ability group is the first entry of the sandbox group pool, and
        // RefreshAbilities clones it as needed.
        this.sandBoxAbilityGroups = new List<Transform>() { this.sandBoxAbilityGroup };
    }

    private Vector2 m_pointerDownPos;
    /// <summary>
    /// Only empties the tracking lists; no highlight setters are called. The next UpdateHighlight
    /// therefore treats every unit passed to it as newly highlighted.
    /// </summary>
    public void ResetData()
    {
        this.preHighlightUnits.Clear();
        this.highlightUnits.Clear();
        this.highlightSocieties.Clear();
    }
    /// <summary>
    /// Once a level finishes loading, the collected units and artifacts may have changed, so both
    /// panels are redrawn.
    /// </summary>
    public void OnLevelLoadCompleted()
    {
        this.RefreshCollectUnitPanel();
        this.RefreshArtifacts();
    }
    public void RefreshCollectUnitPanel()
    {
        this.collectUnitPanel.RefreshView(PlayerControl.I.collectReadables);
    }
    /// <summary>
    /// Runs each time the HUD opens. It resets highlight state, fills every pooled panel once,
    /// starts paused with time scale 0, rebuilds the stage signs and sandbox tabs for the current
    /// level, and finally sizes the faith position caches.
    /// </summary>
    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();

        // cameraTargetDistance starts at the current camera distance so the first SmoothDamp in
        // CameraControl does not jump.
        this.ResetData();
        this.cameraTargetDistance = PlayerControl.I.CameraDistance;
        this.RefreshArtifacts();
        this.RefreshAbilities();
        this.RefreshTasks();
        this.RefreshSocietyTips();
        this.RefreshResidentUnitTips();
        this.RefreshOutScreenTips();
        this.RefreshFaithModifty();
        this.UpdateView(true);
        this.tipUI.Hide();
        this.HideGuideTips();
        this.RefreshCollectUnitPanel();
        this.infoPanelUI.gameObject.SetActive(true);
        // Selecting the first speed toggle and forcing the target time scale to 0 makes every
        // level open paused.
        this.speedToggles[0].value.isOn = true;
        Level.I.targetTimeScale = 0.0f;

        {
            // There is one Olympian sign per stage boundary, which is faithRequests.Count - 1
            // signs; the last stage uses the end point. The ratio key is (i + 1) / stage count.
            // Example: with 4 requests the signs sit at 0.25, 0.5 and 0.75 and any extra signs are
            // hidden.
            this.OlympionStageSigns.Clear();

            for (int i = 0; i < this.olympionStageSigns.Count; i++)
            {
                if (i < Level.I.processNodeData.duration.faithRequests.Count - 1)
                {
                    UIPart_EventTrigger stageSignUI = this.olympionStageSigns[i];

                    stageSignUI.gameObject.SetActive(true);
                    // Copies i so each sign's detail callback reports its own stage, not the
                    // loop's final value.
                    int index = i;
                    stageSignUI.SetDetail(() =>
                    {
                        return new Detail()
                        {
                            title = string.Format(Config_LocalizedText.I.olympionStageTitle.Text.Text, index + 1),
                            description = string.Format(Config_LocalizedText.I.olympionStageDesciption.Text.Text, Level.I.processNodeData.duration.GetTotalFaith(index), Config_LocalizedText.I.uiFaithStageReward.Text.Text),
                        };
                    }, null, DetailDirection.Up);

                    this.OlympionStageSigns.Add(((index + 1) * 1.0f) / Level.I.processNodeData.duration.faithRequests.Count, stageSignUI.transform.Find("Finish").gameObject);
                }
                else
                {
                    this.olympionStageSigns[i].gameObject.SetActive(false);
                }
            }
        }

        {
            // Pagan signs follow the same rule using PaganFaithStageCount. Their detail also shows
            // how many stages remain after that one, which is PaganFaithStageCount - index - 1.
            this.PaganismStageSigns.Clear();

            for (int i = 0; i < this.paganismStageSigns.Count; i++)
            {
                if (i < Level.I.processNodeData.duration.PaganFaithStageCount - 1)
                {
                    UIPart_EventTrigger stageSignUI = this.paganismStageSigns[i];

                    stageSignUI.gameObject.SetActive(true);
                    int index = i;
                    stageSignUI.SetDetail(() =>
                    {
                        return new Detail()
                        {
                            title = string.Format(Config_LocalizedText.I.paganismStageTitle.Text.Text, index + 1),
                            description = string.Format(Config_LocalizedText.I.paganismStageDesciption.Text.Text, Level.I.processNodeData.duration.GetTotalPaganFaith(index), Level.I.processNodeData.duration.PaganFaithStageCount - index - 1),
                        };
                    }, null, DetailDirection.Up);

                    this.PaganismStageSigns.Add(((index + 1) * 1.0f) / Level.I.processNodeData.duration.PaganFaithStageCount, stageSignUI.transform.Find("Finish").gameObject);
                }
                else
                {
                    this.paganismStageSigns[i].gameObject.SetActive(false);
                }
            }
        }

        // If a readable was still open from the last session, its selection is cleared and the
        // info panel hidden.
        this.EndRead(null);

        this.screenTipCanvas.alpha = 0.0f;

        // Default views are the society map view with belief unit icons. The level fields are also
        // written directly, in case a toggle was already in that state and fires no change.
        this.societyViewToggle.isOn = true;
        this.societyUnitToggle.isOn = false;
        this.beliefUnitToggle.isOn = true;
        this.showBuffFeatureToggle.isOn = true;

        Level.I.CurMapViewType = MapViewType.Society;
        Level.I.CurUnitViewType = UnitViewType.Belief;

        UIManager.Instance.PanelCanvas.enabled = true;

        this.guideObj.gameObject.SetActive(false);

        // Places the invasion event markers and the pagan ability icons for the current round.
        this.UpdateRoundInvadeData();
        this.godTaskBtn.gameObject.SetActive(!Level.I.IsSandBox);

        // Sandbox levels show the sandbox bottom bar and hide the task button; other levels show
        // rougeBottom.
        this.rougeBottom.SetActive(!Level.I.IsSandBox);
        this.sandBoxBottom.SetActive(Level.I.IsSandBox);
        this.sandBoxFaiths = new List<Config_Faith>();
        // Sandbox faiths are every Olympian faith plus the unlocked ones, ordered by index. At
        // least one must exist, because the first becomes the selected faith.
        foreach (var faith in ConfigTables.I.faiths.Where(a => a.IsOlympion || Samsara.I.SandBoxUnlockFaiths.Contains(a)).OrderBy(a => a.index))
        {
            this.sandBoxFaiths.Add(faith);
        }
        this.curSandBoxSelectFaith = this.sandBoxFaiths[0];

        // Binds one tab per sandbox faith and hides the tabs beyond that count. RemoveAllListeners
        // is needed because this runs on every open, and the old closures would otherwise keep
        // firing with stale faiths.
        for (int i = 0; i < this.sandBoxToggles.Count; i++)
        {
            if (i < this.sandBoxFaiths.Count)
            {
                Config_Faith faith = this.sandBoxFaiths[i];
                this.sandBoxToggles[i].transform.parent.gameObject.SetActive(true);
                this.sandBoxToggles[i].transform.parent.Find("Bg").gameObject.SetActive(true);
                this.sandBoxToggles[i].GetComponentInChildren<TextMeshProUGUI>().text = faith.DisplayName.Text;
                this.sandBoxToggles[i].onValueChanged.RemoveAllListeners();
                this.sandBoxToggles[i].onValueChanged.AddListener(a =>
                {
                    if (a)
                    {
                        this.curSandBoxSelectFaith = faith;
                        this.sandBoxAbilitiesObj.SetActive(true);
                        this.RefreshAbilities();
                    }
                });
            }
            else
            {
                this.sandBoxToggles[i].transform.parent.gameObject.SetActive(false);
            }
        }
        // The tab right after the last faith becomes the artifact tab with its background hidden,
        // so sandBoxToggles must hold at least one more toggle than sandBoxFaiths.
        this.sandBoxToggles[this.sandBoxFaiths.Count].transform.parent.gameObject.SetActive(true);
        this.sandBoxToggles[this.sandBoxFaiths.Count].transform.parent.Find("Bg").gameObject.SetActive(false);
        this.sandBoxToggles[this.sandBoxFaiths.Count].GetComponentInChildren<TextMeshProUGUI>().text = Config_LocalizedText.I.artifct.Text.Text;
        this.sandBoxToggles[this.sandBoxFaiths.Count].onValueChanged.RemoveAllListeners();
        // This tab keeps isSelectArtifactTag in step with its state, so RefreshAbilities can
        // choose between artifact groups and faith groups.
        this.sandBoxToggles[this.sandBoxFaiths.Count].onValueChanged.AddListener(a =>
        {
            this.isSelectArtifactTag = a;
            if (a)
            {
                this.sandBoxAbilitiesObj.SetActive(true);
                this.RefreshAbilities();
            }
        });
        // Sets the first faith tab on without notifying listeners, so no refresh runs before
        // InitFaithWorldPosCache below.
        this.sandBoxToggles[0].SetIsOnWithoutNotify(true);
        this.isSelectArtifactTag = false;

        // Must come after sandBoxFaiths is rebuilt, because the sandbox background transforms are
        // looked up from it.
        this.InitFaithWorldPosCache();
    }
    /// <summary>
    /// Closing the HUD cancels any ability being aimed and closes the info panel.
    /// </summary>
    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        this.EndUse();
        this.EndRead(null);
    }
    /// <summary>
    /// Per-frame loop. It updates the view, clears onSubmit and onCancel, and rebuilds them from
    /// the current hover or aiming state. Only then does it fire them for the submit, cancel, exit
    /// and pause inputs, before moving the camera and repositioning world tips. Clearing first
    /// matters because the hover branches add to onSubmit with +=.
    /// </summary>
    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        // Faith sliders are left untouched while the level is loading.
        this.UpdateView(!Level.I.IsLoading);

        // The actions only live for one frame; every branch below adds back the ones that apply
        // right now.
        this.onSubmit = this.onCancel = null;
        this.cellInfoText.text = "";

        this.sandBoxLoadObj.SetActive(Level.I.IsLoading);
        this.sandBoxAbilitiesObj.SetActive(!Level.I.IsLoading);

        // 使用能力判定
        if (this.usingGodAbility != null)
        {
            // While an ability is being aimed, UseAbility owns highlighting, onSubmit and
            // onCancel, and normal unit picking is skipped.
            this.UseAbility();
        }
        else
        {
            if (this.isHoverBg && !Level.I.IsLoading)
            {
                // Shows the hovered cell's position, biome and terrain values, or stays empty when
                // the pointer is off the map.
                MapPoint _mousePoint = Map.I.GetMapPoint(PlayerControl.I.MouseCellPos);
                if (_mousePoint != null)
                {
                    this.cellInfoText.text = $"{_mousePoint.pos} {_mousePoint.biome}\n{Config_LocalizedText.I.uiAltitude.Text.Text}:{_mousePoint.data.altitude} {Config_LocalizedText.I.uiTemperature.Text.Text}:{_mousePoint.data.temperature} {Config_LocalizedText.I.uiFertility.Text.Text}:{_mousePoint.data.fertility} {Config_LocalizedText.I.uiRoad.Text.Text}:{_mousePoint.data.roadValue}";
                }

                // Outside the thumbnail view, the unit drawn under the pointer is picked pixel by
                // pixel and becomes the submit target.
                if (!PlayerControl.I.IsThumb)
                {
                    this.HighlightSocieties(null);

                    UnitBase _targetUnit = this.GetMouseUnit();
                    if (_targetUnit != null)
                    {
                        this.HighlightUnits(new List<UnitBase>() { _targetUnit });
                        this.onSubmit += () =>
                        {
                            this.StartRead(_targetUnit, false);
                        };
                    }
                    else
                    {
                        this.HighlightUnits(null);
                    }
                }
                else if (Level.I.CurMapViewType == MapViewType.Society)
                {
                    // In the thumbnail society view, the target is a society whose view grids
                    // contain the hovered grid. When several overlap, the one after the current
                    // readable is chosen: IndexOf gives -1 when the readable is not one of them,
                    // which picks index 0.
                    this.HighlightUnits(null);

                    var grid = Map.I.GetMapGridWithPos(PlayerControl.I.MouseCellPos);
                    List<Society> socities = SocietyControl.GetSocieties((a) => a.ViewGrids.Contains(grid));
                    if (socities.Count > 0)
                    {
                        int index = (socities.IndexOf(PlayerControl.I.CurrentReadable as Society) + 1) % socities.Count;
                        this.HighlightSocieties(new List<Society>() { socities[index] });
                        this.onSubmit += () =>
                        {
                            this.StartRead(socities[index], false);
                        };
                    }
                    else
                    {
                        this.HighlightSocieties(null);
                    }
                }
            }
            else
            {
                this.HighlightUnits(null);
                this.HighlightSocieties(null);
            }

            // While the info panel is open, cancel closes it; this replaces any cancel set earlier
            // in the frame.
            if (this.isReading)
            {
                this.onCancel = () =>
                {
                    this.EndRead(null);
                };
            }
        }

        if (UIManager.Instance.IsButtonDown("UISubmit"))
        {
            this.onSubmit?.Invoke();
        }
        if (UIManager.Instance.IsButtonDown("UICancel"))
        {
            this.onCancel?.Invoke();
        }

        this.btnPause.interactable = !Level.I.IsLoading;
        // The pause menu opens on UIExit only if nothing this frame claimed cancel, so the first
        // press clears a selection or an aimed ability instead.
        if (this.onCancel == null && !Level.I.IsLoading && UIManager.Instance.IsButtonDown("UIExit"))
        {
            this.Pause("Pause");
            UIManager.Instance.StackView(new UIRequest_PauseMenu() { OnClose = () => { this.Resume("Pause"); } });
        }

        if (UIManager.Instance.IsButtonDown("UIPause"))
        {
            // UIPause toggles the game speed. If the game is running, the current speed toggle is
            // remembered and the pause toggle chosen. If it is paused, the remembered toggle comes
            // back, or speed 1 when none was remembered or it was the pause toggle.
            if (!this.speedToggles[0].value.isOn)
            {
                this.inputPauseBeforeSpeedToggle = this.speedToggleGroup.GetFirstActiveToggle();
                this.speedToggles[0].value.isOn = true;
            }
            else if (this.inputPauseBeforeSpeedToggle != null && this.inputPauseBeforeSpeedToggle != this.speedToggles[0].value)
            {
                this.inputPauseBeforeSpeedToggle.isOn = true;
            }
            else
            {
                this.speedToggles[1].value.isOn = true;
            }
        }
        // Direct speed inputs select toggle 1 or 2 and bypass the remembered toggle.
        if (UIManager.Instance.IsButtonDown("Speed_One"))
        {
            this.speedToggles[1].value.isOn = true;
        }
        if (UIManager.Instance.IsButtonDown("Speed_Two"))
        {
            this.speedToggles[2].value.isOn = true;
        }

        // 摄像机控制
        this.CameraControl();

        // World tips show only in the thumbnail view and building interaction buttons only outside
        // it.
        this.worldTipsObj.SetActive(PlayerControl.I.IsThumb);
        this.interactionsObj.SetActive(!PlayerControl.I.IsThumb);
        // Lists are rebuilt at most every 0.2 seconds, and tips are only repositioned in between.
        // Example: with the last rebuild at 10.0, frames at 10.15 only reposition and the frame at
        // 10.21 rebuilds.
        bool _isUpdateAll = this.lastUpdateAllViewTime + 0.2f < Time.time;
        if (_isUpdateAll) this.lastUpdateAllViewTime = Time.time;
        this.RefreshSocietyTips(_isUpdateAll);
        this.RefreshResidentUnitTips(_isUpdateAll);
        this.RefreshOutScreenTips(_isUpdateAll);
        this.RefreshTasks(_isUpdateAll);
        // Alpha reaches exactly 1 only when ScreenTip's fade-in has finished; one game hour after
        // the tip was set, it fades out over 0.3 seconds.
        if (this.screenTipCanvas.alpha == 1.0f)
        {
            if (this.screenTipTime + 1.0f < Level.I.hourTime)
            {
                this.screenTipCanvas.DOKill();
                this.screenTipCanvas.DOFade(0.0f, 0.3f);
            }
        }

        // Sandbox tabs cannot be clicked while loading, and each faith tab's "Bg/FaithPoint" text
        // shows that faith's current points, with 0 when it has none.
        for (int i = 0; i < this.sandBoxToggles.Count; i++)
        {
            this.sandBoxToggles[i].interactable = !Level.I.IsLoading;
            var loadText = this.sandBoxToggles[i].transform.parent.Find("Bg/FaithPoint").GetComponent<TextMeshProUGUI>();
            if (i < this.sandBoxFaiths.Count)
            {
                loadText.text = Level.I.faithPoints.GetValueOrDefault(this.sandBoxFaiths[i]).ToString() ?? "";
            }
        }
    }

    public bool isReading = false;
    /// <summary>
    /// Zoom, drag, follow and pan for the map camera. Drag takes precedence over follow, and follow
    /// over keyboard pan.
    /// </summary>
    void CameraControl()
    {
        if (this.isHoverBg)
        {
            // 缩放
            float scrollInput = Input.GetAxis("Mouse ScrollWheel");
            // Zoom is proportional to the target distance so each wheel step feels the same near
            // and far. Example: speed 0.5, wheel 0.1, distance 40 gives +2, so 42, clamped to the
            // camera limits.
            float zoomChange = Config_Level.I.cameraZoomSpeed * scrollInput * this.cameraTargetDistance;
            this.cameraTargetDistance = Mathf.Clamp(this.cameraTargetDistance + zoomChange, PlayerControl.I.CameraMinDistance, PlayerControl.I.CameraMaxDistance);
        }
        // The real distance eases toward the target. SmoothDamp gets the smooth time multiplied by
        // deltaTime, so the config value is scaled by frame time.
        PlayerControl.I.CameraDistance = Mathf.SmoothDamp(PlayerControl.I.CameraDistance, this.cameraTargetDistance, ref this.sizeFollowVelocity, Config_Level.I.cameraSmoothTime * Time.deltaTime);

        if (this.isDragging)
        {
            // Moves the focus by the offset between the world point where the drag started and the
            // point under the mouse now.
            var v = this.lastWorldPos - PlayerControl.I.MouseWorldPos;
            Vector3 tPos = PlayerControl.I.CameraFocusPos + v;
            PlayerControl.I.CameraFocusPos = tPos;
        }
        else if (this.isFollowReadable)
        {
            // Follow ends by itself when the followed readable leaves the main world; clearing the
            // toggle lets its listener reset isFollowReadable.
            if (this.CameraFollowReadable.World != Config_Level.I.mainWorld)
            {
                this.infoPanelUI.followToggle.isOn = false;
            }
            else
            {
                PlayerControl.I.CameraFocusPos = Vector3.SmoothDamp(PlayerControl.I.CameraFocusPos, this.CameraFollowReadable.ViewPos, ref this.posFollowVelocity, Config_Level.I.cameraSmoothTime * Time.deltaTime);
            }
        }
        else
        {
            // 镜头平移
            var moveInput = UIManager.Instance.GetAxis2D("Horizontal", "Vertical");
            // Pan speed scales with cameraTargetDistance, so a zoomed-out camera crosses more
            // ground per second.
            PlayerControl.I.CameraFocusPos += new Vector3(moveInput.x, 0, moveInput.y) * Config_Level.I.cameraMoveSpeed * this.cameraTargetDistance * Time.deltaTime;
        }
    }

    /// <summary>
    /// Set by pointer enter and exit on the map background and the world tips. Most input is
    /// ignored while it is false.
    /// </summary>
    public bool isHoverBg;
    public bool isDragging = false;
    /// <summary>
    /// World point under the mouse when the current drag began.
    /// </summary>
    public Vector3 lastWorldPos;
    public float cameraTargetDistance = 0;
    public float sizeFollowVelocity;
    public Vector3 posFollowVelocity;

    /// <summary>
    /// Rebuilt every frame by OnUpdateInternal and invoked by clicks on the map or by the UISubmit
    /// and UICancel inputs.
    /// </summary>
    public Action onSubmit, onCancel;
    public Canvas canvas;
    public RectTransform canvasRectTransform;

    /// <summary>
    /// Speed toggle that was active before the UIPause input paused the game.
    /// </summary>
    public Toggle inputPauseBeforeSpeedToggle;
    /// <summary>
    /// Speed toggle that was active when the first window pause began; Resume restores it.
    /// </summary>
    public Toggle openWindowBeforeSpeedToggle;
    /// <summary>
    /// Pauses for a named window. Only the first key records the current speed toggle and picks the
    /// pause toggle, so nested windows keep the speed chosen before any of them opened. Example:
    /// Pause("Ability") at speed 2 records it; Pause("Task") records nothing.
    /// </summary>
    public void Pause(string _key)
    {
        if (!this.isPause)
        {
            this.openWindowBeforeSpeedToggle = this.speedToggleGroup.GetFirstActiveToggle();
            this.speedToggles[0].value.isOn = true;
        }
        this.isPause.SetTrue(_key);
    }
    /// <summary>
    /// Releases one key. The recorded speed toggle comes back only when no keys remain. Continuing
    /// the example: Resume("Task") keeps the game paused, and Resume("Ability") turns the speed 2
    /// toggle back on.
    /// </summary>
    public void Resume(string _key)
    {
        this.isPause.SetFalse(_key);
        if (!this.isPause)
        {
            this.openWindowBeforeSpeedToggle.isOn = true;
        }
    }

    /// <summary>
    /// Places one marker per pagan invasion event of this round on the circular progress dial and
    /// hides the rest. With no round data every marker is hidden. It ends by refreshing the pagan
    /// ability icons.
    /// </summary>
    public void UpdateRoundInvadeData()
    {
        this.PaganInvadeStageSigns.Clear();
        var data = PaganInvadeControl.I.roundInvadeData;

        for (int i = 0; i < this.invadeStageSigns.Count; i++)
        {
            if (data != null && i < data.events.Count)
            {
                RectTransform stageSignUI = this.invadeStageSigns[i];

                stageSignUI.gameObject.SetActive(true);
                // Each marker's ratio is the event time over the round duration.
                float ratio = (float)data.events[i].key / data.duration;
                // The marker is rotated to that point on the dial. Example: event key 30 in a
                // round of 120 gives ratio 0.25 and a rotation of 180 - 90 = 90 degrees.
                stageSignUI.transform.rotation = Quaternion.Euler(0f, 0f, 180f - (ratio * 360f));
                var evt = data.events[i].value;
                // Handlers are assigned with =, not +=, so calling this again replaces them.
                // Hovering stacks a detail view anchored on the invasion bar and completes the
                // CheckPaganEvent guide.
                stageSignUI.GetComponentInChildren<UIPart_EventTrigger>().OnPointerEnter = _ =>
                {
                    UIManager.Instance.StackView(new UIRequest_Detail()
                    {
                        GetMainDetails = () => evt.config.GetMainDetail(evt.faith),
                        GetSecDetails = () => evt.config.GetSecDetails(null),
                        Follow = this.invasionTrans as RectTransform,
                        Space = 2.0f,
                        Dir = DetailDirection.Up,
                        MainDesTextAlignmentOptions = TextAlignmentOptions.Center,
                        Offset = Vector2.zero
                    });
                    Level.I.CompleteGuide(GuideType.CheckPaganEvent);
                };
                stageSignUI.GetComponentInChildren<UIPart_EventTrigger>().OnPointerExit = _ =>
                {
                    UIManager.Instance.UnstackView<UI_Detail>();
                };

                // The "Finish" child is shown in UpdateView once the invasion slider passes this
                // ratio.
                this.PaganInvadeStageSigns.Add(ratio, stageSignUI.transform.Find("Finish").gameObject);
            }
            else
            {
                this.invadeStageSigns[i].gameObject.SetActive(false);
            }
        }

        this.UpdatePaganAbilities();
    }

    /// <summary>
    /// Shows one icon per active pagan ability, in order, and hides the unused icons; abilities
    /// beyond the icon count are not shown.
    /// </summary>
    public void UpdatePaganAbilities()
    {
        for (int i = 0; i < this.paganismAbilities.Count; i++)
        {
            UIPart_PaganAbility paganismAbility = this.paganismAbilities[i];
            if (i < PaganInvadeControl.I.paganAbilities.Count)
            {
                var ability = PaganInvadeControl.I.paganAbilities[i];
                paganismAbility.gameObject.SetActive(true);
                paganismAbility.Setup(ability);
            }
            else
            {
                paganismAbility.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Marks each stage as finished once its slider passes the stage's ratio. Outside sandbox only,
    /// since sandbox levels have no stage progress.
    /// </summary>
    public void UpdateStageSigns()
    {
        if (!Level.I.IsSandBox)
        {
            foreach (float ratio in this.OlympionStageSigns.Keys)
            {
                // The comparison is strict, so a fill exactly at a boundary does not yet count
                // that stage as finished.
                this.OlympionStageSigns[ratio].SetActive(this.faithSlider.fillAmount > ratio);
            }
            foreach (float ratio in this.PaganismStageSigns.Keys)
            {
                this.PaganismStageSigns[ratio].SetActive(this.painSlider.fillAmount > ratio);
            }
        }
    }

    public void UpdateView(bool _isRefreshFaithSlider)
    {
        // Days are shown starting at 1.
        this.timeText.text = (Level.I.dayTime + 1).ToString();
        // The clock arrow turns clockwise (negative Z) through a full circle per day. Example: 6
        // hours into a 24-hour day gives -90 degrees.
        this.timeArrow.localEulerAngles = new Vector3(0, 0, -Level.I.hourInDay / Config_Level.I.hourToDay * 360);

        // The invasion effects animate only during a pagan event and never in sandbox.
        foreach (var dt in this.invadeEffectAnims)
        {
            bool _needShow = (!Level.I.IsSandBox) && PaganInvadeControl.I.IsPaganEvent;
            dt.enabled = _needShow;
        }

        this.invadeSlider.fillAmount = PaganInvadeControl.I.PaganInvadeProgress;

        this.screenWarning.gameObject.SetActive((!Level.I.IsSandBox) && PaganInvadeControl.I.IsPaganEvent);

        if (!Level.I.IsSandBox)
        {
            if (_isRefreshFaithSlider)
            {
                // Progress inside the current stage is the points earned since the previous
                // stage's total, divided by this stage's requirement. Example: previous total 100,
                // requirement 200 and 200 points give 0.5.
                float olympionFill = (Level.I.olympianFaithPoint - Level.I.processNodeData.duration.GetTotalFaith(Level.I.olympionStageIndex - 1)) / (float)Level.I.processNodeData.duration.GetFaithInIndex(Level.I.olympionStageIndex);
                // The slider is the finished stages plus the capped in-stage progress, divided by
                // the stage count. Continuing the example at stage 1 of 3, the fill is (1 + 0.5) /
                // 3 = 0.5. The cap stops an overflow from showing past the next boundary.
                this.faithSlider.fillAmount = (Level.I.olympionStageIndex + Mathf.Min(1.0f, olympionFill)) / Level.I.processNodeData.duration.faithRequests.Count;
                this.faithText.text = $"{Art_Level.I.olympionFaithPointDetail.DisplayName.Text}:{Level.I.olympianFaithPoint:0}/{Level.I.processNodeData.duration.GetTotalFaith(Level.I.olympionStageIndex):0}";

                // Once every pagan stage is done, the bar is full and no division by the next
                // stage's requirement happens.
                if (Level.I.paganismStageIndex >= Level.I.processNodeData.duration.PaganFaithStageCount)
                {
                    this.painSlider.fillAmount = 1.0f;
                }
                else
                {
                    float paganismFill = (Level.I.paganismFaithPoint - Level.I.processNodeData.duration.GetTotalPaganFaith(Level.I.paganismStageIndex - 1)) / (float)Level.I.processNodeData.duration.GetPaganFaithInIndex(Level.I.paganismStageIndex);
                    this.painSlider.fillAmount = (Level.I.paganismStageIndex + Mathf.Min(1.0f, paganismFill)) / Level.I.processNodeData.duration.PaganFaithStageCount;
                }
                // The pagan text shows points against the overall total, unlike the Olympian text,
                // which shows the current stage's total.
                this.painText.text = $"{Art_Level.I.paganismFaithPointDetail.DisplayName.Text}:{Level.I.paganismFaithPoint:0}/{Level.I.processNodeData.duration.TotalPaganFaith:0}";
            }
        }

        this.UpdateStageSigns();

        // Invasion event markers are shown as finished once the invasion slider passes them.
        foreach (float raito in this.PaganInvadeStageSigns.Keys)
        {
            this.PaganInvadeStageSigns[raito].SetActive(this.invadeSlider.fillAmount > raito);
        }

        // Bottom buttons are locked while save data is being written or read. The New status is
        // only shown on a button that can be clicked.
        bool _abilityCanUse = PlayerControl.I.AbilityNewTip;
        this.godAbilityBtn.button.interactable = !Level.I.IsSaveDataSavingOrLoading;
        this.godAbilityBtn.SetStatus(this.godAbilityBtn.button.interactable && _abilityCanUse ? UIPart_HUDBottomBtn.Status.New : UIPart_HUDBottomBtn.Status.Normal);

        bool _taskCanUse = PlayerControl.I.TaskNewTip || PlayerControl.I.TaskCompletedTip;
        this.godTaskBtn.button.interactable = !Level.I.IsSaveDataSavingOrLoading;
        this.godTaskBtn.SetStatus(this.godTaskBtn.button.interactable && _taskCanUse ? UIPart_HUDBottomBtn.Status.New : UIPart_HUDBottomBtn.Status.Normal);

        bool _techTreeCanUse = SocietyControl.I.OlympionSocieties.Where(a => a.isCanSelectTechNode).ToList().Count > 0;
        this.techTreeBtn.button.interactable = !Level.I.IsSaveDataSavingOrLoading;
        this.techTreeBtn.SetStatus(this.techTreeBtn.button.interactable && _techTreeCanUse ? UIPart_HUDBottomBtn.Status.New : UIPart_HUDBottomBtn.Status.Normal);

        // Moves the aiming icon (usingObj) to the mouse in canvas coordinates.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.canvasRectTransform, Input.mousePosition, this.canvas.worldCamera, out Vector2 lpos);
        this.usingObj.anchoredPosition = lpos;

        // Counter texts show main-world counts only.
        this.resourceNodeUI.countText.text = UnitControl.I.worldResourceNodes[Config_Level.I.mainWorld].Count.ToString();
        this.beastUI.countText.text = UnitControl.I.worldBeasts[Config_Level.I.mainWorld].Count.ToString();
        this.humanUI.countText.text = UnitControl.I.worldHumans[Config_Level.I.mainWorld].Count.ToString();
        this.humanUI.countText.text = UnitControl.I.worldHumans[Config_Level.I.mainWorld].Count.ToString();
        this.derivantUI.countText.text = UnitControl.I.worldDerivants[Config_Level.I.mainWorld].Count.ToString();
        this.societyUI.countText.text = SocietyControl.I.societies.Count.ToString();
    }
    /// <summary>
    /// Shows a short message, records the game hour for the automatic fade-out, and kills any
    /// running fade before starting a new one.
    /// </summary>
    public void ScreenTip(string _text)
    {
        this.screenTipText.text = _text;
        this.screenTipTime = Level.I.hourTime;
        this.screenTipCanvas.DOKill();
        this.screenTipCanvas.DOFade(1.0f, 0.3f);
    }

    /// <summary>
    /// Shows the guide tips for the given list. UI hints tied to guides not in the list are hidden
    /// first. Each tip comes from a pool and is bound to its guide. Hints marked always-show stay
    /// visible until the guide is completed; the others, and arrows on matching ability buttons,
    /// appear only while the tip is hovered and the guide is not completed.
    /// </summary>
    public void ShowGuideTip(List<Config_Guide> _guideList)
    {
        this.guideObj.SetActive(true);

        foreach (var ui in this.guideUIs)
        {
            // Hides every hint element whose guide type is missing from the list.
            if (_guideList.All(a => a.guideType != ui.guideType))
            {
                ui.uiObj.SetActive(false);
            }
        }

        for (int i = 0; i < _guideList.Count; i++)
        {
            // The pool grows by cloning the template next to it.
            if (i >= this.guideTips.Count)
            {
                this.guideTips.Add(Instantiate(this.guideTip, this.guideTip.transform.parent));
            }
            UIPart_GuideTip guideTip = this.guideTips[i];
            Config_Guide guide = _guideList[i];
            guideTip.gameObject.SetActive(true);
            guideTip.Setup(guide, Level.I.CheckGuide(guide.guideType));

            // Always-show hints are visible exactly while their guide is still incomplete.
            foreach (var ui in this.guideUIs.FindAll(a => a.guideType == guide.guideType))
            {
                if (ui.isAlwaysShow)
                {
                    ui.uiObj.SetActive(!Level.I.CheckGuide(guide.guideType));
                }
            }

            // These use +=, so each call adds another enter and exit handler to a reused tip.
            guideTip.EventTrigger.OnPointerEnter += _ =>
            {
                if (!Level.I.CheckGuide(guide.guideType))
                {
                    foreach (var ui in this.guideUIs.FindAll(a => a.guideType == guide.guideType))
                    {
                        if (!ui.isAlwaysShow)
                        {
                            ui.uiObj.SetActive(true);
                        }
                    }

                    // Arrows appear on ability buttons whose config is linked to this guide in
                    // guideAbilities.
                    var glist = this.guideAbilities.FindAll(a => a.key == guide.guideType);
                    if (glist != null && glist.Count > 0)
                    {
                        foreach (var abilitiesBox in this.godAbilitiesBoxs)
                        {
                            foreach (var abilityUI in abilitiesBox.godAbilities)
                            {
                                if (abilityUI.godAbility != null && glist.Exists(a => a.value == abilityUI.godAbility.config))
                                {
                                    abilityUI.arrow.SetActive(true);
                                }
                            }
                        }
                    }
                }
            };
            // Leaving the tip hides the hover-only hints and the arrows again, whether or not the
            // guide has been completed.
            guideTip.EventTrigger.OnPointerExit += _ =>
            {
                foreach (var ui in this.guideUIs.FindAll(a => a.guideType == guide.guideType))
                {
                    if (!ui.isAlwaysShow)
                    {
                        ui.uiObj.SetActive(false);
                    }
                }

                var glist = this.guideAbilities.FindAll(a => a.key == guide.guideType);
                if (glist != null && glist.Count > 0)
                {
                    foreach (var abilitiesBox in this.godAbilitiesBoxs)
                    {
                        foreach (var abilityUI in abilitiesBox.godAbilities)
                        {
                            if (abilityUI.godAbility != null && glist.Exists(a => a.value == abilityUI.godAbility.config))
                            {
                                abilityUI.arrow.SetActive(false);
                            }
                        }
                    }
                }
            };
        }

        // Tips beyond the current list are hidden, not destroyed, for reuse.
        for (int i = _guideList.Count; i < this.guideTips.Count; i++)
        {
            this.guideTips[i].gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Hides the guide area and every hint element, including always-show ones.
    /// </summary>
    public void HideGuideTips()
    {
        this.guideObj.SetActive(false);
        foreach (var ui in this.guideUIs)
        {
            ui.uiObj.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the ability bar. Normal levels get one box per god. Sandbox levels show either the
    /// artifact groups or the groups for the selected faith: Olympian god abilities, or pagan
    /// abilities plus pagan events. It returns early before the view has a request.
    /// </summary>
    public void RefreshAbilities()
    {
        if (this.Request == null)
            return;
        // Active and natural abilities are grouped by god, with natural abilities first (false
        // sorts before true) and then by Order. The god ordering puts position in Level.I.gods far
        // ahead of the name-hash term, which stays within ±9,999. Example: position 2 gives about
        // 2,000,000. Only the per-god lists are used, by key.
        var abilitiesGroups =
            ConfigTables.I.godAbilities
            .Where(a => a.IsActive || a.isNaturalAbility)
            .GroupBy(a => a.god)
            .OrderBy(a => Level.I.gods.IndexOf(a.Key) * 1000000 + (a.Key.displayName.GetHashCode() % 10000))
            .ToDictionary(
                a => a.Key,
                a => a
                .OrderBy(b => !b.isNaturalAbility)
                .ThenBy(c => c.Order)
                .ToList()
            );

        // Clears tooltips and click handlers on every sandbox button first, so a button hidden or
        // reused below keeps no stale closure.
        for (int i = 0; i < this.sandBoxAbilityGroups.Count; i++)
        {
            var abilities = this.sandBoxAbilityGroups[i].GetComponentsInChildren<UIPart_AbilityButton>(true);
            for (int j = 0; j < abilities.Length; j++)
            {
                abilities[j].EventTrigger.SetDetail(null, null, DetailDirection.Up);
                abilities[j].EventTrigger.OnPointerClick = null;
            }
        }

        // Normal levels show one box per god in OrderGods, with only the abilities the player
        // owns.
        if (!Level.I.IsSandBox)
        {
            var gods = PlayerControl.I.OrderGods;
            for (int i = 0; i < gods.Count; i++)
            {
                var god = gods[i];
                if (i >= this.godAbilitiesBoxs.Count)
                {
                    this.godAbilitiesBoxs.Add(Instantiate(this.godAbilitiesBox, this.godAbilitiesLayout.Content));
                }
                var godAbilitiesBox = this.godAbilitiesBoxs[i];
                godAbilitiesBox.gameObject.SetActive(true);
                // Every god in OrderGods must have an entry in abilitiesGroups, because the lookup
                // has no fallback.
                godAbilitiesBox.SetUp(god, abilitiesGroups[god].Where(a => PlayerControl.I.ExistsGodAbility(a)).ToList(), this.ShowTip, this.StartUseAbility);
            }
            for (int i = gods.Count; i < this.godAbilitiesBoxs.Count; i++)
            {
                this.godAbilitiesBoxs[i].gameObject.SetActive(false);
            }
        }
        else
        {
            // Artifact tab: each group is one rarity, split into unlocked and locked.
            if (isSelectArtifactTag)
            {
                // Unlocked groups sort by rarity score, and locked groups all get the sort key
                // 10000 so they come after unlocked ones of lower score.
                var artifactGroups = ConfigTables.I.artifacts.GroupBy(a => new ValueTuple<bool, Config_Rarity>(Samsara.I.unlockArtifacts.Contains(a), a.raity)).OrderBy(a => a.Key.Item1 ? a.Key.Item2.score : 10000).ToList();
                for (int i = 0; i < artifactGroups.Count; i++)
                {
                    if (i >= this.sandBoxAbilityGroups.Count)
                    {
                        this.sandBoxAbilityGroups.Add(Instantiate(this.sandBoxAbilityGroup, this.sandBoxAbilityGroup.parent));
                    }
                    var groupGO = this.sandBoxAbilityGroups[i];
                    groupGO.gameObject.SetActive(true);

                    // Every button in the group is hidden first, then one is shown per artifact.
                    // The group template must hold at least as many buttons as the largest
                    // artifact group.
                    var abilities = groupGO.GetComponentsInChildren<UIPart_AbilityButton>(true);
                    for (int j = 0; j < abilities.Length; j++)
                    {
                        abilities[j].gameObject.SetActive(false);
                    }

                    var abilityGroup = artifactGroups[i];
                    var _abilities = abilityGroup.ToList();
                    for (int j = 0; j < _abilities.Count; j++)
                    {
                        var artifact = _abilities[j];
                        abilities[j].gameObject.SetActive(true);
                        abilities[j].Setup(artifact);
                        // Only unlocked artifacts can be clicked.
                        if (abilityGroup.Key.Item1)
                        {
                            // A click switches the artifact on or off. It does nothing while the
                            // level is loading, and it rebuilds the bar so the new state shows.
                            abilities[j].EventTrigger.OnPointerClick = (_) =>
                            {
                                if (Level.I.IsLoading)
                                    return;
                                if (!PlayerControl.I.currentArtifacts.Exists(a => a.config == artifact))
                                {
                                    PlayerControl.I.ActiveArtifact(artifact);
                                }
                                else
                                {
                                    PlayerControl.I.DisActiveArtifact(artifact);
                                }
                                this.RefreshAbilities();
                            };
                        }
                        else
                        {
                            abilities[j].EventTrigger.OnPointerClick = null;
                        }
                        // Sandbox buttons always look ready: no cooldown overlay and no power
                        // warning.
                        abilities[j].coolDownObj.SetActive(false);
                        abilities[j].coolDownSlider.fillAmount = 1;
                        abilities[j].coolDownText.text = "";
                        abilities[j].powerLackSign.SetActive(false);
                    }
                }
                for (int i = artifactGroups.Count; i < this.sandBoxAbilityGroups.Count; i++)
                {
                    this.sandBoxAbilityGroups[i].gameObject.SetActive(false);
                }
            }
            else
            {
                // Faith tab: Olympian faiths list god abilities, and other faiths list pagan
                // content filtered to that faith.
                if (this.curSandBoxSelectFaith != null)
                {
                    if (this.curSandBoxSelectFaith.IsOlympion)
                    {
                        var gods = PlayerControl.I.OrderGods;
                        for (int i = 0; i < gods.Count; i++)
                        {
                            var god = gods[i];
                            if (i >= this.sandBoxAbilityGroups.Count)
                            {
                                this.sandBoxAbilityGroups.Add(Instantiate(this.sandBoxAbilityGroup, this.sandBoxAbilityGroup.parent));
                            }
                            var groupGO = this.sandBoxAbilityGroups[i];
                            groupGO.gameObject.SetActive(true);

                            var abilities = groupGO.GetComponentsInChildren<UIPart_AbilityButton>(true);
                            // Natural abilities are shown even when not owned, so they can be
                            // switched on here.
                            var _abilities = abilitiesGroups[god].Where(a => a.isNaturalAbility || PlayerControl.I.ExistsGodAbility(a)).ToList();
                            for (int j = 0; j < abilities.Length; j++)
                            {
                                var abilityUI = abilities[j];
                                if (j < _abilities.Count)
                                {
                                    var ability = _abilities[j];
                                    abilityUI.gameObject.SetActive(true);
                                    abilityUI.Setup(ability);
                                    // Natural abilities switch on or off directly. Others enter
                                    // aiming mode through StartUseAbility, the same as on normal
                                    // levels.
                                    abilityUI.EventTrigger.OnPointerClick = (_) =>
                                    {
                                        if (Level.I.IsLoading)
                                            return;
                                        if (ability.isNaturalAbility)
                                        {
                                            if (PlayerControl.I.ExistsGodAbility(ability))
                                            {
                                                PlayerControl.I.DisactiveGodAbility(ability);
                                            }
                                            else
                                            {
                                                PlayerControl.I.ActiveGodAbility(ability);
                                            }
                                            this.RefreshAbilities();
                                        }
                                        else
                                        {
                                            this.StartUseAbility(ability);
                                        }
                                    };
                                    abilityUI.coolDownObj.SetActive(false);
                                    abilityUI.coolDownSlider.fillAmount = 1;
                                    abilityUI.coolDownText.text = "";
                                    abilityUI.powerLackSign.SetActive(false);
                                }
                                else
                                {
                                    abilityUI.gameObject.SetActive(false);
                                }
                            }
                        }
                        // Groups left over from a bigger earlier layout are hidden.
                        for (int i = gods.Count; i < this.sandBoxAbilityGroups.Count; i++)
                        {
                            this.sandBoxAbilityGroups[i].gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // groupIndex counts groups actually used, so an empty pagan ability list
                        // does not leave a blank group before the events group.
                        int groupIndex = 0;

                        // Includes abilities bound to the selected faith and abilities with no
                        // faith, each bound to the selected faith when wrapped.
                        List<PaganAbility> paganAbilities = Samsara.I.UnlockPaganAbilities.Where(a => a.faith == this.curSandBoxSelectFaith || a.faith == null).OrderBy(a => a.faith).Select(a => new PaganAbility(a, this.curSandBoxSelectFaith)).ToList();
                        if (paganAbilities.Count > 0)
                        {
                            if (this.sandBoxAbilityGroups.Count <= groupIndex)
                            {
                                this.sandBoxAbilityGroups.Add(Instantiate(this.sandBoxAbilityGroup, this.sandBoxAbilityGroup.parent));
                            }
                            var groupGO = this.sandBoxAbilityGroups[groupIndex];
                            groupGO.gameObject.SetActive(true);

                            var abilities = groupGO.GetComponentsInChildren<UIPart_AbilityButton>(true);
                            for (int j = 0; j < abilities.Length; j++)
                            {
                                var abilityUI = abilities[j];
                                if (j < paganAbilities.Count)
                                {
                                    var ability = paganAbilities[j];
                                    abilityUI.gameObject.SetActive(true);
                                    abilityUI.Setup(ability);
                                    abilityUI.EventTrigger.OnPointerClick = (_) =>
                                    {
                                        if (Level.I.IsLoading)
                                            return;
                                        // A click adds the ability for this faith or removes it if
                                        // already active. UpdateRoundInvadeData then refreshes the
                                        // dial markers and pagan ability icons.
                                        if (PaganInvadeControl.I.GetActivePaganAbility(ability.config, ability.faith) == null)
                                        {
                                            PaganInvadeControl.I.AddPaganAbility(ability.config, ability.faith);
                                        }
                                        else
                                        {
                                            PaganInvadeControl.I.RemovePaganAbility(ability.config, ability.faith);
                                        }
                                        this.UpdateRoundInvadeData();
                                        this.RefreshAbilities();
                                    };
                                    abilityUI.coolDownObj.SetActive(false);
                                    abilityUI.coolDownSlider.fillAmount = 1;
                                    abilityUI.coolDownText.text = "";
                                    abilityUI.powerLackSign.SetActive(false);
                                }
                                else
                                {
                                    abilityUI.gameObject.SetActive(false);
                                }
                            }

                            groupIndex++;
                        }

                        // Pagan events for the selected faith or with no faith go in the next
                        // group; a click triggers the event at once.
                        var paganEvents = Samsara.I.UnlockPaganEvents.Where(a => a.faith == this.curSandBoxSelectFaith || a.faith == null).OrderBy(a => a.faith).Select(a => new PaganEvent(a, this.curSandBoxSelectFaith)).ToList();
                        if (paganEvents.Count > 0)
                        {
                            if (this.sandBoxAbilityGroups.Count <= groupIndex)
                            {
                                this.sandBoxAbilityGroups.Add(Instantiate(this.sandBoxAbilityGroup, this.sandBoxAbilityGroup.parent));
                            }
                            var groupGO = this.sandBoxAbilityGroups[groupIndex];
                            groupGO.gameObject.SetActive(true);

                            var abilities = groupGO.GetComponentsInChildren<UIPart_AbilityButton>(true);
                            for (int j = 0; j < abilities.Length; j++)
                            {
                                var abilityUI = abilities[j];
                                if (j < paganEvents.Count)
                                {
                                    var ability = paganEvents[j];
                                    abilityUI.gameObject.SetActive(true);
                                    abilityUI.Setup(ability);
                                    abilityUI.EventTrigger.OnPointerClick = (_) =>
                                    {
                                        if (Level.I.IsLoading)
                                            return;
                                        ability.TriggerEvent();
                                    };
                                    abilityUI.coolDownObj.SetActive(false);
                                    abilityUI.coolDownSlider.fillAmount = 1;
                                    abilityUI.coolDownText.text = "";
                                    abilityUI.powerLackSign.SetActive(false);
                                }
                                else
                                {
                                    abilityUI.gameObject.SetActive(false);
                                }
                            }

                            groupIndex++;
                        }
                        // Hides groups not used by this faith, such as a second group from an
                        // earlier selection.
                        for (int i = groupIndex; i < this.sandBoxAbilityGroups.Count; i++)
                        {
                            this.sandBoxAbilityGroups[i].gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts aiming an ability. The previous aim is ended, then usingGodAbility is set, which
    /// makes OnUpdateInternal call UseAbility each frame until EndUse clears it.
    /// </summary>
    private void StartUseAbility(Config_GodAbility _godAbility)
    {
        GodAbility activedAbility = PlayerControl.I.GetActiveGodAbility(_godAbility);
        // EndUse must run before usingGodAbility is replaced, or the old ability's feature view
        // types would never be removed.
        this.EndUse();
        this.usingGodAbility = activedAbility;
        this.useIconImage.gameObject.SetActive(true);
        this.useIconImage.sprite = activedAbility.config.Icon;
        this.useIconImage.SetNativeSize();
        this.RefreshAbilities();

        // Adds the ability's feature view unit types and refreshes those units' panels so features
        // show while aiming. EndUse removes one copy of each type again, keeping additions and
        // removals matched.
        UnitViewHandler.showFeatureViewUnitTypes.AddRange(activedAbility.config.showFeatureViewUnits);
        foreach (var type in activedAbility.config.showFeatureViewUnits)
        {
            UnitControl.I.GetAllUnits(Config_Level.I.controlWorlds, type).ForEach(a => a.unitLinker.unitViewHandler.OnPanelRefresh());
        }
    }

    /// <summary>
    /// Evaluates the aimed ability once per frame. For its trigger type it finds targets under the
    /// pointer, highlights them, and sets onSubmit either to cast and end the aim or to show a
    /// missing-target tip. It also sizes the range ring and makes cancel end the aim.
    /// </summary>
    private void UseAbility()
    {
        // The runtime range modifier is applied to every configured range below.
        ValueModifier _rangeModifier = this.usingGodAbility.RangeModifier;
        float? overrideRange = null;
        // When the ability is overridden by a natural disaster, the effect range comes from the
        // disaster's range with both the disaster's and the ability's modifiers added.
        bool _isOverrideWithNaturalDisaster = this.usingGodAbility.config.overrideWithNaturalDisaster != null;
        if (_isOverrideWithNaturalDisaster)
        {
            overrideRange = (this.usingGodAbility.config.overrideWithNaturalDisaster.RangeModifier + _rangeModifier).Modify(this.usingGodAbility.config.overrideWithNaturalDisaster.range);
        }

        bool _canUse = false;
        float? _range = null;
        // The parameter layout depends on the trigger type, as read in each case below.
        Entry<ActiveTriggerType> activeTriggerEntry = this.usingGodAbility.config.activeTriggerEntry.Entry;

        switch (activeTriggerEntry.Type)
        {
            // NoTarget needs only the pointer on the map, and parameter 0 gives the probability.
            case ActiveTriggerType.NoTarget:
                if (this.isHoverBg)
                {
                    _canUse = true;
                    this.canUseSign.gameObject.SetActive(true);
                    this.onSubmit += () =>
                    {
                        // EffectAbility runs before EndUse, so the icon animation can clone the
                        // aiming icon while it is still visible.
                        EffectAbility(this.usingGodAbility, null, null, null, 0.0f, activeTriggerEntry.parameters[0].prob.GetProb(this.usingGodAbility));
                        this.EndUse();
                    };
                }
                else
                {
                    this.canUseSign.gameObject.SetActive(false);
                }
                break;
            // RangeUnit: parameter 0 is the range, parameter 1 the unit collection, and parameter
            // 2 the probability.
            case ActiveTriggerType.RangeUnit:
                {
                    int range = _rangeModifier.Modify(activeTriggerEntry.parameters[0].intValue);
                    _range = range;
                    if (this.isHoverBg)
                    {
                        var collection = activeTriggerEntry.parameters[1].unitCollection;
                        // Candidates are units within range in the collection's worlds that pass
                        // its checker and are not on the god-ability exclusion list.
                        List<UnitBase> _mouseRangeUnits = GetMouseRangeUnit(collection.unitChecker.unitSelector.Worlds, range).Where(a => a.unitLinker.CheckUnit(collection.unitChecker) && !UnitControl.I.godAbilityCantSelectUnits.Contains(a)).ToList();

                        this.HighlightUnits(_mouseRangeUnits);

                        // The collection rule narrows candidates to the actual targets, and their
                        // count is shown next to the cursor.
                        var targetUnits = collection.collection.GetCollcetion(_mouseRangeUnits, this.usingGodAbility.config);

                        this.useCountText.gameObject.SetActive(true);
                        this.useCountText.text = targetUnits.Count.ToString();
                        if (targetUnits.Count > 0)
                        {
                            _canUse = true;
                            this.canUseSign.gameObject.SetActive(true);
                            this.onSubmit += () =>
                            {
                                // The effect range is the disaster override when present,
                                // otherwise the modified range.
                                EffectAbility(this.usingGodAbility, targetUnits, null, null, overrideRange.HasValue ? overrideRange.Value : range, activeTriggerEntry.parameters[2].prob.GetProb(this.usingGodAbility));
                                this.EndUse();
                            };
                        }
                        else
                        {
                            // With no targets, submitting only explains why nothing happened.
                            this.canUseSign.gameObject.SetActive(false);
                            this.onSubmit += () =>
                            {
                                this.ShowTip(Config_LocalizedText.I.missingUnitTip.Text.Text);
                            };
                        }
                    }
                    else
                    {
                        this.useCountText.gameObject.SetActive(false);
                        this.canUseSign.gameObject.SetActive(false);
                        this.rangeTip.gameObject.SetActive(false);
                        this.HighlightUnits(null);
                    }
                }
                break;
            // SpecifyUnit targets the single unit drawn under the pointer when it passes parameter
            // 0's checker.
            case ActiveTriggerType.SpecifyUnit:
                if (this.isHoverBg)
                {
                    UnitBase unit = GetMouseUnit();
                    List<UnitBase> newUnits = new();
                    if (unit != null)
                        if (unit.unitLinker.CheckUnit(activeTriggerEntry.parameters[0].unitChecker) && !UnitControl.I.godAbilityCantSelectUnits.Contains(unit))
                            newUnits.Add(unit);

                    // The chosen unit is highlighted, and nearby units that would qualify within
                    // 15 units of the pointer are pre-highlighted as hints.
                    HighlightUnits(newUnits);
                    // prehighlight
                    this.PreHighlightUnits(GetMouseRangeUnit(new List<Config_World>() { Config_Level.I.mainWorld }, 15.0f).Where(a => a.unitLinker.CheckUnit(activeTriggerEntry.parameters[0].unitChecker) && !UnitControl.I.godAbilityCantSelectUnits.Contains(a)).ToList());
                    if (newUnits.Count > 0)
                    {
                        _canUse = true;
                        this.canUseSign.gameObject.SetActive(true);
                        this.onSubmit += () =>
                        {
                            // Single-unit casts use an effect range of 1, and parameter 1 gives
                            // the probability.
                            EffectAbility(this.usingGodAbility, newUnits, null, null, 1.0f, activeTriggerEntry.parameters[1].prob.GetProb(this.usingGodAbility));
                            this.EndUse();
                        };
                    }
                    else
                    {
                        this.canUseSign.gameObject.SetActive(false);
                        this.onSubmit += () =>
                        {
                            this.ShowTip(Config_LocalizedText.I.missingUnitTip.Text.Text);
                        };
                    }
                }
                else
                {
                    this.canUseSign.gameObject.SetActive(false);
                    this.HighlightUnits(null);
                    // prehighlight
                    this.PreHighlightUnits(null);
                }
                break;
            // RangeCell: parameter 0 is the range, parameter 1 the cell collection, and parameter
            // 2 the probability.
            case ActiveTriggerType.RangeCell:
                if (this.isHoverBg)
                {
                    var range = _rangeModifier.Modify(activeTriggerEntry.parameters[0].intValue);
                    var cellCollection = activeTriggerEntry.parameters[1].cellCollection;

                    // Takes the cells in range of the mouse cell in four directions. Positions off
                    // the map give null points and are dropped below.
                    var _cells = new Vector2Int(range, range).RangePosesInFourDir().Select(a => Map.I.GetMapPoint(a + PlayerControl.I.MouseCellPos));
                    // Cells are split by the selector into valid and invalid so both can be drawn
                    // in different tip colours.
                    List<MapPoint> _rightMouseRangeCells = _cells.Where(a => a != null && a.SelectCell(cellCollection.cellSelector)).ToList();
                    List<MapPoint> _wrongMouseRangeCells = _cells.Where(a => a != null && !a.SelectCell(cellCollection.cellSelector)).ToList();

                    HighlightCells(_rightMouseRangeCells, _wrongMouseRangeCells);

                    // Only valid cells are passed through the collection rule to get the targets.
                    var targetCells = cellCollection.collection.GetCollcetion(_rightMouseRangeCells, this.usingGodAbility.config);
                    if (targetCells.Count > 0)
                    {
                        _canUse = true;
                        this.canUseSign.gameObject.SetActive(true);
                        this.onSubmit += () =>
                        {
                            EffectAbility(this.usingGodAbility, null, targetCells, null, overrideRange.HasValue ? overrideRange.Value : range, activeTriggerEntry.parameters[2].prob.GetProb(this.usingGodAbility));
                            this.EndUse();
                        };
                    }
                    else
                    {
                        this.canUseSign.gameObject.SetActive(false);
                        this.onSubmit += () =>
                        {
                            this.ShowTip(Config_LocalizedText.I.missingUnitTip.Text.Text);
                        };
                    }
                }
                else
                {
                    this.canUseSign.gameObject.SetActive(false);
                    this.HighlightCells(null, null);
                }
                break;
            // OneCell targets only the hovered cell, checked against parameter 0's selector;
            // parameter 1 gives the probability.
            case ActiveTriggerType.OneCell:
                if (this.isHoverBg)
                {
                    var cellSelector = activeTriggerEntry.parameters[0].cellSelector;

                    List<MapPoint> _cells = new List<MapPoint>() { Map.I.GetMapPoint(PlayerControl.I.MouseCellPos) };

                    List<MapPoint> _rightMouseRangeCells = _cells.Where(a => a != null && a.SelectCell(cellSelector)).ToList();
                    List<MapPoint> _wrongMouseRangeCells = _cells.Where(a => a != null && !a.SelectCell(cellSelector)).ToList();

                    // The effect range defaults to 1 and is otherwise read from the ability's cell
                    // effect: the OnceEffectToCell entry's reference, then its RangeUnitEffect
                    // entry's parameter 0.
                    int range = 1;
                    if (activeTriggerEntry.Type == ActiveTriggerType.OneCell)
                    {
                        var trigger = this.usingGodAbility.config.activeEffectEntries.entries.entries.Find(a => a.Type == TriggerEffectType.OnceEffectToCell);
                        if (trigger != null)
                        {
                            var _cellEffectEntries = this.usingGodAbility.config.activeEffectEntries.entryRefs.Find(a => a.key == trigger.parameters[0].refKey);
                            if (_cellEffectEntries != null)
                            {
                                var entry = _cellEffectEntries.value.onceEffectToCellEntries.entries.Find(a => a.Type == OnceEffectToCellType.RangeUnitEffect);
                                if (entry != null)
                                {
                                    range = entry.parameters[0].intValue;
                                }
                            }
                        }
                    }

                    HighlightCells(_rightMouseRangeCells, _wrongMouseRangeCells);

                    var targetCells = _rightMouseRangeCells;
                    if (targetCells.Count > 0)
                    {
                        _canUse = true;
                        this.canUseSign.gameObject.SetActive(true);
                        this.onSubmit += () =>
                        {
                            EffectAbility(this.usingGodAbility, null, targetCells, null, overrideRange.HasValue ? overrideRange.Value : range, activeTriggerEntry.parameters[1].prob.GetProb(this.usingGodAbility));
                            this.EndUse();
                        };
                    }
                    else
                    {
                        this.canUseSign.gameObject.SetActive(false);
                        this.onSubmit += () =>
                        {
                            this.ShowTip(Config_LocalizedText.I.missingUnitTip.Text.Text);
                        };
                    }
                }
                else
                {
                    this.canUseSign.gameObject.SetActive(false);
                    this.HighlightCells(null, null);
                }
                break;
            // SpecifySociety targets the first society covering the hovered grid when it passes
            // parameter 0's checker; parameter 1 gives the probability.
            case ActiveTriggerType.SpecifySociety:
                if (this.isHoverBg)
                {
                    var targetSociety = GetMouseSociety();
                    List<Society> societies = new();
                    if (targetSociety != null)
                        if (targetSociety.CheckSociety(activeTriggerEntry.parameters[0].societyChecker))
                            societies.Add(targetSociety);

                    HighlightSocieties(societies);
                    if (societies.Count > 0)
                    {
                        _canUse = true;
                        this.canUseSign.gameObject.SetActive(true);
                        this.onSubmit += () =>
                        {
                            EffectAbility(this.usingGodAbility, null, null, targetSociety, 1.0f, activeTriggerEntry.parameters[1].prob.GetProb(this.usingGodAbility));
                            this.EndUse();
                        };
                    }
                    else
                    {
                        this.canUseSign.gameObject.SetActive(false);
                        this.onSubmit += () =>
                        {
                            this.ShowTip(Config_LocalizedText.I.missingUnitTip.Text.Text);
                        };
                    }
                }
                else
                {
                    this.canUseSign.gameObject.SetActive(false);
                    this.HighlightSocieties(null);
                }
                break;
        }

        // A disaster override also gives NoTarget, SpecifyUnit and SpecifySociety a range ring,
        // since they set no range of their own.
        if (_isOverrideWithNaturalDisaster)
        {
            _range = overrideRange;
        }

        // The ring is a sprite scaled to the range. It sits just above the ground at the mouse and
        // is coloured by whether the cast is possible now.
        if (this.isHoverBg && _range.HasValue)
        {
            this.rangeTip.gameObject.SetActive(true);
            this.rangeTip.transform.SetScale(Vector2.one * _range.Value);
            this.rangeTip.transform.position = PlayerControl.I.MouseWorldPos + Vector3.up * 0.1f;
            this.rangeTip.color = _canUse ? this.rangeTipEnableColor : this.rangeTipDisableColor;
        }
        else
        {
            this.rangeTip.gameObject.SetActive(false);
        }

        // Cancel always ends the aim, replacing any cancel set earlier in the frame.
        this.onCancel = () =>
        {
            this.EndUse();
        };
    }

    /// <summary>
    /// Casts the ability at the current mouse cell and world point with the chosen targets, plays
    /// the configured sound if any, and plays the icon crush effect.
    /// </summary>
    private void EffectAbility(GodAbility _ability, List<UnitBase> _units, List<MapPoint> _cells, Society _society, float _effectRange, float _prob)
    {
        if (Config_Level.I.useGodAbilitySound != null)
        {
            SoundManager.Instance.PlaySoundEffect(Config_Level.I.useGodAbilitySound);
        }
        PlayerControl.I.ActiveEffectAbility(_ability, PlayerControl.I.MouseCellPos, PlayerControl.I.MouseWorldPos, _units, _cells, _society, _effectRange, _prob);
        PlayUseIconImageAnim();
    }

    /// <summary>
    /// Pool of artifact icons; slot 0 is the scene template.
    /// </summary>
    public List<UIPart_ArtifactItem> artifactItems = new();
    /// <summary>
    /// Shows one icon per current artifact in order and hides the rest.
    /// </summary>
    public void RefreshArtifacts()
    {
        var artifacts = PlayerControl.I.currentArtifacts;
        for (int i = 0; i < artifacts.Count; i++)
        {
            var _artifact = artifacts[i];

            if (i >= this.artifactItems.Count)
            {
                this.artifactItems.Add(Instantiate(this.artifactPrefab, this.artifactPrefab.transform.parent));
            }
            var artifactItem = this.artifactItems[i];
            artifactItem.gameObject.SetActive(true);
            artifactItem.UpdateView(_artifact);
        }

        for (int i = artifacts.Count; i < this.artifactItems.Count; i++)
        {
            this.artifactItems[i].gameObject.SetActive(false);
        }
    }

    public List<TextMeshProUGUI> godTaskTips = new();
    /// <summary>
    /// Lists unfinished god tasks with the issuing society's name, striking through tasks whose
    /// stage is Reached. The task area hides when the list is empty, and the method returns before
    /// the view has a request.
    /// </summary>
    public void RefreshTasks(bool _isUpdateAll = true)
    {
        if (this.Request == null)
            return;

        List<GodTask> tasks = TaskControl.I.OrderGodTasks.Where(a => !a.IsDone).ToList();
        this.taskTipObj.SetActive(tasks.Count > 0);

        for (int i = 0; i < tasks.Count; i++)
        {
            var task = tasks[i];

            if (i >= this.godTaskTips.Count)
            {
                this.godTaskTips.Add(Instantiate(this.taskTipItem, this.taskTipItem.transform.parent));
            }
            var taskTipUI = this.godTaskTips[i];
            taskTipUI.gameObject.SetActive(true);
            taskTipUI.text = task.issueSociety.DisplayName + ":" + task.FullDescription.Text;
            if (task.stage == GodTaskStage.Reached)
            {
                taskTipUI.fontStyle = FontStyles.Strikethrough;
            }
            else
            {
                taskTipUI.fontStyle = FontStyles.Normal;
            }
        }
        for (int i = tasks.Count; i < this.godTaskTips.Count; i++)
        {
            this.godTaskTips[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets cancel to end any ability being aimed.
    /// </summary>
    private void UseTask()
    {
        this.onCancel = () => { this.EndUse(); };
    }

    /// <summary>
    /// Hands chosen task targets to PlayerControl and plays the same icon crush effect as a cast.
    /// </summary>
    private void SelectTaskTarget(GodTask _task, List<UnitBase> _units, List<Society> _societies)
    {
        PlayerControl.I.SelectTaskTarget(_task, _units, _societies);
        PlayUseIconImageAnim();
    }

    /// <summary>
    /// Backing field of CurSelectSociety; writing it directly skips the scale tweens.
    /// </summary>
    public Society curSelectSociety;
    /// <summary>
    /// Setting this tweens the old society's tip back to normal size and the new one to 1.2x.
    /// Setting the same value does nothing, so it is safe to assign every frame.
    /// </summary>
    public Society CurSelectSociety
    {
        get
        {
            return this.curSelectSociety;
        }

        set
        {
            Society _old = this.curSelectSociety, _new = value;
            if (_old == _new)
                return;
            this.curSelectSociety = _new;
            if (_old != null && this.SocietyTipDict.ContainsKey(_old))
                this.SocietyTipDict[_old].transform.DOScale(Vector3.one, 0.1f);
            if (_new != null && this.SocietyTipDict.ContainsKey(_new))
                this.SocietyTipDict[_new].transform.DOScale(Vector3.one * 1.2f, 0.1f);
        }
    }
    /// <summary>
    /// Rebuilt on every RefreshSocietyTips call; maps each shown society to its tip for the
    /// selection scaling.
    /// </summary>
    public Dictionary<Society, UIPart_SocietyTip> SocietyTipDict { get; } = new();
    /// <summary>
    /// Places one tip per settled society, ordered by id, above its centre grid. Outside the
    /// society map view every tip is hidden and the selection cleared. Societies beyond the pool
    /// size get no tip.
    /// </summary>
    public void RefreshSocietyTips(bool _isUpdateAll = true)
    {
        this.SocietyTipDict.Clear();
        if (Level.I.CurMapViewType != MapViewType.Society)
        {
            for (int i = 0; i < this.societyTips.Count; i++)
            {
                this.societyTips[i].gameObject.SetActive(false);
            }
            this.CurSelectSociety = null;
            return;
        }

        List<Society> data = SocietyControl.I.societies.Where(a => a.isSettleDown).OrderBy(a => a.id).ToList();
        for (int i = 0; i < this.societyTips.Count; i++)
        {
            UIPart_SocietyTip societyTip = this.societyTips[i];
            if (i < data.Count)
            {
                Society society = data[i];
                societyTip.gameObject.SetActive(true);
                // The centre is projected from a point at Art_Level.I.thumbY height through the
                // main camera, then into canvas space through the UI camera.
                UnityEngine.Vector2 pos = society.centerGrid.CenterPointViewPos;
                UnityEngine.Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(
                UnityEngine.Camera.main,
                new Vector3(pos.x, Art_Level.I.thumbY, pos.y));
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    this.canvasRectTransform,
                    screenPoint,
                    UIManager.Instance.ViewCamera,
                    out Vector2 localPosition);
                societyTip.transform.localPosition = localPosition;
                // Alpha is forced to 1 so the tip stays opaque whatever alpha the society colour
                // has.
                var _col = society.societyStyle.color;
                societyTip.UpdateView(
                    society.DisplayName,
                    society.humans.Count,
                    new Color(_col.r, _col.g, _col.b, 1f));
                societyTip.GetComponent<UIPart_EventTrigger>().OnPointerClick = (_) =>
                {
                    this.StartRead(society, false);
                };
                // Hovering a tip counts as hovering the map, so the map's input handling keeps
                // working over it.
                societyTip.GetComponent<UIPart_EventTrigger>().OnPointerEnter = (_) =>
                {
                    this.isHoverBg = true;
                };
                this.SocietyTipDict.Add(society, societyTip);
            }
            else
            {
                // Scale is reset because a hidden tip may still be enlarged from an earlier
                // selection.
                societyTip.transform.localScale = Vector3.one;
                societyTip.gameObject.SetActive(false);
            }
        }

        // The selection follows the current readable only while it has a visible tip.
        if (PlayerControl.I.CurrentReadable is Society targetSociety && this.SocietyTipDict.ContainsKey(targetSociety))
            this.CurSelectSociety = targetSociety;
        else this.CurSelectSociety = null;
    }

    /// <summary>
    /// Chooses a unit's map icon by priority. Collected units use the collect icon, then the last
    /// replacement icon, then for humans at war the faith icon of their society or else their own
    /// faith. After that a human's occupation icon, and finally the unit config's icon.
    /// </summary>
    public UnityEngine.Sprite GetUnitIcon(UnitBase _unit)
    {
        if (PlayerControl.I.collectReadables.Contains(_unit))
        {
            return Art_Level.I.collectSceneIcon;
        }
        else
        {
            if (_unit.unitLinker.replaceTipIconSprites.Count > 0)
                return _unit.unitLinker.replaceTipIconSprites.Last();

            if (_unit is Human)
            {
                // The faith icon only applies to humans with a war task; a faith-less human at war
                // falls through to the occupation icon.
                if (_unit.unitLinker.warBehaviorHandler.Task != WarTask.None)
                {
                    if (_unit.Society != null && !_unit.Society.IsEmptyFaith)
                    {
                        if (_unit.Society.IsPaganism)
                        {
                            return Art_Level.I.paganismSceneIcon;
                        }
                        else
                        {
                            return Art_Level.I.olympionSceneIcon;
                        }
                    }
                    else if (!_unit.AttributeHandler.IsEmptyFaith)
                    {
                        if (_unit.AttributeHandler.currentFaith.IsPaganism)
                        {
                            return Art_Level.I.paganismSceneIcon;
                        }
                        else
                        {
                            return Art_Level.I.olympionSceneIcon;
                        }
                    }
                }
                Config_Occupation _occupation = _unit.unitLinker.occupationHandler.CurrentOccupation;
                if (_occupation.sceneIcon != null)
                {
                    return _occupation.sceneIcon;
                }
                else
                {
                    return _unit.unitLinker.unitConfig.sceneIcon;
                }
            }
            else
            {
                return _unit.unitLinker.unitConfig.sceneIcon;
            }
        }
    }
    /// <summary>
    /// Count shown on a unit tip: the war group size while the unit has a war task, else the
    /// passengers of a container unit. Null means no count, which leaves the text empty.
    /// </summary>
    public int? GetUnitCount(UnitBase _unit)
    {
        var _warBehaviorHandler = _unit.unitLinker.warBehaviorHandler;
        if (_warBehaviorHandler != null && _warBehaviorHandler.Task != WarTask.None)
            return _warBehaviorHandler.GetAllWarUnits().Count;
        var _unitContainerHandler = _unit.unitLinker.unitContainerHandler;
        if (_unitContainerHandler != null)
            return _unitContainerHandler.internalUnits.Count;
        return null;
    }

    public UnitBase curSelectResidentUnit;
    /// <summary>
    /// Setting this tweens the old unit's tip back to normal and the new one to 1.5x, and does
    /// nothing when the value is unchanged.
    /// </summary>
    public UnitBase CurSelectResidentUnit
    {
        get
        {
            return this.curSelectResidentUnit;
        }

        set
        {
            UnitBase _old = this.curSelectResidentUnit, _new = value;
            if (_old == _new)
                return;
            this.curSelectResidentUnit = _new;
            if (_old != null && this.ResidentUnitDict.ContainsKey(_old))
                this.ResidentUnitDict[_old].transform.DOScale(Vector3.one, 0.1f);
            if (_new != null && this.ResidentUnitDict.ContainsKey(_new))
                this.ResidentUnitDict[_new].transform.DOScale(Vector3.one * 1.5f, 0.1f);
        }
    }
    /// <summary>
    /// Units that currently get a pinned icon on the map, rebuilt by RefreshResidentUnitDatas.
    /// </summary>
    public HashSet<UnitBase> ResidentUnits { get; set; } = new();
    /// <summary>
    /// Tip for each unit in ResidentUnits. Entries persist across rebuilds so a unit keeps the same
    /// tip object.
    /// </summary>
    public Dictionary<IReadable, UIPart_UnitTip> ResidentUnitDict { get; } = new();
    /// <summary>
    /// Rebuilds the set of units with pinned icons and syncs their tips. Existing tips are kept,
    /// new units get a pooled tip with handlers, and tips of units that left the set are hidden and
    /// dropped.
    /// </summary>
    public void RefreshResidentUnitDatas()
    {
        var mainWorld = Config_Level.I.mainWorld;

        // A HashSet, so a unit matching several rules below gets only one tip.
        ResidentUnits.Clear();
        {
            // The unit being read always gets an icon while it is in the main world.
            UnitBase _currentUnit = PlayerControl.I.CurrentReadableUnit;
            if (_currentUnit != null && _currentUnit.World == mainWorld)
                ResidentUnits.Add(_currentUnit);
        }
        ResidentUnits.UnionWith(UnitControl.I.residentTipUnits.Where(u => u.World == mainWorld));

        var _unitControl = UnitControl.I;
        // Commanding captains with a war task who are not inside a container, so an army shows
        // once through its leader.
        foreach (var unit in _unitControl.warUnits)
        {
            var _warBehaviorHandler = unit.unitLinker.warBehaviorHandler;
            if (_warBehaviorHandler.IsCommanding && _warBehaviorHandler.IsCaptain && unit.unitLinker.Container == null && _warBehaviorHandler.Task != WarTask.None)
                ResidentUnits.Add(unit);
        }

        // Merchants of every society, found by the IsMerchant occupation flag.
        foreach (Society society in SocietyControl.GetSocieties())
        {
            foreach (var kVal in society.occupationDatas)
            {
                if (kVal.Key.unitFlag.HasFlag(UnitFlag.IsMerchant))
                {
                    foreach (var _unit in kVal.Value)
                    {
                        ResidentUnits.Add(_unit);
                    }
                }
            }
        }

        // Derivants flagged for a resident icon, all rituals, and only the ships that carry
        // passengers.
        ResidentUnits.UnionWith(UnitControl.I.worldDerivants[mainWorld].Where(u => u.config.isResidentIcon));
        ResidentUnits.UnionWith(UnitControl.I.worldRituals[mainWorld]);
        ResidentUnits.UnionWith(UnitControl.I.worldShips[mainWorld].Where(u => u.unitContainerHandler.internalUnits.Count > 0));

        // Collected readables that are units in the main world.
        foreach (var r in PlayerControl.I.collectReadables)
        {
            if (r is UnitBase _unit)
            {
                if (_unit.World == mainWorld)
                    ResidentUnits.Add(_unit);
            }
        }



        // Each unit's icon and count are updated on every rebuild, since both can change while the
        // tip is reused.
        foreach (UnitBase unit in ResidentUnits)
        {
            if (!ResidentUnitDict.TryGetValue(unit, out UIPart_UnitTip residentUnitTip))
            {
                residentUnitTip = GetEmptyResidentUnitUI();
                // Local copies keep each handler bound to its own tip and unit.
                var cachedUI = residentUnitTip;
                var cachedUnit = unit;
                // Clicking reads the unit and brings its tip to the front, above overlapping tips.
                residentUnitTip.eventTrigger.OnPointerClick = (_) =>
                {
                    this.StartRead(cachedUnit, true);
                    cachedUI.transform.SetAsLastSibling();
                };
                // Hover greys the icon, raises it and counts as hovering the map; exit restores
                // the colour.
                residentUnitTip.eventTrigger.OnPointerEnter = (_) =>
                {
                    cachedUI.image.color = Color.gray;
                    cachedUI.transform.SetAsLastSibling();
                    this.isHoverBg = true;
                };
                residentUnitTip.eventTrigger.OnPointerExit = (_) =>
                {
                    cachedUI.image.color = Color.white;
                };
                ResidentUnitDict.Add(unit, residentUnitTip);
            }
            residentUnitTip.image.sprite = GetUnitIcon(unit);
            residentUnitTip.text.text = GetUnitCount(unit)?.ToString();
            residentUnitTip.gameObject.SetActive(true);
        }

        // Removals are collected first because a Dictionary cannot be changed while it is being
        // enumerated. Scale is reset so a reused tip does not start enlarged.
        List<IReadable> removeReadables = new();
        foreach (var readable in ResidentUnitDict)
        {
            if (!ResidentUnits.Contains(readable.Key))
            {
                readable.Value.transform.localScale = Vector3.one;
                readable.Value.gameObject.SetActive(false);
                removeReadables.Add(readable.Key);
            }
        }
        foreach (var readable in removeReadables)
        {
            ResidentUnitDict.Remove(readable);
        }
    }
    /// <summary>
    /// Rebuilds the resident set only on full updates, but moves every tip to its unit's screen
    /// position each frame, then updates the selected tip.
    /// </summary>
    public void RefreshResidentUnitTips(bool _isUpdateAll = true)
    {
        if (_isUpdateAll)
        {
            RefreshResidentUnitDatas();
        }

        foreach (UnitBase unit in ResidentUnits)
        {
            var residentUnitTip = ResidentUnitDict[unit];

            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(
                UnityEngine.Camera.main,
                unit.unitLinker.GetCenterViewPos());
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.canvasRectTransform,
                screenPoint,
                UIManager.Instance.ViewCamera,
                out Vector2 localPosition);
            residentUnitTip.transform.localPosition = localPosition;
        }

        // The selection follows the current readable only while it has a resident tip.
        if (this.ResidentUnits.Contains(PlayerControl.I.CurrentReadable))
            this.CurSelectResidentUnit = PlayerControl.I.CurrentReadable as UnitBase;
        else
            this.CurSelectResidentUnit = null;
    }
    /// <summary>
    /// Reuses the first inactive tip image or clones the template, and activates it. The
    /// UIPart_UnitTip is taken from the same object as the Image.
    /// </summary>
    private UIPart_UnitTip GetEmptyResidentUnitUI()
    {
        var _image = residentUnitTips.Find(a => !a.gameObject.activeSelf);
        if (_image == null)
        {
            _image = Instantiate(residentUnitTip, residentUnitTip.transform.parent);
            _image.transform.localScale = Vector3.one;
            residentUnitTips.Add(_image);
        }
        _image.gameObject.SetActive(true);
        return _image.GetComponent<UIPart_UnitTip>();
    }
    /// <summary>
    /// Pool of edge arrows; OutScreenUnits[i] always uses outScreenTips[i].
    /// </summary>
    public List<UIPart_OutScreenTip> outScreenTips = new();
    public List<UnitBase> OutScreenUnits { get; set; }
    /// <summary>
    /// Keeps edge arrows for important main-world units: outscreen tip units, captains attacking a
    /// non-pagan society, rituals, and pagan ships with passengers. The list and each arrow's icon,
    /// count and click are rebuilt only on full updates; positions update every frame.
    /// </summary>
    public void RefreshOutScreenTips(bool _isUpdateAll = true)
    {
        if (_isUpdateAll)
        {
            OutScreenUnits = new();
            OutScreenUnits.AddRange(UnitControl.I.outscreenTipUnits);
            OutScreenUnits.AddRange(UnitControl.I.warUnits.Where(a =>
            {
                var _warBehaviorHandler = a.unitLinker.warBehaviorHandler;
                return _warBehaviorHandler.IsCaptain && _warBehaviorHandler.IsCommanding && _warBehaviorHandler.Task == WarTask.WarAttack && _warBehaviorHandler.targetSociety != null && !_warBehaviorHandler.targetSociety.IsPaganism;
            }));
            OutScreenUnits.AddRange(UnitControl.I.worldRituals[Config_Level.I.mainWorld]);
            OutScreenUnits.AddRange(PaganInvadeControl.I.paganShips.Where(a => a.unitContainerHandler.internalUnits.Count > 0));

            // Duplicates are removed and the list is sorted by unit ID so each unit keeps the same
            // arrow between rebuilds.
            OutScreenUnits = OutScreenUnits.Where(a => a.World == Config_Level.I.mainWorld).Distinct().OrderBy(a => a.unitLinker.GetID()).ToList();

            for (int i = 0; i < OutScreenUnits.Count; i++)
            {
                if (i >= this.outScreenTips.Count)
                {
                    this.outScreenTips.Add(Instantiate(this.outScreenTip, this.outScreenTip.transform.parent));
                }
                var unit = OutScreenUnits[i];
                var outScreenTipUI = this.outScreenTips[i];
                outScreenTipUI.iconImage.sprite = GetUnitIcon(unit);
                outScreenTipUI.SetText(GetUnitCount(unit)?.ToString());
                // Clicking an arrow reads the unit and turns on camera follow so the view travels
                // to it.
                outScreenTipUI.EventTrigger.OnPointerClick = (_) =>
                {
                    this.StartRead(unit, true);
                    this.infoPanelUI.followToggle.isOn = true;
                };
            }

            for (int i = OutScreenUnits.Count; i < this.outScreenTips.Count; i++)
            {
                this.outScreenTips[i].gameObject.SetActive(false);
            }
        }

        // Runs every frame. It relies on the last full rebuild having made at least
        // OutScreenUnits.Count arrows.
        for (int i = 0; i < OutScreenUnits.Count; i++)
        {
            var unit = OutScreenUnits[i];
            var outScreenTipUI = this.outScreenTips[i];

            var uiPos = unit.unitLinker.GetCenterViewPos();
            var viewportPos = UnityEngine.Camera.main.WorldToViewportPoint(uiPos);

            // A negative viewport z means the unit is behind the camera, where the projection is
            // mirrored. Flipping x and y points the arrow to the correct side.
            float multiplier = viewportPos.z;
            if (multiplier < 0)
            {
                viewportPos.x = 1f - viewportPos.x;
                viewportPos.y = 1f - viewportPos.y;
                multiplier = -multiplier;
            }

            // Clamping pins the arrow to the screen edge when the unit is off screen.
            viewportPos.x = Mathf.Clamp01(viewportPos.x);
            viewportPos.y = Mathf.Clamp01(viewportPos.y);

            var screenPos = new Vector2(
                viewportPos.x * UnityEngine.Screen.width,
                viewportPos.y * UnityEngine.Screen.height);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.canvasRectTransform,
                screenPos,
                UIManager.Instance.ViewCamera,
                out Vector2 localPos);
            outScreenTipUI.transform.localPosition = localPos;

            RectTransform parentRect = outScreenTipUI.transform.parent as RectTransform;
            Bounds relativeBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(
                parentRect,
                outScreenTipUI.rectTrans);
            Vector2 canvasSize = parentRect.rect.size;

            // Bounds are measured from the parent's pivot, which these checks treat as the canvas
            // centre. The arrow shows only when it reaches more than 40 units past a half-size.
            // Example: half-width 960, arrow centred at 960 with extents 50: 960 + 50 - 40 = 970 >
            // 960, so it shows.
            if (Mathf.Abs(relativeBounds.center.x) + relativeBounds.extents.x - 40.0f > canvasSize.x / 2f ||
                Mathf.Abs(relativeBounds.center.y) + relativeBounds.extents.y - 40.0f > canvasSize.y / 2f)
            {
                outScreenTipUI.gameObject.SetActive(true);
                Vector2 offset = Vector2.zero;

                // Each edge check pushes the arrow back inside and sets its direction. Continuing
                // the example, the right edge at 1010 gives an offset of -50. Vertical checks run
                // last, so their direction wins at corners.
                float targetRight = relativeBounds.center.x - relativeBounds.extents.x;
                if (targetRight < -canvasSize.x / 2f)
                {
                    offset.x = -canvasSize.x / 2f - targetRight;
                    outScreenTipUI.SetDirection(UIPart_OutScreenTip.Direction.Left);
                }

                float targetLeft = relativeBounds.center.x + relativeBounds.extents.x;
                if (targetLeft > canvasSize.x / 2f)
                {
                    offset.x = canvasSize.x / 2f - targetLeft;
                    outScreenTipUI.SetDirection(UIPart_OutScreenTip.Direction.Right);
                }

                float targetTop = relativeBounds.center.y - relativeBounds.extents.y;
                if (targetTop < -canvasSize.y / 2f)
                {
                    offset.y = -canvasSize.y / 2f - targetTop;
                    outScreenTipUI.SetDirection(UIPart_OutScreenTip.Direction.Down);
                }

                float targetBottom = relativeBounds.center.y + relativeBounds.extents.y;
                if (targetBottom > canvasSize.y / 2f)
                {
                    offset.y = canvasSize.y / 2f - targetBottom;
                    outScreenTipUI.SetDirection(UIPart_OutScreenTip.Direction.Up);
                }

                outScreenTipUI.rectTrans.anchoredPosition += offset;
            }
            else
            {
                outScreenTipUI.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each building with an interaction button, paired with its button and a callback for its
    /// label text.
    /// </summary>
    public Dictionary<Building, ValueTuple<Button, Func<string>>> BuildingInteractions { get; } = new();
    /// <summary>
    /// Binds the first inactive button from the interactions list to a building and places it above
    /// the building's renderer. A building that is already registered is ignored, and at least one
    /// inactive button must remain or First throws.
    /// </summary>
    public void RegisterInteraction(Building _build, Action _action, Func<string> _getText)
    {
        if (this.BuildingInteractions.ContainsKey(_build))
            return;
        var cachedButton = this.interactions.First(a => !a.gameObject.activeSelf);
        cachedButton.gameObject.SetActive(true);
        // Old click listeners are removed because the button may have served another building
        // before.
        this.BuildingInteractions.Add(_build, new(cachedButton, _getText));
        cachedButton.onClick.RemoveAllListeners();
        cachedButton.onClick.AddListener(() =>
        {
            _action?.Invoke();
        });
        var renderer = _build.unitViewHandler.unitView.Renderer;
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(
                UnityEngine.Camera.main,
                renderer.transform.position + renderer.transform.up * (_build.config.height + 2.5f));
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.canvasRectTransform,
                screenPoint,
                UIManager.Instance.ViewCamera,
                out Vector2 localPosition);
        cachedButton.transform.localPosition = localPosition;
    }
    /// <summary>
    /// Hides the building's button, which returns it to the pool, and forgets the building; unknown
    /// buildings are ignored.
    /// </summary>
    public void CancelInteraction(Building _build)
    {
        if (!this.BuildingInteractions.ContainsKey(_build))
            return;
        this.BuildingInteractions[_build].Item1.gameObject.SetActive(false);
        this.BuildingInteractions.Remove(_build);
    }
    /// <summary>
    /// Moves each interaction button above its building, with a slightly higher offset than at
    /// registration, scales it with camera distance and refreshes its label from the callback.
    /// </summary>
    public void UpdateBuildingInteractions(bool _isUpdateAll = true)
    {
        foreach (var inter in this.BuildingInteractions)
        {
            var renderer = inter.Key.unitViewHandler.unitView.Renderer;
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(
                UnityEngine.Camera.main,
                renderer.transform.position + renderer.transform.up * (inter.Key.config.height + 3.5f));
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.canvasRectTransform,
                screenPoint,
                UIManager.Instance.ViewCamera,
                out Vector2 localPosition);
            inter.Value.Item1.transform.localPosition = localPosition;
            // Buttons grow as the camera zooms in. Example: minimum 10, maximum 110, distance 60
            // gives t = 0.5 and a scale of 1.75.
            inter.Value.Item1.transform.localScale = Vector3.one * Mathf.Lerp(2.5f, 1.0f, (PlayerControl.I.CameraDistance - PlayerControl.I.CameraMinDistance) / (PlayerControl.I.CameraMaxDistance - PlayerControl.I.CameraMinDistance));
            inter.Value.Item1.GetComponentInChildren<TextMeshProUGUI>().text = inter.Value.Item2.Invoke();
        }
    }

    /// <summary>
    /// Fills one faith side's addition and multiplier labels and their tooltips. Sources sharing a
    /// name and a failure state are grouped, and each group lists its count and summed value.
    /// Failed sources are marked but show no value.
    /// </summary>
    private void RefreshFaithBlock(bool _isPagan, UIPart_EventTrigger _additionEventTrigger, UIPart_EventTrigger _multiplyEventTrigger, string _additionTitleText, string _multiplyTitleText)
    {
        var (modifier, sourceInfos) = Level.I.GetFaithPointModifier(_isPagan);
        _additionEventTrigger.GetComponentInChildren<TextMeshProUGUI>().text = modifier.addition >= 0 ? "+" + modifier.addition : modifier.addition.ToString();
        // The multiplier shows 1 plus the summed ratio. Example: a ratioAddition of 0.25 shows
        // "x1.25".
        _multiplyEventTrigger.GetComponentInChildren<TextMeshProUGUI>().text = $"x{1 + modifier.ratioAddition}";

        // Key is source name plus whether that source is in a failed state.
        var groupins = new Dictionary<ValueTuple<string, bool>, List<ValueModifier>>();
        foreach (var sourceInfo in sourceInfos)
        {
            var _isFailure = sourceInfo.value3;
            var key = new ValueTuple<string, bool>(sourceInfo.value2.Text, _isFailure);
            if (!groupins.ContainsKey(key))
            {
                groupins.Add(key, new());
            }
            groupins[key].Add(sourceInfo.value1);
        }

        // Titles and descriptions are built now and captured by the tooltip callbacks, so tooltips
        // show the values from this refresh, not live ones.
        var addTitle = _additionTitleText + ":" + modifier.addition;
        var tempTitle = _multiplyTitleText + ":" + (1 + modifier.ratioAddition);
        var additionDes = "";
        // The multiplier description always starts with the base +1 line, matching the 1 + ratio
        // shown.
        var multiplyDes = Config_LocalizedText.I.uiBaseValue.Text.Text + "(+1)\n";
        foreach (var sourceInfo in groupins)
        {
            float _temp1 = 0;
            float _temp2 = 0;
            var _isFailure = sourceInfo.Key.Item2;
            foreach (var _mod in sourceInfo.Value)
            {
                _temp1 += _mod.addition;
                _temp2 += _mod.ratioAddition;
            }
            // A group appears in a list only if its sum for that part is non-zero.
            if (_temp1 != 0)
            {
                if (_isFailure)
                {
                    additionDes += $"{sourceInfo.Key.Item1}({Config_LocalizedText.I.uiBuildingFailure.Text.Text})x{sourceInfo.Value.Count}\n";
                }
                else
                {
                    string _temp = _temp1 > 0 ? "+" + _temp1 : _temp1.ToString();
                    additionDes += $"{sourceInfo.Key.Item1}x{sourceInfo.Value.Count}({_temp})\n";
                }
            }
            if (_temp2 != 0)
            {
                if (_isFailure)
                {
                    multiplyDes += $"{sourceInfo.Key.Item1}({Config_LocalizedText.I.uiBuildingFailure.Text.Text})x{sourceInfo.Value.Count}\n";
                }
                else
                {
                    string _temp = _temp2 > 0 ? "+" + _temp2 : _temp2.ToString();
                    multiplyDes += $"{sourceInfo.Key.Item1}x{sourceInfo.Value.Count}({_temp})\n";
                }
            }
        }

        _additionEventTrigger.SetDetail(() =>
        {
            return new()
            {
                title = addTitle,
                description = additionDes
            };
        }, null, DetailDirection.Left);
        _multiplyEventTrigger.SetDetail(() =>
        {
            return new()
            {
                title = tempTitle,
                description = multiplyDes
            };
        }, null, DetailDirection.Left);
    }
    /// <summary>
    /// Refreshes both the Olympian and the pagan faith modifier blocks, and does nothing unless a
    /// full update is requested.
    /// </summary>
    public void RefreshFaithModifty(bool _isUpdateAll = true)
    {
        if (!_isUpdateAll) return;

        RefreshFaithBlock(false, this.olympainAddition, this.olympainMultiply, Config_LocalizedText.I.uiOlympainAddition.Text.Text, Config_LocalizedText.I.uiOlympainMultiply.Text.Text);
        RefreshFaithBlock(true, this.paganAddition, this.paganMultiply, Config_LocalizedText.I.uiPaganAddition.Text.Text, Config_LocalizedText.I.uiPaganMultiply.Text.Text);
    }

    /// <summary>
    /// Shows the belief map tooltip 42 canvas units above a world point with both faith counts, or
    /// hides it.
    /// </summary>
    public void ShowBeliefMapTip(bool _isShow, Vector3 _pos, int _olympianCount = 0, int _paganismCount = 0)
    {
        if (_isShow)
        {
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(
                UnityEngine.Camera.main,
                _pos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.canvasRectTransform,
                screenPoint,
                UIManager.Instance.ViewCamera,
                out Vector2 localPosition);
            this.beliefMapTip.transform.localPosition = localPosition;
            this.beliefMapTip.anchoredPosition += new Vector2(0, 42);
            this.beliefMapTip.gameObject.SetActive(true);
            this.beliefMapTip.GetComponentInChildren<TextMeshProUGUI>().text = string.Format(Config_LocalizedText.I.uiBeliefMapTip.Text.Text, _olympianCount, _paganismCount);
        }
        else
        {
            this.beliefMapTip.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clones the aiming icon under the HUD at the cursor and spins it while it shrinks to nothing
    /// over 0.2 seconds, then destroys it. A pooled particle effect at the mouse world point uses
    /// the same sprite.
    /// </summary>
    private void PlayUseIconImageAnim()
    {
        // play ability icon crush animation
        UnityEngine.UI.Image animationImage = Instantiate(this.useIconImage.gameObject, this.usingObj.position, Quaternion.identity, transform).GetComponent<Image>();
        var particle = ObjectPoolManager.Instance.Get<NormalFX>(Art_Level.I.crushUIPfx);
        particle.OnEnable((_) =>
        {
            _.transform.position = PlayerControl.I.MouseWorldPos;
            _.GetComponent<UnityEngine.ParticleSystem>().textureSheetAnimation.SetSprite(0, animationImage.sprite);
        });
        // A tween drives a local ratio from 0 to 1, and its setter updates scale and rotation from
        // that ratio.
        float ratio = 0f;
        DOTween.To(() => ratio, (a) =>
        {
            ratio = a;
            animationImage.transform.localScale = Mathf.Lerp(1f, 0f, ratio) * Vector3.one;
            animationImage.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Lerp(0f, 360f, ratio));
        }, 1, 0.2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            Destroy(animationImage.gameObject);
        });
    }

    /// <summary>
    /// Readable the camera moves toward while isFollowReadable is true.
    /// </summary>
    public IReadable CameraFollowReadable { get; set; }

    /// <summary>
    /// Follows the mouse each frame in UpdateView and holds the aiming icon and count.
    /// </summary>
    public RectTransform usingObj;
    public UnityEngine.UI.Image useIconImage;
    public TextMeshProUGUI useCountText;

    /// <summary>
    /// Shown only while the current aim can be cast.
    /// </summary>
    public RectTransform canUseSign;

    /// <summary>
    /// Ends aiming. If an ability was being aimed, it removes that ability's feature view types and
    /// refreshes those units, clears every highlight and cursor indicator, and rebuilds the ability
    /// bar. Cancel is always left pointing back here.
    /// </summary>
    private void EndUse()
    {
        if (this.usingGodAbility != null)
        {
            if (this.usingGodAbility != null)
            {
                foreach (var type in this.usingGodAbility.config.showFeatureViewUnits)
                {
                    UnitViewHandler.showFeatureViewUnitTypes.Remove(type);
                }
                foreach (var type in this.usingGodAbility.config.showFeatureViewUnits)
                {
                    UnitControl.I.GetAllUnits(Config_Level.I.controlWorlds, type).ForEach(a => a.unitLinker.unitViewHandler.OnPanelRefresh());
                }
            }

            // usingGodAbility is cleared before the highlight calls and RefreshAbilities, so the
            // bar redraws without an aimed ability.
            this.usingGodAbility = null;
            this.PreHighlightUnits(null);
            this.HighlightUnits(null);
            this.HighlightCells(null, null);
            this.HighlightSocieties(null);

            this.rangeTip.gameObject.SetActive(false);
            this.useIconImage.gameObject.SetActive(false);
            this.useCountText.gameObject.SetActive(false);
            this.canUseSign.gameObject.SetActive(false);
            this.RefreshAbilities();
        }

        this.onCancel = () => { this.EndUse(); };
    }

    /// <summary>
    /// Moves a highlight list from its old to its new contents, switching off removed items and
    /// switching on added ones, then stores the new set. It returns early when the new list has the
    /// same count and no item outside the old list. Null means clear all. Example: old {A,B}, new
    /// {B,C}: A off, C on, stored {B,C}.
    /// </summary>
    private void UpdateHighlight<T>(List<T> _oldList, List<T> _newList, Action<T, bool> _setStatus)
    {
        // 如果新列表与旧列表完全相同，则直接返回
        if (_newList != null && _newList.Count == _oldList.Count && !_newList.Except(_oldList).Any())
            return;

        // 使用HashSet来存储新旧列表中的元素，以便快速查找
        HashSet<T> newHash = _newList == null ? new() : new(_newList);
        HashSet<T> oldHash = new(_oldList);

        // 移除旧列表中不在新列表中的元素（设置为关闭状态）
        foreach (var oldElement in _oldList)
        {
            if (!newHash.Contains(oldElement))
            {
                _setStatus(oldElement, false);
            }
        }

        // 添加新列表中不在旧列表中的元素（设置为开启状态）
        foreach (var newElement in newHash)
        {
            if (!oldHash.Contains(newElement))
            {
                _setStatus(newElement, true);
            }
        }

        // The stored list comes from the set, so duplicates in the input are dropped.
        _oldList.Clear();
        _oldList.AddRange(newHash);
    }

    /// <summary>
    /// Ability currently being aimed; non-null makes OnUpdateInternal call UseAbility instead of
    /// normal picking.
    /// </summary>
    public GodAbility usingGodAbility;
    /// <summary>
    /// Lists of what is currently highlighted, kept by UpdateHighlight so only changes touch the
    /// units or societies.
    /// </summary>
    public List<UnitBase> preHighlightUnits = new();
    public List<UnitBase> highlightUnits = new();
    public List<Society> highlightSocieties = new();
    public RectTransform beliefMapTip;

    public GameObject interactionsObj;
    public GameObject worldTipsObj;
    public Config_Occupation societyIconOccupation;
    public Image residentUnitTip;

    /// <summary>
    /// Sets the weaker pre-highlight on units that could be chosen.
    /// </summary>
    public void PreHighlightUnits(List<UnitBase> _units)
    {
        // When switched on, a unit whose type is in the feature view set and which has effect
        // features gets its panel opened with features shown. In every other case features are
        // hidden on any existing panel.
        this.UpdateHighlight(this.preHighlightUnits, _units, (u, v) =>
        {
            u.unitLinker.unitViewHandler.SetPreHighlightStatus(v);
            var _features = u.unitLinker.featureHandler?.EffectFeatures;
            if (v && UnitViewHandler.showFeatureViewUnitTypes.Any(a => a.HasFlag(u.unitLinker.GetUnitBasicType())) && _features != null && _features.Count > 0)
            {
                u.unitLinker.unitViewHandler.TryOpenUnitPanel();
                u.unitLinker.unitViewHandler.unitPanel?.Show_Feature();
            }
            else if (u.unitLinker.unitViewHandler.unitPanel != null)
            {
                u.unitLinker.unitViewHandler.unitPanel.Hide_Feature();
            }
        });
    }
    /// <summary>
    /// Main highlight for units, using the same rule for feature panels as PreHighlightUnits.
    /// </summary>
    public void HighlightUnits(List<UnitBase> _units)
    {
        this.UpdateHighlight(this.highlightUnits, _units, (u, v) =>
        {
            u.unitLinker.unitViewHandler.SetHighlightStatus(v);
            var _features = u.unitLinker.featureHandler?.EffectFeatures;
            if (v && UnitViewHandler.showFeatureViewUnitTypes.Any(a => a.HasFlag(u.unitLinker.GetUnitBasicType())) && _features != null && _features.Count > 0)
            {
                u.unitLinker.unitViewHandler.TryOpenUnitPanel();
                u.unitLinker.unitViewHandler.unitPanel?.Show_Feature();
            }
            else if (u.unitLinker.unitViewHandler.unitPanel != null)
            {
                u.unitLinker.unitViewHandler.unitPanel.Hide_Feature();
            }
        });
    }
    /// <summary>
    /// Pooled markers for valid and invalid target cells, collected once in OnInitInternal.
    /// </summary>
    public List<GameObject> rightCellTips, wrongCellTips;
    public GameObject rightCellTipObj, wrongCellTipObj;

    /// <summary>
    /// Places a valid marker on each given cell and an invalid marker on each wrong cell, in order,
    /// and hides the unused markers. Cells beyond the marker count are not shown.
    /// </summary>
    public void HighlightCells(List<MapPoint> _cells, List<MapPoint> _wrongCells)
    {
        for (int i = 0; i < rightCellTips.Count; i++)
        {
            if (_cells != null && i < _cells.Count)
            {
                rightCellTips[i].SetActive(true);
                // A map position (x, y) becomes the world point (x, 0.1, y), just above the
                // ground.
                rightCellTips[i].transform.position = new Vector3(_cells[i].pos.x, 0.1f, _cells[i].pos.y);
                rightCellTips[i].transform.SetScale(Vector3.one);
            }
            else
            {
                rightCellTips[i].SetActive(false);
            }
        }

        for (int i = 0; i < wrongCellTips.Count; i++)
        {
            if (_wrongCells != null && i < _wrongCells.Count)
            {
                wrongCellTips[i].SetActive(true);
                wrongCellTips[i].transform.position = new Vector3(_wrongCells[i].pos.x, 0.1f, _wrongCells[i].pos.y);
                wrongCellTips[i].transform.SetScale(Vector3.one);
            }
            else
            {
                wrongCellTips[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Highlights societies with the same diff as units, so unchanged societies are not touched.
    /// </summary>
    public void HighlightSocieties(List<Society> _societies)
    {
        this.UpdateHighlight(this.highlightSocieties, _societies, (u, v) =>
        {
            u.SetHighlightStatus(v);
        });
    }

    /// <summary>
    /// Returns the units within a distance of the mouse world point, nearest first.
    /// </summary>
    public List<UnitBase> GetMouseRangeUnit(List<Config_World> _worlds, float _range)
    {
        // The map query uses a radius 20 larger, then the exact distance check below trims the
        // result.
        List<UnitBase> units = Map.I.GetStraightRangeUnits(_worlds, PlayerControl.I.MouseCellPos, _range + 20f);
        List<UnitBase> datas = new(units.Count);
        var mousePos = PlayerControl.I.MouseWorldPos;
        for (int i = 0; i < units.Count; i++)
        {
            UnitBase cachedUnit = units[i];
            // 如果是载入载具的单位就排除掉
            if (cachedUnit.unitLinker.Container != null)
                continue;
            var viewPos = cachedUnit.unitLinker.GetCenterViewPos();
            // The unit's height is set to 0 before measuring, so its height does not change the
            // distance.
            var v = new Vector3(viewPos.x, 0f, viewPos.z) - mousePos;
            if (v.magnitude > _range) continue;
            datas.Add(cachedUnit);
        }

        // Sorted by squared distance, which orders the same as true distance without square roots.
        datas.Sort((a, b) =>
        {
            var posA = a.unitLinker.GetCenterViewPos();
            var vecA = new Vector3(posA.x, 0f, posA.z) - mousePos;
            var posB = b.unitLinker.GetCenterViewPos();
            var vecB = new Vector3(posB.x, 0f, posB.z) - mousePos;
            return vecA.sqrMagnitude.CompareTo(vecB.sqrMagnitude);
        });
        return datas;
    }
    /// <summary>
    /// Collects the units on grids within 15 of the mouse cell as picking candidates. The
    /// dictionary keeps one entry for a unit found on several grids.
    /// </summary>
    public Dictionary<UnitBase, Vector2> GetMouseRangeUnitDatas()
    {
        List<MapGrid> cash15Grids = Map.I.GetMapGridsWithDistance(PlayerControl.I.MouseCellPos, 15);
        Dictionary<UnitBase, Vector2> datas = new(64);
        for (int i = 0; i < cash15Grids.Count; i++)
        {
            List<UnitBase> units = cash15Grids[i].mainGridData.units;
            for (int j = 0; j < units.Count; j++)
            {
                UnitBase unit = units[j];
                datas[unit] = unit.unitLinker.GetViewPos();
            }
        }

        return datas;
    }
    /// <summary>
    /// Tests whether the mouse ray hits a visible pixel of a renderer. The ray is intersected with
    /// the renderer's facing plane, and the hit is mapped to a texture pixel. It returns true if
    /// any pixel within _padding of it has alpha above 0.01. _distance is the ray distance to the
    /// plane, used to rank candidates.
    /// </summary>
    private bool IsPointInVisibleTextureArea(
        Renderer _renderer,
        Vector2 _mousePoint,
        int _padding,
        out float _distance)
    {
        if (_renderer == null)
        {
            _distance = 0f;
            return false;
        }

        var material = _renderer.sharedMaterial;
        if (material == null)
        {
            _distance = 0f;
            return false;
        }

        // Sampling with GetPixelBilinear needs textures that can be read from the CPU.
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(_mousePoint);

        // The plane faces along the renderer's forward, which suits flat sprites and quads.
        Plane plane = new Plane(_renderer.transform.forward, _renderer.transform.position);
        if (!plane.Raycast(ray, out _distance))
        {
            return false;
        }

        var worldPoint = ray.GetPoint(_distance);
        var localPoint = _renderer.transform.InverseTransformPoint(worldPoint);
        // Depth is dropped so the bounds test only checks the face of the image.
        localPoint.z = 0;

        if (_renderer is SpriteRenderer spriteRenderer)
        {
            Sprite sprite = spriteRenderer.sprite;
            if (sprite == null) return false;

            Texture2D texture = sprite.texture;
            if (texture == null) return false;

            // Sprites: the hit is normalised inside the local bounds, mirrored for flips, and
            // mapped into the sprite's rectangle on its texture.
            Bounds localBounds = spriteRenderer.localBounds;
            if (!localBounds.Contains(localPoint))
                return false;

            float normalizedX = Mathf.InverseLerp(localBounds.min.x, localBounds.max.x, localPoint.x);
            float normalizedY = Mathf.InverseLerp(localBounds.min.y, localBounds.max.y, localPoint.y);

            if (spriteRenderer.flipX) normalizedX = 1f - normalizedX;
            if (spriteRenderer.flipY) normalizedY = 1f - normalizedY;

            Rect textureReadRect = sprite.textureRect;
            Vector2 basePixel = new Vector2(
                textureReadRect.x + (normalizedX * textureReadRect.width),
                textureReadRect.y + (normalizedY * textureReadRect.height));

            // Checks a square of (2p+1)² pixels. Example: padding 3 checks 49 pixels. Samples
            // outside the texture are skipped.
            for (int dx = -_padding; dx <= _padding; dx++)
            {
                for (int dy = -_padding; dy <= _padding; dy++)
                {
                    Vector2 offsetPixel = basePixel + new Vector2(dx, dy);

                    float u = offsetPixel.x / texture.width;
                    float v = offsetPixel.y / texture.height;

                    if (u < 0f || u > 1f || v < 0f || v > 1f)
                        continue;

                    if (texture.GetPixelBilinear(u, v).a > 0.01f)
                        return true;
                }
            }
            return false;
        }
        else
        {
            // Meshes: the hit is normalised inside the mesh bounds and mapped through the
            // material's texture scale and offset to a pixel.
            Texture2D mainTexture = material.mainTexture as Texture2D;
            if (mainTexture == null)
            {
                _distance = 0f;
                return false;
            }

            MeshFilter meshFilter = _renderer.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                _distance = 0f;
                return false;
            }

            Mesh mesh = meshFilter.sharedMesh;
            if (mesh == null)
            {
                _distance = 0f;
                return false;
            }

            Bounds bounds = mesh.bounds;
            if (!bounds.Contains(localPoint))
                return false;

            float normalizedX = Mathf.InverseLerp(bounds.min.x, bounds.max.x, localPoint.x);
            float normalizedY = Mathf.InverseLerp(bounds.min.y, bounds.max.y, localPoint.y);

            Vector2 scale = material.mainTextureScale;
            Vector2 offset = material.mainTextureOffset;
            Vector2 uv = (new Vector2(normalizedX, normalizedY) * scale) + offset;

            float texWidth = mainTexture.width;
            float texHeight = mainTexture.height;
            Vector2 basePixel = new Vector2(uv.x * texWidth, uv.y * texHeight);

            for (int dx = -_padding; dx <= _padding; dx++)
            {
                for (int dy = -_padding; dy <= _padding; dy++)
                {
                    Vector2 offsetPixel = basePixel + new Vector2(dx, dy);

                    float sampleU = offsetPixel.x / texWidth;
                    float sampleV = offsetPixel.y / texHeight;

                    if (sampleU < 0f || sampleU > 1f || sampleV < 0f || sampleV > 1f)
                        continue;

                    if (mainTexture.GetPixelBilinear(sampleU, sampleV).a > 0.01f)
                        return true;
                }
            }

            return false;
        }
    }
    /// <summary>
    /// Picks the unit drawn under the mouse: first an exact pixel test, then a retry allowing 3
    /// pixels of tolerance so thin sprites can still be clicked.
    /// </summary>
    public UnitBase GetMouseUnit()
    {
        Dictionary<UnitBase, Vector2> unitDatas = this.GetMouseRangeUnitDatas();
        if (unitDatas == null || unitDatas.Count == 0)
            return null;

        UnitBase closestUnit = TryPickUnit(unitDatas, _expand: 0);
        closestUnit ??= TryPickUnit(unitDatas, _expand: 3);

        return closestUnit;
    }

    /// <summary>
    /// Among candidates with a visible pixel under the mouse, chooses the nearest by ray distance.
    /// Near-equal distances are broken by the higher sorting layer, then the higher sorting order.
    /// Units that are not showing or have no renderer are skipped.
    /// </summary>
    private UnitBase TryPickUnit(Dictionary<UnitBase, Vector2> _unitDatas, int _expand)
    {
        UnitBase closestUnit = null;
        float closestDistance = float.MaxValue;
        int bestSortingLayer = int.MinValue;
        int bestSortingOrder = int.MinValue;

        foreach (var pair in _unitDatas)
        {
            var unit = pair.Key;

            if (unit?.unitLinker?.unitViewHandler is not { } viewHandler) 
                continue;

            if (!viewHandler.IsShowing) 
                continue;

            if (viewHandler.unitView?.Renderer is not { } renderer)
                continue;

            if (!IsPointInVisibleTextureArea(renderer, Input.mousePosition, _expand, out float currentDistance))
                continue;

            int currentLayer = SortingLayer.GetLayerValueFromID(renderer.sortingLayerID);
            int currentOrder = renderer.sortingOrder;

            bool shouldSelect =
                currentDistance < closestDistance ||
                (Mathf.Approximately(currentDistance, closestDistance) && currentLayer > bestSortingLayer) ||
                (Mathf.Approximately(currentDistance, closestDistance) && currentLayer == bestSortingLayer && currentOrder > bestSortingOrder);

            if (!shouldSelect)
                continue;

            closestDistance = currentDistance;
            bestSortingLayer = currentLayer;
            bestSortingOrder = currentOrder;
            closestUnit = unit;
        }

        return closestUnit;
    }


    /// <summary>
    /// Returns the first society whose view grids include the hovered grid, or null.
    /// </summary>
    public Society GetMouseSociety()
    {
        var grid = Map.I.GetMapGridWithPos(PlayerControl.I.MouseCellPos);
        return SocietyControl.GetSocieties((a) => a.ViewGrids.Contains(grid)).FirstOrDefault();
    }

    public void ShowTip(string _tipText)
    {
        this.tipUI.ShowTip(_tipText);
    }

    public UIPart_Tip tipUI;

    public GameObject taskTipObj;
    public GameObject taskTipsShowPart;
    public Button btnShowTaskTip, btnHideTaskTip;
    public TextMeshProUGUI taskTipItem;

    public GameObject guideObj;
    public UIPart_GuideTip guideTip;
    public List<UIPart_GuideTip> guideTips = new();

    /// <summary>
    /// Opens the info panel for a readable. Reading the same readable again only updates follow.
    /// When another readable is open, the panel hides first and the new one is shown from the hide
    /// callback. Finally the new readable is marked selected and any aimed ability ends.
    /// </summary>
    public void StartRead(IReadable _readble, bool _isTryFollow = true, bool _isReadHistory = false)
    {
        // Reading any society completes the CheckSociety guide.
        if (_readble is Society)
        {
            Level.I.CompleteGuide(GuideType.CheckSociety);
        }
        if (PlayerControl.I.CurrentReadable == _readble)
        {

            this.infoPanelUI.followToggle.isOn = _isTryFollow && PlayerControl.I.CurrentReadable.World == Config_Level.I.mainWorld;
            return;
        }

        // Sets the current readable, shows the panel, syncs the follow and collect toggles and
        // marks reading as active.
        void _StartReadInternal()
        {
            PlayerControl.I.CurrentReadable = _readble;
            this.infoPanelUI.Show(PlayerControl.I.CurrentReadable, _isReadHistory);
            this.infoPanelUI.followToggle.isOn = _isTryFollow && PlayerControl.I.CurrentReadable.World == Config_Level.I.mainWorld;
            this.infoPanelUI.collectToggle.isOn = PlayerControl.I.collectReadables.Contains(PlayerControl.I.CurrentReadable);
            this.isReading = true;
            this.RefreshCollectUnitPanel();
        }

        if (this.isReading)
        {
            this.CameraFollowReadable = _readble;
            this.infoPanelUI.followToggle.isOn = _isTryFollow && PlayerControl.I.CurrentReadable.World == Config_Level.I.mainWorld;
            // follow is not ended here, so the camera can keep following across the switch; the
            // new panel opens only once the hide finishes.
            this.EndRead(() => { _StartReadInternal(); }, false);
        }
        else
        {
            _StartReadInternal();
        }

        _readble.SetSelectedStatus(true);
        this.EndUse();
    }

    /// <summary>
    /// Closes the info panel if one is open. It deselects the current readable, turns off follow
    /// when asked, and runs _onComplete after the panel's hide finishes. When nothing is being
    /// read, _onComplete is never called.
    /// </summary>
    public void EndRead(Action _onComplete = null, bool _isEndFollow = true)
    {
        if (this.isReading)
        {
            this.isReading = false;
            if (_isEndFollow)
            {
                this.infoPanelUI.followToggle.isOn = false;
            }
            if (PlayerControl.I.CurrentReadable != null)
            {
                PlayerControl.I.CurrentReadable.SetSelectedStatus(false);
                PlayerControl.I.CurrentReadable = null;
            }
            this.RefreshCollectUnitPanel();
            // Follow is turned off once more when the hide finishes, after any earlier state.
            this.infoPanelUI.Hide(() =>
            {
                this.infoPanelUI.followToggle.isOn = false;
                _onComplete?.Invoke();
            });
        }
    }

    /// <summary>
    /// Shake animations paired by index with the stage sign lists below.
    /// </summary>
    public List<DtAnimWrapper> olympionStageSignDtAnims;
    public List<DtAnimWrapper> paganismStageSignDtAnims;
    public List<UIPart_EventTrigger> olympionStageSigns;
    public List<UIPart_EventTrigger> paganismStageSigns;

    /// <summary>
    /// Per-god ability boxes on normal levels; RefreshAbilities clones godAbilitiesBox into the
    /// layout when more are needed.
    /// </summary>
    public List<UIPart_GodAbilitiesBox> godAbilitiesBoxs;

    /// <summary>
    /// Pooled society tips found under worldTipsObj.
    /// </summary>
    public List<UIPart_SocietyTip> societyTips;

    // sandbox
    public List<Toggle> sandBoxToggles;
    /// <summary>
    /// Faiths with a sandbox tab, in tab order; index i matches sandBoxToggles[i].
    /// </summary>
    public List<Config_Faith> sandBoxFaiths;
    /// <summary>
    /// Ability groups shown in the sandbox bar; entry 0 is the scene template and the rest are
    /// clones.
    /// </summary>
    public List<Transform> sandBoxAbilityGroups;
    public bool isShowAbilityDrawer;
    public bool isShowTaskDrawer;
    /// <summary>
    /// True while the artifact tab is selected, so RefreshAbilities shows artifacts instead of
    /// faith content.
    /// </summary>
    public bool isSelectArtifactTag;

    /// <summary>
    /// Faith whose content the sandbox bar shows; set to the first sandbox faith on open.
    /// </summary>
    public Config_Faith curSandBoxSelectFaith;
}
