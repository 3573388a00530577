/*
 * Shows an info panel for whatever readable object is being read, through a group of tabs whose
 * visibility depends on the object's runtime type (human, building, society, family, ship and the
 * like). Awake collects the pooled child widgets of each tab page and wires the button listeners
 * once. Show records the target in a back/forward history and then runs RefreshLayout and
 * RefreshView, and Update repeats those two calls every 0.2 seconds while a target is set.
 * RefreshLayout decides which tab buttons appear and keeps one toggle on; RefreshView fills only
 * the page that is active in the hierarchy. Most lists reuse a fixed pool of widgets, putting item
 * i on widget i and hiding the rest, so items past the pool size are not shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameModules.DtAnim;
using GameModules.SoundModule;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace

public partial class UIPart_InfoPanel : MonoBehaviour
{
    /// <summary>
    /// Root object of the visible panel: Awake hides it, RefreshLayout turns it on whenever a
    /// target is set, and Hide turns it off again.
    /// </summary>
    public GameObject content;
    /// <summary>
    /// Holds one page entry per TabPageType; Awake finds pages by type, RefreshLayout shows or
    /// hides each tab button by the target's type, and RefreshView fills the page that is active in
    /// the hierarchy.
    /// </summary>
    public TabPageGroup tabPageGroup;

    #region Basic

    /// <summary>
    /// Ending an edit here writes or removes the target's custom name; TitleView leaves the field's
    /// text alone while it has focus so typing is not overwritten by the 0.2 second refresh.
    /// </summary>
    public TMP_InputField nameInputField;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI sexText;
    public TextMeshProUGUI ageText;
    public TextMeshProUGUI healthText;
    public TextMeshProUGUI statusText;
    public Image iconImage;
    public Button btnEditName;
    /// <summary>
    /// This list and the other widget lists filled in Awake are replaced there from the children of
    /// their page or container, so the inspector contents of these lists do not survive startup.
    /// </summary>
    public List<UIPart_Feature> commonFeatureUIs;
    public List<UIPart_Buff> commonBuffUIs;

    #endregion

    #region Occupation

    public UIPart_Text2 societyLabel;
    public UIPart_Text2 familyLabel;
    public UIPart_Text2 occupationLabel;
    public UIPart_Text2 workHouseLabel;
    public UIPart_Text2 attackPowerLabel;
    public UIPart_Text2 defensePowerLabel;
    public UIPart_Bar strengthBar;
    public UIPart_Bar charmBar;
    public UIPart_Bar wisdomBar;
    public UIPart_Bar hungryBar;
    public UIPart_Bar happinessBar;
    /// <summary>
    /// Shows one segment for each faith with positive devotion, largest first; HumanView also
    /// attaches a hover detail that lists the same values.
    /// </summary>
    public UIPart_Bar_MultiValue faithBar;

    #endregion

    #region Relationship

    public GameObject relationshipObj;
    public Button btnGenealogy;
    public Button btnFamily;
    /// <summary>
    /// Pool of relationship rows taken from relationshipObj in Awake; UnitRelationshipView shows at
    /// most this many relationships.
    /// </summary>
    public List<UIPart_Text2> relationshipUIs;

    #endregion

    #region Animal

    public UIPart_Text2 beastAttackPowerLabel;
    public UIPart_Text2 beastDefensePowerLabel;
    public UIPart_Bar beastHungryBar;
    public TextMeshProUGUI beastDecriptionText;
    public List<UIPart_IconWithCount> beastOutResourceUIs;

    #endregion

    #region Ship

    public UIPart_Text2 shipSocietyLabel;
    public UIPart_Text2 shipPortLabel;
    public GameObject shipTripObj;
    public List<UIPart_Text2> shipUnitUIs;

    #endregion

    #region Derivant

    public UIPart_Text2 derivantAttackPowerLabel;
    public UIPart_Text2 derivantDefensePowerLabel;
    public UIPart_Text2 derivantOwnerLabel;
    public UIPart_Text2 derivantOntologyLabel;
    public TextMeshProUGUI derivantDecriptionText;
    public TextMeshProUGUI derivantStatusText;
    public List<UIPart_Feature> derivantFeatureUIs;
    public List<UIPart_Buff> derivantBuffUIs;

    #endregion

    #region ResourceNode

    public TextMeshProUGUI resourceNodeDecriptionText;
    public List<UIPart_Feature> resourceNodeFeatureUIs;
    public List<UIPart_Buff> resourceNodeBuffUIs;
    public List<UIPart_IconWithCount> resourceNodeOutResourceUIs;

    #endregion

    #region Bulding

    public UIPart_Text2 buildingLabel;
    public UIPart_Text2 buildingSocietyLabel;
    public UIPart_Text2 buildingLivabilityLabel;
    public UIPart_Text2 buildingPropertyLabel;
    public GameObject internalUnitObj;
    public TextMeshProUGUI buildingDescriptionText;
    public UIPart_Bar_Icon workProgress;
    public Color craftColor;
    public Color decomposeColor;
    public List<UIPart_Feature> buildingFeatureUIs;
    public List<UIPart_Buff> buildingBuffUIs;

    #endregion

    #region Ritual

    public TextMeshProUGUI ritualDescriptionText;
    public UIPart_Bar prayHumanCountProgress;
    public UIPart_Bar prayValueProgress;
    public List<UIPart_Feature> ritualFeatureUIs;
    public List<UIPart_Buff> ritualBuffUIs;

    #endregion

    #region Internal

    /// <summary>
    /// Pool of rows for the units held inside a container, taken from internalUnitObj in Awake and
    /// filled by ContainerView.
    /// </summary>
    public List<UIPart_Text> internalUnitUIs;

    #endregion

    #region Work

/// <summary>
/// 所有物品 
/// </summary>
    public List<UIPart_IconAndCountWithBg> workListItemUIs;
    /// <summary>
    /// Employee foldout groups of the work page; Show collapses each of them whenever a new target
    /// is shown.
    /// </summary>
    public List<UIPart_FoldoutGroup> buildingEmployUIs;
    /// <summary>
    /// Taken from every icon-with-count widget under the building page in Awake.
    /// </summary>
    public List<UIPart_IconWithCount> keepListItemUIs;

    #endregion

    #region Family

    public UIPart_Text2 houseLabel;
    public UIPart_Text2 houseSocietyLabel;
    public UIPart_Text2 familyPropertyLabel;
    public UIPart_Text2 familyWealthLabel;
    public GameObject familyMemberObj;
    public GameObject familyResourceObj;
    public List<UIPart_Text2> familyMembersUIs;
    public List<UIPart_IconWithCount> familyResourceUIs;

    #endregion

    #region Merchants

    public UIPart_Text2 merchantsSelfMoneyLabel;
    public UIPart_Text2 merchantsTargetMoneyLabel;
    public GameObject merchantsResourceObj;
    public UIPart_Text2 merchantsStatusText;
    public UIPart_Text2 merchantsTargetText;
    public List<UIPart_IconWithCount> merchantsResourceUIs;

    #endregion

    #region Society

    public UIPart_Text2 societyTechValueText;
    public UIPart_Text2 societyBuildingCountText;
    public UIPart_Text2 societyLifeTimeText;
    public UIPart_Text2 societyBattlePowerText;
    public UIPart_Bar_MultiValue societyFaithBar;
    public UIPart_Bar_MultiValue societyAgeBar;
    public UIPart_Bar_MultiValue societyMarriageBar;
    public UIPart_Bar_MultiValue societyWealthBar;
    public UIPart_Bar_MultiValue societyHouseBar;
    public Transform societyStateObj;
    public UIPart_IconWithCount societyStateUI;
    public GameObject societyOccupationObj;
    public GameObject societyBuildingObj;
    public GameObject societyRelationshipObj;
    public GameObject societyResourceObj;
    public List<UIPart_FoldoutGroup> societyOccupationUIs;
    public List<UIPart_FoldoutGroup> societyBuildingUIs;
    public List<UIPart_Text3> societyRelationshipUIs;
    public List<UIPart_FoldoutGroup> societyResourceUIs;

    /// <summary>
    /// Pool of society state icons; Awake appends the inspector-assigned societyStateUI to it, so
    /// that widget is one of the slots SocietyBasicView fills.
    /// </summary>
    public List<UIPart_IconWithCount> societyStateItemUIs;

    public UIPart_Text2 societyWealthTotalText;
    public UIPart_Text2 societyPriceIndexText;
    public UIPart_Text2 societyFoodTotalText;
    public UIPart_Text2 societyFoodText;

    #endregion

    #region Army

    public UIPart_Text2 commanderText;
    public UIPart_Text2 armyStatusText;
    public UIPart_Text2 armyTargetText;
    public UIPart_Text2 armyFightPowerText;
    public List<UIPart_FoldoutGroup> armyUIs;

    #endregion

    #region Diary

    public TextMeshProUGUI diaryText;
    public TextMeshProUGUI diaryIndexText;
    public Button diaryLastButton;
    public Button diaryNextButton;

    #endregion

    #region Log

    public TextMeshProUGUI logText;

    #endregion

    #region gathering

    public TextMeshProUGUI gatheringName;
    public TextMeshProUGUI gatheringDes;
    public GameObject gatheringResources;

    /// <summary>
    /// Replayed by the start button when the owning society lacks the resources the gathering
    /// needs.
    /// </summary>
    public DtAnimWrapper gatheringResourcesAnim;
    public UIPart_Bar gatheringFill;

    /// <summary>
    /// Options are rebuilt on every GatheringView call from the living societies other than the
    /// owner, ordered by id; the start button builds the same list, so the selected index names the
    /// same society in both places.
    /// </summary>
    public TMP_Dropdown gatheringTarget;
    public GameObject gatheringCd;
    public TextMeshProUGUI gatheringCdText;

    public Button startGatheringButton;

    public GameObject paganCantActionTip;

    public List<UIPart_IconWithCount> gatheringResourceUIs;

    #endregion

    #region History

    /// <summary>
    /// The object currently shown; null means nothing is shown, and RefreshLayout and RefreshView
    /// then return at once.
    /// </summary>
    public IReadable target;
    /// <summary>
    /// Targets read before, newest at index 0; RefreshHistories drops invalid entries and keeps at
    /// most 100.
    /// </summary>
    public List<IReadable> histories = new List<IReadable>();
    /// <summary>
    /// Position in histories of the entry now shown; 0 is the newest, and larger values are older
    /// entries.
    /// </summary>
    public int index;
    /// <summary>
    /// Moves to the older entry (index + 1); nextButton moves back toward the newest (index - 1).
    /// </summary>
    public Button lastButton;
    public Button nextButton;

    public Toggle followToggle;
    public Toggle collectToggle;

    public Button techTreeButton;

    public int lastTabPageValue;

    /// <summary>
    /// Time.time of the last full refresh in Update, used to limit those refreshes to one every 0.2
    /// seconds.
    /// </summary>
    public float lastUpdateAllViewTime;

    #endregion

    /// <summary>
    /// Runs once: hides the panel, fills the widget pools from the tab pages, selects the first tab
    /// and wires every button listener used later.
    /// </summary>
    private void Awake()
    {
        // The panel stays hidden until a target is shown through RefreshLayout.
        content.SetActive(false);
        //Init
        nameInputField.onEndEdit.AddListener(a =>
        {
            // On end of edit: an empty string removes the custom name so the default name shows
            // again; text equal to the current DisplayName adds nothing; any other text adds or
            // replaces the entry for the target.
            var tar = target;
            if (string.IsNullOrEmpty(a))
            {
                if (Level.I.customNameDict.ContainsKey(tar))
                {
                    Level.I.customNameDict.Remove(tar);
                }
                
                return;
            }

            if (a.Equals(tar.DisplayName))
                return;
            if (Level.I.customNameDict.ContainsKey(tar))
            {
                Level.I.customNameDict[tar] = a;
            }
            else
            {
                Level.I.customNameDict.Add(tar, a);
            }
        });
        // Each page is found by its TabPageType, and its widgets are taken from its children
        // including inactive ones, so the hierarchy order decides which item lands on which
        // widget.
        var commonPage = tabPageGroup.pageDatas.Find(a=>a.type == TabPageType.Status).page;
        commonFeatureUIs = commonPage.GetComponentsInChildren<UIPart_Feature>(true).ToList();
        commonBuffUIs = commonPage.GetComponentsInChildren<UIPart_Buff>(true).ToList();
        
        
        var buildingPage = tabPageGroup.pageDatas.Find(a=>a.type == TabPageType.Building).page;
        buildingFeatureUIs = buildingPage.GetComponentsInChildren<UIPart_Feature>(true).ToList();
        buildingBuffUIs = buildingPage.GetComponentsInChildren<UIPart_Buff>(true).ToList();
        // Every icon-with-count widget under the building page is collected here, whatever
        // sub-object it sits in.
        keepListItemUIs = buildingPage.GetComponentsInChildren<UIPart_IconWithCount>(true).ToList();
        
        var ritualPage = tabPageGroup.pageDatas.Find(a=>a.type == TabPageType.Ritual).page;
        ritualFeatureUIs = ritualPage.GetComponentsInChildren<UIPart_Feature>(true).ToList();
        ritualBuffUIs = ritualPage.GetComponentsInChildren<UIPart_Buff>(true).ToList();
        
        var workPage = tabPageGroup.pageDatas.Find(a=>a.type == TabPageType.Work).page;
        workListItemUIs = workPage.GetComponentsInChildren<UIPart_IconAndCountWithBg>(true).ToList();
        // The work page gives two pools: item icons for recipes and ships, and foldout groups for
        // employees.
        buildingEmployUIs = workPage.GetComponentsInChildren<UIPart_FoldoutGroup>(true).ToList();
        
        // These pools come from dedicated container objects instead of whole pages, so only
        // widgets under those containers are used.
        relationshipUIs = relationshipObj.GetComponentsInChildren<UIPart_Text2>(true).ToList();
        internalUnitUIs = internalUnitObj.GetComponentsInChildren<UIPart_Text>(true).ToList();
        familyMembersUIs = familyMemberObj.GetComponentsInChildren<UIPart_Text2>(true).ToList();
        familyResourceUIs = familyResourceObj.GetComponentsInChildren<UIPart_IconWithCount>(true).ToList();
        merchantsResourceUIs = merchantsResourceObj.GetComponentsInChildren<UIPart_IconWithCount>(true).ToList();
        societyResourceUIs = societyResourceObj.GetComponentsInChildren<UIPart_FoldoutGroup>(true).ToList();
        societyOccupationUIs = societyOccupationObj.GetComponentsInChildren<UIPart_FoldoutGroup>(true).ToList();
        societyBuildingUIs = societyBuildingObj.GetComponentsInChildren<UIPart_FoldoutGroup>(true).ToList();
        societyRelationshipUIs = societyRelationshipObj.GetComponentsInChildren<UIPart_Text3>(true).ToList();
        
        var resoucePage = tabPageGroup.pageDatas.Find(a=>a.type == TabPageType.ResourceNode).page;
        // The inactive flag collects every widget on this page, whether active at startup or not.
        resourceNodeOutResourceUIs = resoucePage.GetComponentsInChildren<UIPart_IconWithCount>(true).ToList();
        resourceNodeFeatureUIs = resoucePage.GetComponentsInChildren<UIPart_Feature>(true).ToList();
        resourceNodeBuffUIs = resoucePage.GetComponentsInChildren<UIPart_Buff>(true).ToList();
        
        var beastPage = tabPageGroup.pageDatas.Find(a=>a.type == TabPageType.Beast).page;
        beastOutResourceUIs = beastPage.GetComponentsInChildren<UIPart_IconWithCount>(true).ToList();
        
        shipUnitUIs = shipTripObj.GetComponentsInChildren<UIPart_Text2>(true).ToList();

        var derivantPage = tabPageGroup.pageDatas.Find(a => a.type == TabPageType.Derivant).page;
        derivantFeatureUIs = derivantPage.GetComponentsInChildren<UIPart_Feature>(true).ToList();
        derivantBuffUIs = derivantPage.GetComponentsInChildren<UIPart_Buff>(true).ToList();
        
        var armyPage = tabPageGroup.pageDatas.Find(a=>a.type == TabPageType.Army).page;
        armyUIs = armyPage.GetComponentsInChildren<UIPart_FoldoutGroup>(true).ToList();

        
        gatheringResourceUIs = gatheringResources.GetComponentsInChildren<UIPart_IconWithCount>(true).ToList();
        // The template state widget joins the pool so it is filled by the same loop as any other
        // slot.
        societyStateItemUIs.Add(societyStateUI);
        
        // After the group is set up the first page's toggle is turned on, so a tab is selected
        // before any target arrives; RefreshLayout moves the selection if that tab is later
        // hidden.
        tabPageGroup.Init(this);
        tabPageGroup.pageDatas[0].tabToggle.isOn = true;
        
        
        //查看记录
        lastButton.onClick.AddListener((() =>
        {
            // Invalid entries are pruned before comparing, so index is checked against the current
            // count; the button stops at the oldest entry and otherwise reads the next older one
            // through the HUD.
            RefreshHistories();
            if (index >= histories.Count - 1)
                return;

            index++;
            UIManager.Instance.GetView<UI_LevelHud>().StartRead(histories[index], true, true);
        }));
        nextButton.onClick.AddListener((() =>
        {
            // Same pruning, then steps toward the newest entry and stops at index 0.
            RefreshHistories();
            if (index <= 0)
                return;
            index--;
            UIManager.Instance.GetView<UI_LevelHud>().StartRead(histories[index], true, true);
        }));

        //科技树
        techTreeButton.onClick.AddListener((() =>
        {
            // The tech tree view gets its society before it is stacked; the cast gives null when
            // the current readable is not a Society.
            UIManager.Instance.GetView<UI_TechTree>().selectSociety = PlayerControl.I.CurrentReadable as Society;
            UIManager.Instance.StackView<UI_TechTree>(new UIRequest_TechTree()
            {
                OnClose = (() =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().Resume("TechTree");
                })
            });
            // Pause and the Resume in OnClose use the same key string, so the HUD is resumed only
            // by the matching close.
            UIManager.Instance.GetView<UI_LevelHud>().Pause("TechTree");
        }));

        startGatheringButton.onClick.AddListener((() =>
        {
            // Only a Building target can start a gathering; any other target makes the click do
            // nothing.
            if (target is not Building build)
                return;
            // With too few resources the required-resource row is animated to draw attention and
            // nothing starts.
            if (!build.Society.CheckResources(build.config.gathering.needResources))
            {
                gatheringResourcesAnim.Replay();
                return;
            }

            if (build.config.gathering.isNeedTarget)
            {
                // Built with the same filter and id ordering as GatheringView, so the dropdown
                // value picks the society shown at that position.
                var targets = Level.I.societyControl.societies.Where(a => a.isAlive && a != build.SocietyOwner).OrderBy(a=>a.id)
                    .ToList();
                build.gatheringTarget = targets[gatheringTarget.value];
            }
            // Starts the gathering on the building once the target, if one is needed, has been
            // assigned.
            build.HoldGathering();
        }));

        btnGenealogy.onClick.AddListener((() =>
        {
            // The genealogy view gets null as its target when the current target is not a Human.
            UIManager.Instance.StackView<UI_Genealogy>(new UIRequest_Genealogy()
            {
                Target = target as Human,
                OnClose = (() =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().Resume("Genealogy");
                })
            });
            UIManager.Instance.GetView<UI_LevelHud>().Pause("Genealogy");
        }));

        btnFamily.onClick.AddListener((() =>
        {
            // Reads the family of the current unit; UnitRelationshipView only makes this button
            // interactable when the unit has a Family.
            var family = (target as UnitBase).unitLinker.GetFamily();
            // Opens the family in the panel through the HUD with both flags false.
            UIManager.Instance.GetView<UI_LevelHud>().StartRead(family, false, false);
        }));

        btnEditName.onClick.AddListener((() =>
        {
            // The HUD is paused before the name dialog opens and resumed by OnClose with the same
            // key.
            UIManager.Instance.GetView<UI_LevelHud>().Pause("EditName");
            UIManager.Instance.StackView<UI_NameEdit>(new UIRequest_NameEdit()
            {
                GetName = () => target.DisplayName,
                OnConfirm = a =>
                {
                    // The callbacks read the target field when they run, not when the dialog
                    // opened, so the name goes to whatever target the panel holds at confirm time.
                    if (Level.I.customNameDict.ContainsKey(target))
                    {
                        Level.I.customNameDict[target] = a;
                    }
                    else
                    {
                        Level.I.customNameDict.Add(target, a);
                    }
                },
                OnReset = () =>
                {
                    // Reset removes the custom name so the default DisplayName is used again.
                    if (Level.I.customNameDict.ContainsKey(target))
                    {
                        Level.I.customNameDict.Remove(target);
                    }
                },
                OnClose = (() =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().Resume("EditName");
                })
            });
        }));
    }

    /// <summary>
    /// Removes every entry whose IsValid is false, stepping i back after a removal so the element
    /// that shifts into slot i is still checked, then trims the list to the newest 100; with 105
    /// valid entries, indices 100 to 104 are removed.
    /// </summary>
    public void RefreshHistories()
    {
        for (int i = 0; i < histories.Count; i++)
        {
            var h = histories[i];
            if(h.IsValid())
                continue;
            histories.RemoveAt(i);
            i--;
        }

        // The history cap; older entries beyond this count are discarded.
        var limit = 100;
        if (histories.Count > limit)
        {
            histories.RemoveRange(limit, histories.Count - limit);
        }
    }

    /// <summary>
    /// Shows a target: when it comes from a normal selection and not history navigation, entries
    /// newer than the current position are dropped and the target goes to the front. Example:
    /// histories [A,B,C] with index 1 (B); showing D removes A to give [B,C], sets index 0, then
    /// inserts D for [D,B,C]. A target equal to the front entry is not inserted twice.
    /// </summary>
    public void Show(IReadable _target, bool _isReadHistory)
    {
        if (!_isReadHistory)
        {
            if (index > 0)
            {
                histories.RemoveRange(0, index);
                RefreshHistories();
                index = 0;
            }
            if (_target != histories.FirstOrDefault())
            {
                histories.Insert(0, _target);
                RefreshHistories();
            }
        }
        target = _target;
        // -1 tells DiaryLogView to jump to the newest diary entry of the new target.
        diaryIndex = -1;
        // Tab visibility and selection are settled before RefreshView picks which page to fill.
        RefreshLayout();
        // Employee foldouts start collapsed for each newly shown target.
        buildingEmployUIs.ForEach(a=>a.ResetFoldout());
        RefreshView();
        // Selection sounds play only for targets in the main world, and each sound object is moved
        // to the target's view position when it becomes enabled.
        if (target.World == Config_Level.I.mainWorld)
        {
            switch (target)
            {
                case Beast beast:
                {
                    // A beast plays its configured sound only when one is assigned; humans share
                    // the level's human sound, and resource nodes use their own select sound.
                    if(beast.config.sound)
                        SoundManager.Instance.PlaySoundEffect(beast.config.sound).OnEnable((a=>a.transform.position = target.ViewPos));
                    break;
                }
                case Human when Art_Level.I.humanSound:
                    SoundManager.Instance.PlaySoundEffect(Art_Level.I.humanSound).OnEnable((a=>a.transform.position = target.ViewPos));
                    break;
                case ResourceNode node:
                {
                    if(node.config.selectSound)
                        SoundManager.Instance.PlaySoundEffect(node.config.selectSound).OnEnable((a=>a.transform.position = target.ViewPos));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Decides which tab buttons are visible for the current target and keeps exactly the valid
    /// selection: tabs that were on stay on if still visible, and if none is on the first visible
    /// tab is turned on; with no visible tab the read is ended.
    /// </summary>
    public void RefreshLayout()
    {
        if (target == null)
            return;

        // History buttons are refreshed here as well, so they follow pruning done since the last
        // call.
        RefreshButtonStatus();
        content.SetActive(true);


        // Null for targets that are not units, such as Family and Society, which only match the
        // cases that test their own type.
        var unitTarget = target as UnitBase;
        
        //先暂时记录 待会用于恢复
        var dict = new Dictionary<TabPageType, bool>();
        foreach (var page in tabPageGroup.pageDatas)
        {
            dict.Add(page.type, page.tabToggle.isOn);
        }
        //特殊判定 要显示的tab
        foreach (var page in tabPageGroup.pageDatas)
        {
            // Every tab button is hidden first and only the matching case turns it back on; a page
            // type not listed in the switch stays hidden.
            page.tabToggle.transform.parent.gameObject.SetActive(false);//先判定 再显示
            switch (page.type)
            {
                case TabPageType.Status:
                    // The status tab is for units other than buildings, resource nodes and
                    // rituals.
                    if (unitTarget != null && !(target is Building || target is ResourceNode || target is Ritual))
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Human:
                    if (unitTarget != null && target is Human)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Merchants:
                    if (unitTarget != null)
                    {
                        // The merchant tab needs a human whose current occupation carries the
                        // merchant flag.
                        if(target is Human human && human.unitLinker.occupationHandler.CurrentOccupation.unitFlag.HasFlag(UnitFlag.IsMerchant))//human是商人
                            page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Building:
                    if (unitTarget != null && target is Building)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                
                case TabPageType.Ritual:
                    if (unitTarget != null && target is Ritual)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Work:
                    // The work tab needs a building whose config has the work house flag.
                    if (unitTarget is Building building)
                    {
                        if(building.config.unitFlag.HasFlag(UnitFlag.IsWorkHouse))//建筑是工作建筑
                            page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.UnitRelationship:
                    if (unitTarget != null && target is Human)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Family:
                    if (target is Family)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Diary:
                    if (unitTarget != null && target is Human)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.SocietyBasic:
                case TabPageType.SocietyOccupation:
                case TabPageType.SocietyBuilding:
                case TabPageType.SocietyResources:
                case TabPageType.SocietyRelationship:
                    if (target is Society)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Container:
                    // Shown only when the unit has a container handler, which ContainerView then
                    // reads without a null check.
                    if (unitTarget is { unitLinker: { unitContainerHandler: not null } })
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.ResourceNode:
                    if (unitTarget != null && target is ResourceNode)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Beast:
                    if (unitTarget != null && target is Beast)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Ship:
                    if (unitTarget != null && target is Ship)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Derivant:
                    if (unitTarget != null && target is Derivant)
                    {
                        page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Army:
                    // Shown only when the unit has a war handler whose task is not Idle.
                    if (unitTarget is {unitLinker: {warBehaviorHandler: {Task: not WarTask.Idle} }} )
                    {
                            page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Gathering:
                    // Shown only for buildings that report they can gather.
                    if (unitTarget is Building { IsCanGathering: true })
                    {
                            page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
                case TabPageType.Log:
                    // Units qualify only through an animal handler, because LogView reads the
                    // unit's log from that handler.
                    if (target is Family || target is Society || (unitTarget != null && unitTarget.unitLinker.animalHandler != null))
                    {
                            page.tabToggle.transform.parent.gameObject.SetActive(true);
                    }
                    break;
            }
        }
        
        //恢复原状态
        foreach (var page in tabPageGroup.pageDatas)
        {
            // A tab that was on but whose button is now hidden is switched off; a tab still
            // visible keeps its state, so the chosen tab carries over between targets of the same
            // kind.
            if (dict[page.type])
            {
                if (!page.tabToggle.transform.parent.gameObject.activeSelf)
                {
                    //原先应该要显示的，由于被禁用 又得取消
                    page.tabToggle.isOn = false;
                }
            }
        }
        //假如显示列向量都为空，则显示第一个
        var noOn = true;
        // Checks whether any toggle is still on after the restore step.
        foreach (var element in tabPageGroup.pageDatas)
        {
            if (element.tabToggle.isOn)
                noOn = false;
        }

        if (noOn)
        {
            // Falls back to the first visible tab; with none visible the HUD ends the read, since
            // this target has nothing to show.
            var page = tabPageGroup.pageDatas.FirstOrDefault(a=>a.tabToggle.transform.parent.gameObject.activeSelf);
            if (page != null)
                page.tabToggle.isOn = true;
            else 
                UIManager.Instance.GetView<UI_LevelHud>().EndRead();
        }
    }

    /// <summary>
    /// Clears the target so the periodic refresh does nothing, hides the panel and then runs the
    /// callback right away.
    /// </summary>
    public void Hide(Action _onComplete)
    {
        target = null;
        content.SetActive(false);
        _onComplete?.Invoke();
    }
    
    /// <summary>
    /// Full refresh at most every 0.2 seconds: with the last refresh at 10.0, a frame at 10.15
    /// returns early and one at 10.2 refreshes.
    /// </summary>
    private void Update()
    {
        if (lastUpdateAllViewTime + 0.2f > Time.time)
            return;
        lastUpdateAllViewTime = Time.time;
        RefreshLayout();
        RefreshView();
    }

    void RefreshButtonStatus()
    {
        // Each history button is both disabled and hidden when there is no entry in its direction.
        lastButton.interactable = index < histories.Count - 1;
        lastButton.gameObject.SetActive(lastButton.interactable);
        nextButton.interactable = index > 0;
        nextButton.gameObject.SetActive(nextButton.interactable);
    }

    #region Refresh View

    /// <summary>
    /// Updates the title, then fills only the page found active in the hierarchy; every other page
    /// keeps its old contents until it is selected.
    /// </summary>
    public void RefreshView()
    {
        if (target == null)
            return;

        TitleView();

        // The first page active in the hierarchy decides the view; with none active the enum's
        // zero value is used.
        var tabPageType = (tabPageGroup.pageDatas.Find(a=>a.page.activeInHierarchy)?.type ?? 0);
        switch (tabPageType)
        {
            case TabPageType.Status:
                BasicView();
                break;
            case TabPageType.Human:
                HumanView();
                break;
            case TabPageType.Building:
                BuildingView();
                break;
            
            case TabPageType.Ritual:
                RitualView();
                break;
            case TabPageType.Container:
                ContainerView();
                break;
            case TabPageType.UnitRelationship:
                UnitRelationshipView();
                break;
            case TabPageType.Work:
                WorkView();
                break;
            case TabPageType.Family:
                FamilyView();
                break;
            case TabPageType.Diary:
                DiaryLogView();
                break;
            case TabPageType.SocietyBasic:
                SocietyBasicView();
                break;
            case TabPageType.SocietyOccupation:
                SocietyOccupationView();
                break;
            case TabPageType.SocietyBuilding:
                SocietyBuildingView();
                break;
            case TabPageType.SocietyRelationship:
                SocietyRelationshipView();
                break;
            case TabPageType.SocietyResources:
                SocietyResourcesView();
                break;
                
            case TabPageType.ResourceNode:
                ResourceNodeView();
                break;
            case TabPageType.Beast:
                BeastView();
                break;
            case TabPageType.Ship:
                ShipView();
                break;
            case TabPageType.Derivant:
                DerivantView();
                break;
            case TabPageType.Merchants:
                MerchantsView();
                break;
            case TabPageType.Army:
                ArmyView();
                break;
            case TabPageType.Gathering:
                GatheringView();
                break;
            case TabPageType.Log:
                LogView();
                break;
        }
    }

    public void TitleView()
    {
        // While the user is typing, the field keeps their text; the plain name label still
        // updates.
        if (!nameInputField.isFocused)
        {
            nameInputField.text = target.DisplayName;
        }
        nameText.text = target.DisplayName;
        // A target without a gender leaves the label empty.
        sexText.text = target.Gender?.ToString();
        ageText.text = target.AgeDescription.Text;
        healthText.text = target.HealthDescription.Text;
        iconImage.sprite = target.UIIcon;
        // The icon image takes the sprite's own size, so icons of different sizes are not
        // stretched.
        iconImage.SetNativeSize();
    }

    /// <summary>
    /// Fills a feature pool and a buff pool from the unit's handlers: widget i shows item i, extra
    /// widgets are hidden, and items past the pool size are not shown.
    /// </summary>
    private void UpdateFeatureAndBuffView(UnitBase unit,
        List<UIPart_Feature> _featureUIs, List<UIPart_Buff> _buffUIs)
    {
        //特性
        var features = unit.unitLinker?.featureHandler?.EffectFeatures ?? (new List<Feature>());
        for (int i = 0; i < _featureUIs.Count; i++)
        {
            var featureUI = _featureUIs[i];
            if (i < features.Count)
            {
                var data = features[i];
                featureUI.gameObject.SetActive(true);
                featureUI.UpdateView(data);

                // The hover detail is built on demand from the feature captured for this slot.
                featureUI.EventTrigger.SetDetail(() => data.config.GetMainDetail(), () => data.config.GetSecDetails());
            }
            else
            {
                featureUI.gameObject.SetActive(false);
            }
        }
        //效果
        var buffs = unit.unitLinker?.buffHandler?.buffs ?? new List<Buff>();
        for (int i = 0; i < _buffUIs.Count; i++)
        {
            var buffUI = _buffUIs[i];
            if (i < buffs.Count)
            {
                var data = buffs[i];
                buffUI.gameObject.SetActive(true);
                buffUI.UpdateView(data);
                buffUI.EventTrigger.SetDetail(() => (data.GetMainDetail()), () => data.GetSecDetails());
            }
            else
            {
                buffUI.gameObject.SetActive(false);
            }
        }
    }

    public void BasicView()
    {
        // Only units have a status page; statusText becomes empty when the unit has no animal
        // handler.
        var unit = target as UnitBase;
        if (unit == null)
            return;
        UpdateFeatureAndBuffView(unit, commonFeatureUIs, commonBuffUIs);
        statusText.text = unit.unitLinker.animalHandler?.GetStatusLog();
    }
    
    /// <summary>
    /// Puts a building's full name on a label, links the label to read that building and attaches
    /// its config detail; a null building shows the localized none text and no detail.
    /// </summary>
    public void SetBuilding(UIPart_Text2 _text, Building _building)
    {
        
        if (_building != null)
        {
            _text.text2.text = _building.unitLinker.GetFullName();
            _text.EventTrigger.OnPointerClick = _ =>
            {
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(_building);
            };

            // The detail is built on hover from the captured building config.
            _text.EventTrigger.SetDetail(() => (_building == null ? null : _building.config.GetMainDetail()), () => _building.config.GetSecDetails());
        }
        else
        {
            _text.text2.text = Config_LocalizedText.I.none.Text.Text;
            _text.EventTrigger.CancelDetail();
        }
    }

    /// <summary>
    /// Puts a society's name on a label with a click to read it and a hover detail of its name and
    /// description; a null society shows the localized none text and clears both click and detail.
    /// </summary>
    public void SetSociety(UIPart_Text2 _text, Society _society)
    {
        if (_society != null)
        {
            _text.text2.text = _society.DisplayName;
            _text.EventTrigger.OnPointerClick = _ =>
            {
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(_society);
            };

            _text.EventTrigger.SetDetail(() => _society == null ? null : new Detail
            {
                title = _society.DisplayName,
                description = _society.Description.Text
            }, null);
        }
        else
        {
            _text.text2.text = Config_LocalizedText.I.none.Text.Text;
            _text.EventTrigger.OnPointerClick = null;
            _text.EventTrigger.CancelDetail();
        }
    }

    /// <summary>
    /// Same pattern as SetSociety for a family label.
    /// </summary>
    public void SetFamily(UIPart_Text2 _text, Family _family)
    {
        if (_family != null)
        {
            _text.text2.text = _family.DisplayName;
            _text.EventTrigger.OnPointerClick = _ =>
            {
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(_family);
            };

            _text.EventTrigger.SetDetail(()=> _family == null ? null : new Detail
            {
                title = _family.DisplayName,
                description = _family.Description.Text
            }, null);
        }
        else
        {
            _text.text2.text = Config_LocalizedText.I.none.Text.Text;
            _text.EventTrigger.OnPointerClick = null;
            _text.EventTrigger.CancelDetail();
        }
    }

    /// <summary>
    /// Fills the human page: society, family, work house, occupation, attack and defence, the five
    /// attribute bars and the faith bar.
    /// </summary>
    public void HumanView()
    {
        var unit = target as UnitBase;
        if (unit == null)
            return;
        var society = unit.unitLinker.GetSociety();
        var family = unit.unitLinker.GetFamily();
        var occupation = unit.unitLinker?.occupationHandler;

        SetSociety(societyLabel, society);
        SetFamily(familyLabel, family);
        SetBuilding(workHouseLabel, occupation?.workHouse);
        
        // Without a current occupation the label shows the localized none text and its detail is
        // removed.
        if (occupation?.CurrentOccupation != null)
        {
            occupationLabel.text2.text = occupation?.DisplayName.Text;
            occupationLabel.EventTrigger.SetDetail(()=> (occupation?.CurrentOccupation == null ? null : occupation.CurrentOccupation.GetMainDetail()), () => occupation.CurrentOccupation.GetSecDetails());
        }
        else
        {
            occupationLabel.text2.text = Config_LocalizedText.I.none.Text.Text;
            occupationLabel.EventTrigger.CancelDetail();
        }

        // Attack and defence labels share the breakdown builders also used by the beast and
        // derivant pages.
        SetDamageDetail(attackPowerLabel, unit);

        SetArmorDetail(defensePowerLabel, unit);

        var attHandler = unit.AttributeHandler;
        // Each bar shows the attribute's current value against its maximum from the attribute
        // handler.
        strengthBar.UpdateValue(attHandler.StrengthConfig.DisplayName.Text, attHandler.Strength,
            attHandler.GetAttributeMaxValue(AttributeType.Strength), false);
        charmBar.UpdateValue(attHandler.CharmConfig.DisplayName.Text, attHandler.Charm,
            attHandler.GetAttributeMaxValue(AttributeType.Charm), false);
        wisdomBar.UpdateValue(attHandler.WisdomConfig.DisplayName.Text, attHandler.Wisdom,
            attHandler.GetAttributeMaxValue(AttributeType.Wisdom), false);
        hungryBar.UpdateValue(attHandler.HungryConfig.DisplayName.Text, attHandler.Hungry,
            attHandler.GetAttributeMaxValue(AttributeType.Hungry), false);
        happinessBar.UpdateValue(attHandler.HappinessConfig.DisplayName.Text, attHandler.Happiness,
            attHandler.GetAttributeMaxValue(AttributeType.Happiness), false);

        // Without a current faith the bar's hover detail is removed and the bar itself is not
        // updated here.
        if (attHandler.currentFaith != null)
        {
            var faithInfo = new List<(Config_Faith config, int value)>();
            // faithDevotions is indexed in step with ConfigTables.I.faiths; only faiths with
            // positive devotion are listed.
            for (int i = 0; i < attHandler.faithDevotions.Length; i++)
            {
                if (attHandler.faithDevotions[i] > 0)
                {
                    faithInfo.Add((ConfigTables.I.faiths[i], attHandler.faithDevotions[i]));
                }
            }

            // Sorting by the negated value gives descending devotion; the query is enumerated
            // twice below and yields the same order both times.
            var sortedInfos = faithInfo.OrderBy(a => -a.value);
            // The bar title is the current faith's name, two spaces, the name of its devotion
            // level, and the devotion value in parentheses.
            var faithName = attHandler.currentFaith.DisplayName.Text + "  " + attHandler.GetFaithDevotionConfig(attHandler.currentFaith).DisplayName.Text + String.Format("({0})",attHandler.GetFaithDevotion(attHandler.currentFaith));
            faithBar.UpdateValue(faithName, sortedInfos.Select(a => (null as string, a.config.color, (float)a.value)).ToList());

            // One line per faith in descending order, with the final newline trimmed.
            string description = "";
            foreach (var info in sortedInfos)
            {
                description +=  $"{info.config.DisplayName.Text}:{info.value}\n";
            }
            description = description.TrimEnd('\n');
            faithBar.EventTrigger.SetDetail(()=>new Detail{title = Config_LocalizedText.I.faithDevotionText.Text.Text, description = description}, null);
        }
        else
        {
            faithBar.EventTrigger.CancelDetail();
        }
    }

    /// <summary>
    /// Writes the final damage on the label and builds a hover breakdown: base is basic plus every
    /// addition, percent is the sum of every ratio addition, multiplier is the product of every
    /// multiply. Example: basic 10, child addition 2, ratio 0.5, multiply 2 gives lines for base
    /// 12, percent 0.5 and multiplier 2, ending in "12*(1+0.5)*2=" and the reported final value.
    /// </summary>
    public void SetDamageDetail(UIPart_Text2 _text, UnitBase _unit)
    {
        var damage = _unit.unitLinker.GetDamage();
        // The label uses one decimal; the breakdown uses up to two.
        _text.text2.text = damage.finial.ToString("0.#");
        string damageDes = "";
        {
            // Base line: basic value plus the child, strength and other additions.
            float baseValue = 0;
            baseValue += damage.basic;
            baseValue += damage.childModifier.addition;
            baseValue += damage.strengthModifier.addition;
            foreach (var item in damage.others)
            {
                baseValue += item.modifier.addition;
            }
            damageDes += $"   {Config_LocalizedText.I.uiAttackBase.Text.Text}：{baseValue:0.##}\n";
            damageDes += $"     --{Config_LocalizedText.I.uiBaseValue.Text.Text}：{damage.basic:0.##}\n";
            if (damage.childModifier.addition != 0)
                damageDes += $"     --{Config_LocalizedText.I.uiChildAddition.Text.Text}：{damage.childModifier.addition:0.##}\n";
            if (damage.strengthModifier.addition != 0)
                damageDes += $"     --{Config_LocalizedText.I.uiStrengthAddition.Text.Text}：{damage.strengthModifier.addition:0.##}\n";
            // Other modifiers are grouped by their log text, so two entries with the same text and
            // additions 3 and 2 show as one line of 5; zero additions are left out.
            var otherAdds = new Dictionary<string, float>();
            foreach (var item in damage.others)
            {
                if (item.modifier.addition != 0)
                {
                    if(!otherAdds.ContainsKey(item.logText.Text))
                        otherAdds.Add(item.logText.Text, 0);
                    otherAdds[item.logText.Text] += item.modifier.addition;
                }
            }

            foreach (var kv in otherAdds)
            {
                damageDes += $"     --{kv.Key}{Config_LocalizedText.I.uiAddition.Text.Text}：{kv.Value:0.##}\n";
            }

            // Percent total sums the ratio additions of child, strength and every other modifier.
            float percentValue = 0;
            percentValue += damage.childModifier.ratioAddition;
            percentValue += damage.strengthModifier.ratioAddition;
            foreach (var item in damage.others)
            {
                percentValue += item.modifier.ratioAddition;
            }

            // The percent section appears only when at least one ratio addition is nonzero.
            if (damage.childModifier.ratioAddition != 0 || damage.strengthModifier.ratioAddition != 0 ||
                damage.others.Any(a => a.modifier.ratioAddition != 0))
            {
                damageDes += "\n";
                damageDes +=
                    $"   {Config_LocalizedText.I.uiPercentAddition.Text.Text}：{percentValue:0.##}\n";
                if (damage.childModifier.ratioAddition != 0)
                    damageDes += $"     --{Config_LocalizedText.I.uiChildAddition.Text.Text}：{damage.childModifier.ratioAddition:0.##}\n";
                if (damage.strengthModifier.ratioAddition != 0)
                    damageDes += $"     --{Config_LocalizedText.I.uiStrengthAddition.Text.Text}：{damage.strengthModifier.ratioAddition:0.##}\n";
                var otherPercents = new Dictionary<string, float>();
                foreach (var item in damage.others)
                {
                    if (item.modifier.ratioAddition != 0)
                    {
                        if (!otherPercents.ContainsKey(item.logText.Text))
                            otherPercents.Add(item.logText.Text, 0);
                        otherPercents[item.logText.Text] += item.modifier.ratioAddition;
                    }
                }

                foreach (var kv in otherPercents)
                {
                    damageDes += $"     --{kv.Key}{Config_LocalizedText.I.uiAddition.Text.Text}：{kv.Value:0.##}\n";
                }
            }

            // Multiplier total is the product of every multiply, starting from 1, so modifiers at
            // 1 leave it unchanged.
            float multiValue = 1;
            multiValue *= damage.childModifier.multiply;
            multiValue *= damage.strengthModifier.multiply;
            foreach (var item in damage.others)
            {
                multiValue *= item.modifier.multiply;
            }

            if (damage.childModifier.multiply != 1|| damage.strengthModifier.multiply != 1 ||
                damage.others.Any(a => a.modifier.multiply != 1))
            {
                damageDes += "\n";
                damageDes +=
                    $"   {Config_LocalizedText.I.uiMultiplyAddition.Text.Text}：{multiValue:0.##}\n";
                if (damage.childModifier.multiply != 1)
                    damageDes += $"     --{Config_LocalizedText.I.uiChildAddition.Text.Text}：{damage.childModifier.multiply:0.##}\n";
                if (damage.strengthModifier.multiply != 1)
                    damageDes += $"     --{Config_LocalizedText.I.uiStrengthAddition.Text.Text}：{damage.strengthModifier.multiply:0.##}\n";
                // Grouped multiplies start at 1 and are multiplied, so two entries of 1.5 with the
                // same text show as 2.25.
                var otherMultis = new Dictionary<string, float>();
                foreach (var item in damage.others)
                {
                    if (item.modifier.multiply != 1)
                    {
                        if (!otherMultis.ContainsKey(item.logText.Text))
                            otherMultis.Add(item.logText.Text, 1);
                        otherMultis[item.logText.Text] *= item.modifier.multiply;
                    }
                }

                foreach (var kv in otherMultis)
                {
                    damageDes += $"     --{kv.Key}{Config_LocalizedText.I.uiAddition.Text.Text}：{kv.Value:0.##}\n";
                }
            }

            damageDes += "\n";
            // The sign is written explicitly: 0.5 gives "+0.5" and the formula "(1+0.5)", while
            // -0.2 keeps its own minus and gives "(1-0.2)".
            var percentStr = percentValue >= 0 ? ("+" + percentValue.ToString("0.##")) : percentValue.ToString("0.##");
            // The right side of the formula is the final value reported by the damage data, not a
            // value computed from the parts shown.
            damageDes +=
                $"{$"     {baseValue:0.##}*(1{percentStr})*{multiValue:0.##}={damage.finial:0.##}"}";
          
        }
        // The detail title joins the label's own caption with the final value; the description is
        // left aligned so the indented breakdown lines up.
        _text.EventTrigger.SetDetail(()=>new Detail{title = _text.text1.text + " " + damage.finial.ToString("0.#"), description = damageDes}, null, _mainDesTextAlignmentOptions:TextAlignmentOptions.Left);
    }

    /// <summary>
    /// Builds the defence breakdown the same way SetDamageDetail builds the attack one, from the
    /// unit's armor data and with the defence base caption.
    /// </summary>
    public void SetArmorDetail(UIPart_Text2 _text, UnitBase _unit)
    {
        var damage = _unit.unitLinker.GetArmor();
        _text.text2.text = damage.finial.ToString("0.#");
        string armorDes = "";
        {
            float baseValue = 0;
            baseValue += damage.basic;
            baseValue += damage.childModifier.addition;
            baseValue += damage.strengthModifier.addition;
            foreach (var item in damage.others)
            {
                baseValue += item.modifier.addition;
            }
            armorDes += $"   {Config_LocalizedText.I.uiDefentBase.Text.Text}：{baseValue:0.##}\n";
            armorDes += $"     --{Config_LocalizedText.I.uiBaseValue.Text.Text}：{damage.basic:0.##}\n";
            if (damage.childModifier.addition != 0)
                armorDes += $"     --{Config_LocalizedText.I.uiChildAddition.Text.Text}：{damage.childModifier.addition:0.##}\n";
            if (damage.strengthModifier.addition != 0)
                armorDes += $"     --{Config_LocalizedText.I.uiStrengthAddition.Text.Text}：{damage.strengthModifier.addition:0.##}\n";
            var otherAdds = new Dictionary<string, float>();
            foreach (var item in damage.others)
            {
                if (item.modifier.addition != 0)
                {
                    if(!otherAdds.ContainsKey(item.logText.Text))
                        otherAdds.Add(item.logText.Text, 0);
                    otherAdds[item.logText.Text] += item.modifier.addition;
                }
            }

            foreach (var kv in otherAdds)
            {
                armorDes += $"     --{kv.Key}{Config_LocalizedText.I.uiAddition.Text.Text}：{kv.Value:0.##}\n";
            }

            float percentValue = 0;
            percentValue += damage.childModifier.ratioAddition;
            percentValue += damage.strengthModifier.ratioAddition;
            foreach (var item in damage.others)
            {
                percentValue += item.modifier.ratioAddition;
            }

            if (damage.childModifier.ratioAddition != 0 || damage.strengthModifier.ratioAddition != 0 ||
                damage.others.Any(a => a.modifier.ratioAddition != 0))
            {
                armorDes += "\n";
                armorDes +=
                    $"   {Config_LocalizedText.I.uiPercentAddition.Text.Text}：{percentValue:0.##}\n";
                if (damage.childModifier.ratioAddition != 0)
                    armorDes += $"     --{Config_LocalizedText.I.uiChildAddition.Text.Text}：{damage.childModifier.ratioAddition:0.##}\n";
                if (damage.strengthModifier.ratioAddition != 0)
                    armorDes += $"     --{Config_LocalizedText.I.uiStrengthAddition.Text.Text}：{damage.strengthModifier.ratioAddition:0.##}\n";
                var otherPercents = new Dictionary<string, float>();
                foreach (var item in damage.others)
                {
                    if (item.modifier.ratioAddition != 0)
                    {
                        if (!otherPercents.ContainsKey(item.logText.Text))
                            otherPercents.Add(item.logText.Text, 0);
                        otherPercents[item.logText.Text] += item.modifier.ratioAddition;
                    }
                }

                foreach (var kv in otherPercents)
                {
                    armorDes += $"     --{kv.Key}{Config_LocalizedText.I.uiAddition.Text.Text}：{kv.Value:0.##}\n";
                }
            }

            float multiValue = 1;
            multiValue *= damage.childModifier.multiply;
            multiValue *= damage.strengthModifier.multiply;
            foreach (var item in damage.others)
            {
                multiValue *= item.modifier.multiply;
            }

            if (damage.childModifier.multiply != 1|| damage.strengthModifier.multiply != 1 ||
                damage.others.Any(a => a.modifier.multiply != 1))
            {
                armorDes += "\n";
                armorDes +=
                    $"   {Config_LocalizedText.I.uiMultiplyAddition.Text.Text}：{multiValue:0.##}\n";
                if (damage.childModifier.multiply != 1)
                    armorDes += $"     --{Config_LocalizedText.I.uiChildAddition.Text.Text}：{damage.childModifier.multiply:0.##}\n";
                if (damage.strengthModifier.multiply != 1)
                    armorDes += $"     --{Config_LocalizedText.I.uiStrengthAddition.Text.Text}：{damage.strengthModifier.multiply:0.##}\n";
                var otherMultis = new Dictionary<string, float>();
                foreach (var item in damage.others)
                {
                    if (item.modifier.multiply != 1)
                    {
                        if (!otherMultis.ContainsKey(item.logText.Text))
                            otherMultis.Add(item.logText.Text, 1);
                        otherMultis[item.logText.Text] *= item.modifier.multiply;
                    }
                }

                foreach (var kv in otherMultis)
                {
                    armorDes += $"     --{kv.Key}{Config_LocalizedText.I.uiAddition.Text.Text}：{kv.Value:0.##}\n";
                }
            }

            armorDes += "\n";
            var percentStr = percentValue >= 0 ? ("+" + percentValue.ToString("0.##")) : percentValue.ToString("0.##");
            armorDes +=
                $"{$"     {baseValue:0.##}*(1{percentStr})*{multiValue:0.##}={damage.finial:0.##}"}";
          
        }
        _text.EventTrigger.SetDetail(()=>new Detail{title = _text.text1.text + " " + damage.finial.ToString("0.#"), description = armorDes}, null, _mainDesTextAlignmentOptions:TextAlignmentOptions.Left);
    }
    
    /// <summary>
    /// Fills the building page: owning society, owner, livability, property, description and the
    /// feature and buff pools.
    /// </summary>
    public void BuildingView()
    {
        var building = target as Building;
        if (building == null)
            return;

        SetSociety(buildingSocietyLabel, building.Society);
        if (building.Owner != null)
        {
            buildingLabel.text2.text = building.Owner.DisplayName;
            buildingLabel.EventTrigger.OnPointerClick = _ =>
            {
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(building.Owner);
            };
            // The detail title is read from the label text when the detail opens, which by then
            // holds the owner's name.
            buildingLabel.EventTrigger.SetDetail(() => (building == null ? null : new Detail
            {
                title = buildingLabel.text2.text,
                description = building.Owner.Description.Text
            }), null);
        }
        else
        {
            buildingLabel.text2.text = Config_LocalizedText.I.none.Text.Text;
            buildingLabel.EventTrigger.OnPointerClick = null;
            buildingLabel.EventTrigger.CancelDetail();
        }

        buildingLivabilityLabel.text2.text = building.Livability.ToString("0.#");
        // A building without a property shows the localized none text.
        buildingPropertyLabel.text2.text = building.Property?.ToString() ?? Config_LocalizedText.I.none.Text.Text;
        buildingDescriptionText.text = building.config.Description.Text;
        
        UpdateFeatureAndBuffView(building, buildingFeatureUIs, buildingBuffUIs);
    }

    /// <summary>
    /// Fills the ritual page: description, features and buffs, and two bars for praying units
    /// against their maximum and prayed hours against their maximum.
    /// </summary>
    public void RitualView()
    {
        var ritual = target as Ritual;
        if (ritual  == null)
            return;
        ritualDescriptionText.text = ritual.config.Description.Text;
        
        UpdateFeatureAndBuffView(ritual,ritualFeatureUIs,ritualBuffUIs);
        prayHumanCountProgress.UpdateValue(Config_LocalizedText.I.ritualPrayHumanCount.Text.Text, ritual.prayUnitCount, ritual.config.MaxPrayUnitCount, true);
        prayValueProgress.UpdateValue(Config_LocalizedText.I.ritualPrayValue.Text.Text, ritual.prayDurationHour, ritual.config.maxPrayDurationHour, true);
    }

    /// <summary>
    /// Lists the units inside a container target, each row linking to that unit; the Container tab
    /// is only visible when the container handler exists.
    /// </summary>
    public void ContainerView()
    {
        var unit = target as UnitBase;
        if (unit == null)
            return;
        var units = unit.unitLinker.unitContainerHandler.internalUnits;
        for (int i = 0; i < internalUnitUIs.Count; i++)
        {
            var internalUI = internalUnitUIs[i];
            if (i < units.Count)
            {
                var internalUnit = units[i];
                internalUI.gameObject.SetActive(true);
                internalUI.UpdateValue(internalUnit.unitLinker.GetFullName());
                internalUI.EventTrigger.OnPointerClick = _ =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().StartRead(internalUnit);
                };
                internalUI.EventTrigger.SetDetail(() => (new Detail
                {
                    title = internalUnit.unitLinker.GetFullName(),
                    description = internalUnit.unitLinker.GetDescription().Text
                }), null);
            }
            else
            {
                internalUI.gameObject.SetActive(false);
                internalUI.EventTrigger.CancelDetail();
            }
        }
    }

    /// <summary>
    /// Lists the unit's relationships with nonzero cultivated intimacy or a special relationship,
    /// living and special ones first. The sort key is absolute intimacy plus 1000 if alive plus
    /// 1000 if special: an alive special one at -30 scores 2030, ahead of a dead special one at 80
    /// (1080) and an alive plain one at 50 (1050).
    /// </summary>
    public void UnitRelationshipView()
    {
        var targetUnit = target as UnitBase;
        if (targetUnit == null)
            return;
        var relationshipList =
            targetUnit.unitLinker?.socialBehaviorHandler?.relationshipDict.Values
                .Where(a => a.cultivateIntimacy != 0 || a.SpecialRelationship != 0)
                .OrderByDescending(a => Mathf.Abs(a.GetIntimacy()) + (a.target.LifeStatus != LifeStatus.Dead ? 1000 : 0) + (a.SpecialRelationship != 0 ? 1000 : 0))
                .ToList() ;
        // A unit without a social handler gets an empty list and every row is hidden.
        relationshipList ??= new List<Relationship>();
        // The family button on this page works only when the unit has a family.
        btnFamily.interactable = targetUnit.Family != null;
        for (int i = 0; i < relationshipUIs.Count; i++)
        {
            if (i < relationshipList.Count)
            {
                var relationship = relationshipList[i];
                var relationshipUI = relationshipUIs[i];
                relationshipUI.gameObject.SetActive(true);

                var v = "";
                // A special relationship name is shown first in square brackets.
                if (relationship.SpecialDisplayName != null)
                {
                    v += $"[{relationship.SpecialDisplayName.Text}]";
                }
                    
                // Value text is the optional special name, the intimacy level name, then the
                // intimacy over the upper bound of the intimacy range.
                relationshipUI.UpdateValue(relationship.target.DisplayName,
                    $"{v}{targetUnit.unitLinker.socialBehaviorHandler.GetIntimacyConfig(relationship.target).DisplayName.Text}({relationship.GetIntimacy()}/{ConfigTables.I.intimacyRange.y})");

                // Rows for dead targets show their disabled overlay.
                relationshipUI.disableObj.SetActive(relationship.target.LifeStatus == LifeStatus.Dead);
                
                relationshipUI.EventTrigger.OnPointerClick = _ =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().StartRead(relationship.target);
                };
                // The reverse relationship, from the target back to this unit; null when the
                // target has no social handler or no entry for this unit, and then its lines are
                // left out of the detail.
                var targerRelationship = relationship.target.unitLinker?.socialBehaviorHandler?.relationshipDict
                    .GetValueOrDefault(targetUnit);
                relationshipUI.EventTrigger.SetDetail(()=> (new Detail
                {
                    title = relationship.target.unitLinker.GetFullName(),
                    description =relationship.target.unitLinker.GetDescription().Text + $"\n{Config_LocalizedText.I.uiUnitToTarget.Text.Text}{Config_LocalizedText.I.uiIntimacy.Text.Text}({relationship.GetIntimacy()})"
                                                                                        + (targerRelationship == null ? "" : $"\n{Config_LocalizedText.I.uiTargetToUnit.Text.Text}{Config_LocalizedText.I.uiIntimacy.Text.Text}({targerRelationship.GetIntimacy()})")
                }), () =>
                {
                    var details = new List<Detail>();
                    details.Add(new Detail()
                    {
                        title = Config_LocalizedText.I.uiUnitToTarget.Text.Text + relationship.Title,
                        description = relationship.Des
                    });
                    if (targerRelationship != null)
                    {
                        details.Add(new Detail()
                        {
                            title = Config_LocalizedText.I.uiTargetToUnit.Text.Text + targerRelationship.Title,
                            description = targerRelationship.Des
                        });
                    }
                    return details;
                });
            }
            else
            {
                relationshipUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills the family page: house, money, wealth level, society, the resources it holds and its
    /// members with their roles.
    /// </summary>
    public void FamilyView()
    {
        var family = target as Family;
        if (family == null)
            return;
        SetBuilding(houseLabel, family.House);
        familyPropertyLabel.text2.text = family.money.ToString() ?? "";

        // Without a wealth config the hover detail is removed and the label text is not changed.
        if (family.wealthConfig != null)
        {
            familyWealthLabel.text2.text = family.wealthConfig.DisplayName.Text;
            familyWealthLabel.EventTrigger.SetDetail(() => new Detail
            {
                title = family.wealthConfig.DisplayName.Text,
                description = family.wealthConfig.Description.Text
            }, null);
        }
        else
        {
            familyWealthLabel.EventTrigger.CancelDetail();
        }

        var society = family.society;
        SetSociety(houseSocietyLabel, society);

        // Only resources with a positive count are shown, in the dictionary's key order.
        var resources = family.resourceDict.Keys.Where(a => family.resourceDict[a] > 0).ToList();
        for (int i = 0; i < familyResourceUIs.Count; i++)
        {
            var resourceUI = familyResourceUIs[i];
            if (i < resources.Count)
            {
                var resource = resources[i];
                var count = family.resourceDict[resource];
                
                resourceUI.gameObject.SetActive(true);
                resourceUI.UpdateView(resource.icon, count);

                resourceUI.EventTrigger.SetDetail(() => resource.GetMainDetail(), () => resource.GetSecDetails());
            }
            else
            {
                resourceUI.gameObject.SetActive(false);
            }
        }

        // Member rows show the member's role in the family and name, link to reading the member,
        // and hidden rows lose their click handler.
        var members = family.GetUnits();
        for (int i = 0; i < familyMembersUIs.Count; i++)
        {
            if (i < members.Count)
            {
                var member = members[i];
                var membersUI = familyMembersUIs[i];
                membersUI.gameObject.SetActive(true);
                membersUI.UpdateValue(family.GetUnitRole(member),
                    member.DisplayName);
                membersUI.EventTrigger.OnPointerClick = _ =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().StartRead(member);
                };
                membersUI.EventTrigger.SetDetail(()=> new Detail
                {
                    title = member.DisplayName,
                    description = member.unitLinker.GetDescription().Text
                }, null);
            }
            else
            {
                familyMembersUIs[i].gameObject.SetActive(false);
                familyMembersUIs[i].EventTrigger.OnPointerClick = null;
            }
        }
    }

    /// <summary>
    /// Diary day shown on the diary page; -1, set by Show, means jump to the newest entry.
    /// </summary>
    public int diaryIndex;
    /// <summary>
    /// Turns a day count into a month index and a day of that month by subtracting month lengths in
    /// order, wrapping to the first month after the last. With 30-day months, day 45 gives month 1,
    /// day 15; day 30 stays in month 0 as day 30, because the loop only moves on when the day
    /// exceeds the month length.
    /// </summary>
    public (int monthIndex, int day) GetMonthDay(int _day)
    {
        int monthIndex = 0;
        while (_day > ConfigTables.I.months[monthIndex].day)
        {
            _day -= ConfigTables.I.months[monthIndex].day;
            monthIndex++;
            if (monthIndex >= ConfigTables.I.months.Count)
                monthIndex = 0;
        }

        return (monthIndex, _day);
    }

    /// <summary>
    /// Shows one diary entry of a human with a date heading, a 1-based position and previous/next
    /// buttons; a non-human target or an empty diary clears the page and disables both buttons.
    /// </summary>
    public void DiaryLogView()
    {
        var human = target as Human;
        if (human == null)
        {
            Reset();
            return;
        }

        // Keys are taken in the dictionary's enumeration order; the first and last of that list
        // bound the buttons.
        var diaryIndexs = human.diaryHandler.diaryDataDict.Select(a => a.Key).ToList();
        if (diaryIndexs.Count == 0)
        {
            Reset();
            return;
        }
     
        var minIndex = diaryIndexs.First();
        var maxIndex = diaryIndexs.Last();
        // After Show resets to -1 the newest key is selected; otherwise the day the user moved to
        // is kept across refreshes.
        if (diaryIndex == -1)
        {
            diaryIndex = maxIndex;
        }
        
        // Builds a "date\ntext" string from localized parts; a day with no entry leaves the text
        // part empty.
        void Refresh()
        {
            var r = GetMonthDay(diaryIndex);
            LocalizeText timeText = Config_LocalizedText.I.diaryDayTime.Text;
            timeText.AddSubText("0", ConfigTables.I.months[r.monthIndex].DisplayName);
            timeText.AddSubText("1", new LocalizeText{content = r.day.ToString()});
            LocalizeText diaryText = new LocalizeText();
            diaryText.content = "{0}\n{1}";
            diaryText.AddSubText("0", timeText);
            diaryText.AddSubText("1", human.diaryHandler.diaryDataDict.GetValueOrDefault(diaryIndex)?.text);
            
            this.diaryText.text = diaryText.Text;
            // Shows the 1-based position of the current day within the key list.
            diaryIndexText.text = (diaryIndexs.IndexOf(diaryIndex) + 1).ToString();
            diaryLastButton.interactable = diaryIndex > minIndex;
            diaryNextButton.interactable = diaryIndex < maxIndex;
        }
        void Reset()
        {
            diaryText.text = "";
            diaryIndexText.text = "0";
            diaryLastButton.interactable = false;
            diaryNextButton.interactable = false;
        }

        // Moves to the neighbouring key in the list, not to the next calendar day, so days without
        // entries are skipped.
        void Next()
        {
            diaryIndex = diaryIndexs[diaryIndexs.IndexOf(diaryIndex) + 1];
            Refresh();
        }
        void Last()
        {
            diaryIndex = diaryIndexs[diaryIndexs.IndexOf(diaryIndex) - 1];
            Refresh();
        }
        
        Refresh();
        // Listeners are replaced on every refresh so each button holds exactly one handler, and
        // that handler uses the key list built by this call.
        diaryLastButton.onClick.RemoveAllListeners();
        diaryLastButton.onClick.AddListener((Last));
        diaryNextButton.onClick.RemoveAllListeners();
        diaryNextButton.onClick.AddListener((Next));
        
    }

    /// <summary>
    /// Shows the whole event log of a unit, family or society as blocks of one day each, holding
    /// that day's entries one per line.
    /// </summary>
    public void LogView()
    {
        static LocalizeText LogListToText(SerializableKeyValue<int, List<SerializableKeyValue<int, LocalizeText>>> source)
        {
            static string LogToText(SerializableKeyValue<int, LocalizeText> log)
            {
                LocalizeText text = new LocalizeText();
                // Key -1 marks an entry without an hour; any other key adds a localized hour
                // prefix in full-width parentheses.
                if (log.key != -1)
                {
                    text.content += "（{0}）";
                    LocalizeText whatHourText = Config_LocalizedText.I.uiWhatHour.Text;
                    whatHourText.AddSubText("0", new LocalizeText{content = log.key.ToString()});
                    text.AddSubText("0", whatHourText.Text);
                }
                text.content += "{1}";
                text.AddSubText("1", log.value.Text);

                return text.Text;
            }

            LocalizeText dayText = Config_LocalizedText.I.uiDay.Text;
            dayText.AddSubText("0", new LocalizeText{content = source.key.ToString()});
            // Each day block is the localized day caption in brackets, a newline, then the joined
            // entries.
            LocalizeText formatText = new LocalizeText {content = "【{0}】\n{1}"};
            formatText.AddSubText("0", dayText);
            formatText.AddSubText("1", new LocalizeText
            {
                content = string.Join("\n", source.value.Select(LogToText).ToList())
            });
            return formatText;
        }
        
        List<SerializableKeyValue<int, List<SerializableKeyValue<int, LocalizeText>>>> eventLogDict;
        var unit = target as UnitBase;
        if (unit != null)
        {
            // Any unit target reads its log from the animal handler; the Log tab is only visible
            // for units that have one.
            eventLogDict = unit.unitLinker.animalHandler.eventLogs.eventLogList;
        }
        else if (target is Family family)
        {
            eventLogDict = family.eventLogs.eventLogList;
        }
        else if (target is Society society)
        {
            eventLogDict = society.eventLogs.eventLogList;
        }
        else
        {
            eventLogDict = new List<SerializableKeyValue<int, List<SerializableKeyValue<int, LocalizeText>>>>();
        }

        // An empty log clears the text instead of leaving the previous target's log.
        if (eventLogDict.Count == 0)
        {
            Reset();
            return;
        }
        Refresh();
        
        #region Local

        void Reset()
        {
            logText.text = "";
        }
        
        void Refresh()
        {
            // All day blocks are joined with newlines into one text.
            logText.text = string.Join("\n", eventLogDict.Select(LogListToText));
        }
        
        #endregion
    }

    /// <summary>
    /// Fills the society overview: tech value, built buildings, life time, battle power, the five
    /// structure bars and the state icons.
    /// </summary>
    public void SocietyBasicView()
    {
        var society = target as Society;
        if (society == null)
            return;
        societyTechValueText.text2.text = society.techValue.ToString("0.#");
        // Buildings still at plan stage are not counted.
        societyBuildingCountText.text2.text = society.occupyBuildings.Count(a => !a.IsPlanStage).ToString();
        societyLifeTimeText.text2.text = society.lifeTimePerHuman.ToString("0.#");
        societyBattlePowerText.text2.text = StringExtend.Format(society.totalBattlePower);

        // Each structure bar has one segment a config, as wide as its member count; the text names
        // the largest part.
        void Structure(UIPart_Bar_MultiValue _bar, List<(string name, Color color, float count)> _parts)
        {
            // When all counts are zero the first part in the list still names the bar, because
            // sorting keeps their order; zero-count parts get no segment.
            _bar.UpdateValue(_parts.OrderByDescending(a => a.count).FirstOrDefault().name, _parts.Where(a => a.count > 0).ToList<(string, Color, float)>());
        }
        Structure(societyFaithBar, society.faithCountDict.Select(a => (a.Key.DisplayName.Text, a.Key.color, (float)a.Value)).ToList());
        // Humans are counted per age config by their current age, one segment per age.
        Structure(societyAgeBar, ConfigTables.I.ages.Select(a => (a.DisplayName.Text, a.color, (float)society.humans.Count(b => b.attributeHandler.CurrentAge == a))).ToList());
        Structure(societyMarriageBar, ConfigTables.I.soceityMarriages.Select(a => (a.DisplayName.Text, a.color, (float)society.humans.Count(b => b.unitLinker.socialBehaviorHandler.MarriageType == a.marriageType))).ToList());
        // Families are counted per wealth config, one segment per wealth level.
        Structure(societyWealthBar, ConfigTables.I.wealths.Select(a => (a.DisplayName.Text, a.color, (float)society.families.Count(b => b.wealthConfig == a))).ToList());
        // Families without a house take the lowest scored house state, housed ones the highest.
        var houseStates = ConfigTables.I.houseStates.OrderBy(a => a.score).ToList();
        Structure(societyHouseBar, new List<(string name, Color color, float count)>
        {
            (houseStates[0].DisplayName.Text, houseStates[0].color, society.families.Count(a => a.House == null)),
            (houseStates[^1].DisplayName.Text, houseStates[^1].color, society.families.Count(a => a.House != null)),
        });

        // One icon a current state; the row hides when the society has none.
        var states = society.societyStates.ToList();
        societyStateObj.gameObject.SetActive(states.Count > 0);
        // States beyond the pool size are not shown; each shown icon clears its count text.
        for (int i = 0; i < societyStateItemUIs.Count; i++)
        {
            if (i < states.Count)
            {
                var state = states[i];
                societyStateItemUIs[i].gameObject.SetActive(true);
                societyStateItemUIs[i].iconImage.sprite = state.icon;
                societyStateItemUIs[i].layerText.text = "";
                societyStateItemUIs[i].EventTrigger.SetDetail(() => state.GetMainDetail(), () => state.GetSecDetails());
            }
            else
            {
                societyStateItemUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Lists every living society the target society has a relationship with, showing intimacy and
    /// mood as whole numbers, linking to that society and giving a hover detail of levels and
    /// relationship text.
    /// </summary>
    public void SocietyRelationshipView()
    {
        var society = target as Society;
        if (society == null)
            return;
        var relationshipDataList = society.relationshipDict.Where(a=>a.Key.isAlive).ToList();
        for (int i = 0; i < societyRelationshipUIs.Count; i++)
        {
            if (i < relationshipDataList.Count)
            {
                var relationshipData = relationshipDataList[i];
                societyRelationshipUIs[i].gameObject.SetActive(true);
                // Intimacy and mood are formatted with no decimals in both the row and the detail.
                societyRelationshipUIs[i].UpdateValue(relationshipData.Key.DisplayName,
                    $"{Config_LocalizedText.I.intimacyText.Text.Text}({society.GetIntimacyToSociety(relationshipData.Key):0})",
                    $"{Config_LocalizedText.I.moodText.Text.Text}({society.GetMoodToSociety(relationshipData.Key):0})");

                societyRelationshipUIs[i].EventTrigger.OnPointerClick = _ =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().StartRead(relationshipData.Key);
                };
                societyRelationshipUIs[i].EventTrigger.SetDetail(
                    () =>
                    {
                        Detail detail = new Detail();
                        detail.title = relationshipData.Key.DisplayName;
                        detail.description =
                            $"{relationshipData.Key.Description.Text}\n{Config_LocalizedText.I.intimacyText.Text.Text} {society.GetIntimacyConfigToSociety(relationshipData.Key)}({society.GetIntimacyToSociety(relationshipData.Key):0})\n{Config_LocalizedText.I.moodText.Text.Text} {society.GetMoodConfigToSociety(relationshipData.Key)}({society.GetMoodToSociety(relationshipData.Key):0})";

                        return detail;
                    }, () =>
                    {
                        var r = new List<Detail>();
                        r.Add(new Detail
                        {
                            title = society.GetSocietyRelationshipTitle(relationshipData.Key),
                            description = society.GetSocietyRelationshipDes(relationshipData.Key),
                        });
                        return r;
                    });
            }
            else
            {
                societyRelationshipUIs[i].gameObject.SetActive(false);
                societyRelationshipUIs[i].EventTrigger.OnPointerClick = null;
            }
        }
    }

    /// <summary>
    /// One foldout per occupation in the society's UI list, headed by the worker count, and by
    /// count over maximum for occupations that are not empty-type.
    /// </summary>
    public void SocietyOccupationView()
    {
        var society = target as Society;
        if (society == null)
            return;
        var uiOccupations = society.uiOccupations;
        for (int i = 0; i < societyOccupationUIs.Count; i++)
        {
            if (i < uiOccupations.Count)
            {
                var occupation = uiOccupations[i];
                // An occupation missing from the data has no workers, and a missing maximum is
                // read as 0.
                var occupations = society.occupationDatas.GetValueOrDefault(occupation) ?? new List<Human>();
                var maxCount = society.maxOccupationDict.GetValueOrDefault(occupation);
                var countStr = "#FFFFFF";
                if (!occupation.IsEmpty)
                {
                    // Ratio of workers to maximum picks the colour string: 0.2 or less, above 1,
                    // or 0.5 and up each get their own; 3 of 10 (0.3) keeps the default. With a
                    // maximum of 0, any workers give an infinite ratio (the above-1 case) and none
                    // give NaN, which keeps the default.
                    var p = (float)occupations.Count / maxCount;
                    if (p <= 0.2f)
                        countStr = "#FF4C4C";
                    else if (p > 1f)
                        countStr = "#FFA500";
                    else if (p >= 0.5f)
                        countStr = "#4CAF50";
                }
                
                // Empty-type occupations show just the worker count, uncoloured.
                var content = occupation.IsEmpty ? occupations.Count.ToString() : $"<color={countStr}>{occupations.Count}/{maxCount}</color>";
                        
                var occupationsUI = societyOccupationUIs[i];
                occupationsUI.gameObject.SetActive(true);
                var humans = occupations.Select(a => (UnitBase) a).ToList();
                // The foldout gets a lazy row list and a per-row setup by index, so each row links
                // to reading its human.
                occupationsUI.UpdateValue(occupation.DisplayName.Text, content,
                    () => humans.Select(a => (occupation.DisplayName.Text, a.unitLinker.GetFullName())).ToList(),
                    (_index, _trigger) =>
                    {
                        var human = humans[_index];
                        _trigger.OnPointerClick = _ =>
                        {
                            UIManager.Instance.GetView<UI_LevelHud>().StartRead(human);
                        };
                        _trigger.SetDetail(()=> new Detail
                        {
                            title = human.unitLinker.GetFullName(),
                            description = human.unitLinker.GetDescription().Text,
                        }, null);
                    });
                occupationsUI.eventTrigger.SetDetail(()=> occupation.GetMainDetail(), () => occupation.GetSecDetails());
            }
            else
            {
                societyOccupationUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same layout as the occupation page for building types, using HavePreset to decide whether a
    /// count over maximum is shown.
    /// </summary>
    public void SocietyBuildingView()
    {
        var society = target as Society;
        if (society == null)
            return;
        var uiBuildings = society.uiBuildings;
        for (int i = 0; i < societyBuildingUIs.Count; i++)
        {
            if (i < uiBuildings.Count)
            {
                var building = uiBuildings[i];
                // Plan-stage buildings are excluded; the query is lazy, so each Count() below
                // enumerates it again.
                var buildings = (society.occupyBuildingDatas.GetValueOrDefault(building) ?? new List<Building>()).Where(a=>!a.IsPlanStage);//建设计划不显示
                var maxCount = society.maxBuildingDict.GetValueOrDefault(building);
                var countStr = "#FFFFFF";
                if (building.HavePreset)
                {
                    var p = (float)buildings.Count() / maxCount;
                    if (p <= 0.2f)
                        countStr = "#FF4C4C";
                    else if (p > 1f)
                        countStr = "#FFA500";
                    else if (p >= 0.5f)
                        countStr = "#4CAF50";
                }
                // Building types without a preset show just the count.
                var content = !building.HavePreset ? buildings.Count().ToString() : $"<color={countStr}>{buildings.Count()}/{maxCount}</color>";
                var buildingsUI = societyBuildingUIs[i];
                buildingsUI.gameObject.SetActive(true);
                // The query is fixed into a list here so row indices match between the row list
                // and the row setup.
                var buildingData = buildings.Select(a => (UnitBase) a).ToList();
                buildingsUI.UpdateValue(building.DisplayName.Text, content,
                    () => buildingData.Select(a => (building.DisplayName.Text, a.unitLinker.GetFullName())).ToList(),
                    (_index, _trigger) =>
                    {
                        var building = buildingData[_index];
                        _trigger.OnPointerClick = _ =>
                        {
                            UIManager.Instance.GetView<UI_LevelHud>().StartRead(building);
                        };
                        _trigger.SetDetail(()=> new Detail
                        {
                            title = building.unitLinker.GetFullName(),
                            description = building.unitLinker.GetDescription().Text,
                        }, null);
                    });
                buildingsUI.eventTrigger.SetDetail(()=> building.GetMainDetail(), () => building.GetSecDetails());
            }
            else
            {
                societyBuildingUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows wealth, food and price index, then one foldout per resource level group that has at
    /// least one found resource in the society's market.
    /// </summary>
    public void SocietyResourcesView()
    {
        var society = target as Society;
        if (society == null)
            return;
        societyWealthTotalText.text2.text = StringExtend.Format(society.totalWealth);
        societyFoodTotalText.text2.text = society.totalFood.ToString("0.#");
        societyFoodText.text2.text = society.foodPerHuman.ToString("0.#");
        societyPriceIndexText.text2.text = society.priceIndex.ToString("0.#");

        (string name, string value) ResourceMarket(ResourceMarketData data) =>
            (data.resource.DisplayName.Text, Config_Resource.GetStockColor(data.resource, data, society.humans.Count));


        var groups = ConfigTables.I.resourceWithLevelGroup;
        // Only market entries that exist and are marked found are shown.
        var resources = society.resourceMarkets.Where(a => a != null && a.isFound).ToList();
        var uiIndex = 0;
        foreach (var group in groups)
        {
            // Groups with no found resource are skipped without using a widget, so filled widgets
            // stay packed at the front.
            var r = resources.FindAll(a => group.Value.Contains(a.resource));
            if (r.Count == 0)
            {
                continue;
            }
   
            // The group caption is a localized format filled with the group key.
            var name = string.Format(Config_LocalizedText.I.uiResourceWithLevel.Text.Text, group.Key);
            var resourcesUI = societyResourceUIs[uiIndex++];
            resourcesUI.gameObject.SetActive(true);
            // The count text is found resources over all resources of that group.
            resourcesUI.UpdateValue(name, $"{r.Count}/{group.Value.Count}",
            () => r.Select(ResourceMarket).ToList(),
            (_index, _trigger) =>
            {
                
                var resourceMarketData = r[_index];
                _trigger.SetDetail(()=> {
                    string text = resourceMarketData.resource.Description.Text;
                    text += $"\n{resourceMarketData.resource.GetSocietyResourceDes(society)}";
                    return resourceMarketData.resource.GetMainDetail(null,text);
                }, () => resourceMarketData.resource.GetSecDetails());
            });
        }

        // Widgets after the last filled group are hidden.
        for (var i = uiIndex; i < societyResourceUIs.Count; i++)
        {
            var resourcesUI = societyResourceUIs[i];
            resourcesUI.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the work page: the recipes and ships the building can make, the current craft progress
    /// and employees grouped by occupation.
    /// </summary>
    public void WorkView()
    {
        // 工作建筑才可用
        var building = target as Building;
        if (building == null)
            return;


        //item list
        {
            int index = 0;
            // Recipes come first and craftable ships after them in the same widget pool; the index
            // carries over between the two loops.
            foreach (var item in building.UnlockRecipes)
            {
                var itemView = workListItemUIs[index++];
                itemView.gameObject.SetActive(true);

                int count = 0;
                if (building.SocietyOwner != null)
                {
                    // The count is the owning society's stock of the recipe's target resource;
                    // with no owning society it stays 0.
                    count = building.SocietyOwner.resourceMarkets[item.Target.index].existingQuantity;
                }

                itemView.UpdateView(item.Icon, Color.white, count, craftColor);
                SetRecipeDetail(itemView.EventTrigger, item, building.Society);
            }

            foreach (var craftShipResource in building.config.craftShips)
            {
                var itemView = workListItemUIs[index++];
                itemView.gameObject.SetActive(true);
                itemView.UpdateView(craftShipResource.icon, Color.white,
                    building.ships.Count(a => a.config == craftShipResource), craftColor);
                SetCraftShipDetail(itemView.EventTrigger, craftShipResource, building.Society);
            }

            for (int i = index; i < workListItemUIs.Count; i++)
            {
                workListItemUIs[i].gameObject.SetActive(false);
            }
        }
        //进度条
        {
            var craftHandler = building.craftHandler;
            // A recipe in progress takes priority over a ship; with neither the bar shows the
            // no-progress caption at 0 of 1.
            if (craftHandler.recipe!=null)
            {
                var recipe = craftHandler.recipe;
                workProgress.UpdateValue(recipe.Icon, Config_LocalizedText.I.uiCraftProgress.Text.Text,
                    building.craftHandler.craftHour, recipe.hourCost);
                // The progress bar's detail uses a spacing of 10 instead of the default 2.
                SetRecipeDetail(workProgress.eventTrigger, recipe, building.Society, 10);
            }
            else if (craftHandler.craftShip != null)
            {
                var craftShip = craftHandler.craftShip;
                workProgress.UpdateValue(craftShip.icon, Config_LocalizedText.I.uiCraftProgress.Text.Text,
                    building.craftHandler.craftShipHour, craftShip.craftHourCost);
                SetCraftShipDetail(workProgress.eventTrigger, craftShip, building.Society, 10);
            }
            else
            {
                workProgress.UpdateValue(null, Config_LocalizedText.I.uiNoProgress.Text.Text, 0, 1);
                workProgress.eventTrigger.CancelDetail();
            }
        }
        //员工
        {
            // Every occupation with at least one seat gets a group, even with no employees yet.
            Dictionary<Config_Occupation, List<Human>> occupations = building.GetOccupationSeats().Where(a => a.seat > 0)
                .ToDictionary(a => a.config, _ => new List<Human>());
            foreach (var employ in building.employes)
            {
                var cfig = employ.unitLinker.occupationHandler.CurrentOccupation;
                // An employee whose occupation has no seat gets its own group, shown as count over
                // 0.
                if (!occupations.ContainsKey(cfig))
                    occupations.Add(cfig, new List<Human>());
                occupations[cfig].Add(employ);
            }

            int index = 0;
            foreach (var key in occupations.Keys)
            {
                var employUI = buildingEmployUIs[index++];
                var seatInfo = building.GetOccupationSeats().Find(a => a.config == key);
                var occupationName = key.DisplayName;
                // Text is employees over seats, for example 2 employees in 3 seats gives "2/3".
                var content = $"{occupations[key].Count}/{seatInfo?.seat ?? 0}";
                employUI.gameObject.SetActive(true);
                var humans = occupations[key].Select(a => (UnitBase)a).ToList();
                employUI.UpdateValue(occupationName.Text, content,
                    () => humans.Select(a => (occupationName.Text, a.unitLinker.GetFullName())).ToList(),
                    (_index, _trigger) =>
                    {
                        var human = humans[_index];
                        _trigger.OnPointerClick = _ =>
                        {
                            UIManager.Instance.GetView<UI_LevelHud>().StartRead(human);
                        };
                        _trigger.SetDetail(()=> new Detail
                        {
                            title = human.unitLinker.GetFullName(),
                            description = human.unitLinker.GetDescription().Text,
                        }, null);
                    });
            }

            // Groups after the last occupation are hidden.
            for (int i = occupations.Count; i < buildingEmployUIs.Count; i++)
            {
                buildingEmployUIs[i].gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Attaches a recipe detail: the main detail adds the recipe's cost effectiveness for the
    /// society when one is given, and each secondary detail that belongs to a resource gets that
    /// society's resource text appended.
    /// </summary>
    public void SetRecipeDetail(UIPart_EventTrigger _eventTrigger, Config_Recipe _recipe, Society _society, int _space = 2)
    {
        _eventTrigger.SetDetail(() =>
        {
            var description = _recipe.Description;
            if (_society != null)
            {
                var costEffectivenessText = Config_LocalizedText.I.uiCostEffectiveness.Text;
                costEffectivenessText.AddSubText("0", _recipe.GetCostEffectiveness(_society).ToString("0"));
                // A named placeholder is added to the description and filled with the localized
                // cost effectiveness text.
                description.content += "\n{CostEffectiveness}";
                description.AddSubText("CostEffectiveness", costEffectivenessText);
            }
            return _recipe.GetMainDetail(null,description.Text);
        }, () =>
        {
            var secDetail = _recipe.GetSecDetails();
            List<Config_Detail> temp = new List<Config_Detail>();
            // The referenced details are matched to the secondary details by index, so both are
            // taken to come in the same order.
            _recipe.GetRefDetails(_recipe, ref temp);
            for (int i = 0; i < temp.Count; i++)
            {
                var data = temp[i] as Config_Resource;
                if (data != null && _society != null)
                {
                    var tempDetail = secDetail[i];
                    tempDetail.description += $"\n{data.GetSocietyResourceDes(_society)}";
                }
            }
            return secDetail;
        }, DetailDirection.Up, _space);
    }
    
    public void SetCraftShipDetail(UIPart_EventTrigger _eventTrigger, Config_Ship _shipResource, Society _society, int _space = 2)
    {
        _eventTrigger.SetDetail(() => _shipResource.GetMainDetail(),
            () =>
            {
                var secDetails = _shipResource.GetSecDetails();
                var temp = new List<Config_Detail>();
                _shipResource.GetRefDetails(_shipResource, ref temp);
                for (int i = 0; i < temp.Count; i++)
                {
                    var data = temp[i] as Config_Resource;
                    if (data != null)
                    {
                        var tempDetail = secDetails[i]; 
                        tempDetail.description+= $"\n{data.GetSocietyResourceDes(_society)}";
                    }
                }
                return secDetails;
            }, DetailDirection.Up, _space);
    }
    /// <summary>
    /// Fills the beast page: attack and defence breakdowns, hunger bar, description, and the
    /// results of the beast's recipe as its output resources.
    /// </summary>
    public void BeastView()
    {
        var beast = target as Beast;
        if (beast == null)
            return;
        
        SetDamageDetail(beastAttackPowerLabel, beast);
        SetArmorDetail(beastDefensePowerLabel, beast);
        
        var attHandler = beast.attributeHandler;
        beastHungryBar.UpdateValue(attHandler.HungryConfig.DisplayName.Text, attHandler.Hungry,
            attHandler.GetAttributeMaxValue(AttributeType.Hungry), false);
        beastDecriptionText.text = beast.config.Description.Text;

        // Each result pairs a resource with an amount; the icon shows the amount.
        var resources = beast.config.recipe.results;
        for (int i = 0; i < beastOutResourceUIs.Count; i++)
        {
            var resourceUI = beastOutResourceUIs[i];
            if (i < resources.Count)
            {
                var resource = resources[i];
                resourceUI.gameObject.SetActive(true);
                resourceUI.UpdateView(resource.key.icon, resource.value);

                resourceUI.EventTrigger.SetDetail(() => resource.key.GetMainDetail(), () => resource.key.GetSecDetails());
            }
            else
            {
                resourceUI.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills the ship page: port society, port, and one row per transport request, showing whether
    /// that unit is already aboard.
    /// </summary>
    public void ShipView()
    {
        var ship = target as Ship;
        if (ship == null)
            return;

        SetSociety(shipSocietyLabel, ship.port?.Society);
        SetBuilding(shipPortLabel, ship.port);
        // A ship without a trip shows no rows.
        var trips = ship.transportTrip?.requests ?? new List<TransportRequest>();
        for (int i = 0; i < shipUnitUIs.Count; i++)
        {
            if (i < trips.Count)
            {
                var data = trips[i].unit;
                var tripUI = shipUnitUIs[i];
                tripUI.gameObject.SetActive(true);
                // A unit whose container is this ship shows the ready text; any other shows the
                // waiting text.
                tripUI.UpdateValue(data.DisplayName,
                    data.unitLinker.Container == ship
                        ? Config_LocalizedText.I.uiTripReady.Text.Text
                        : Config_LocalizedText.I.uiTripWaitting.Text.Text);
                tripUI.EventTrigger.OnPointerClick = _ =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().StartRead(data);
                };
                tripUI.EventTrigger.SetDetail(()=> new Detail
                {
                    title = data.DisplayName,
                    description = data.unitLinker.GetDescription().Text
                }, null);
            }
            else
            {
                shipUnitUIs[i].gameObject.SetActive(false);
                shipUnitUIs[i].EventTrigger.OnPointerClick = null;
            }
        }
    }

    /// <summary>
    /// Fills the derivant page: attack and defence, its owner and its source, each linking to
    /// reading that unit when present.
    /// </summary>
    public void DerivantView()
    {
        var derivant = target as Derivant;
        if (derivant == null)
            return;

        SetDamageDetail(derivantAttackPowerLabel, derivant);
        SetArmorDetail(derivantDefensePowerLabel, derivant);
        
        derivantOwnerLabel.text2.text = derivant.petBehaviorHandler.owner?.DisplayName ?? Config_LocalizedText.I.none.Text.Text;

        if (derivant.petBehaviorHandler.owner != null)
        {
            derivantOwnerLabel.EventTrigger.SetDetail(()=> new Detail
            {
                title = derivant.petBehaviorHandler.owner.unitLinker.GetFullName(),
                description = derivant.petBehaviorHandler.owner.unitLinker.GetDescription().Text
            }, null);
            derivantOwnerLabel.EventTrigger.OnPointerClick = _ =>
            {
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(derivant.petBehaviorHandler.owner);
            };
        }
        else
        {
            // Passing null for both parts removes the hover detail when there is no owner.
            derivantOwnerLabel.EventTrigger.SetDetail(null, null);
            derivantOwnerLabel.EventTrigger.OnPointerClick = null;
        }
        
        derivantOntologyLabel.text2.text = derivant.source?.DisplayName ?? Config_LocalizedText.I.none.Text.Text;

        if (derivant.source != null)
        {
            derivantOntologyLabel.EventTrigger.SetDetail(()=> new Detail
            {
                title = derivant.source.unitLinker.GetFullName(),
                description = derivant.source.unitLinker.GetDescription().Text
            }, null);
            derivantOntologyLabel.EventTrigger.OnPointerClick = _ =>
            {
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(derivant.source);
            };
        }
        else
        {
            derivantOntologyLabel.EventTrigger.SetDetail(null, null);
            derivantOntologyLabel.EventTrigger.OnPointerClick = null;
        }

        derivantDecriptionText.text = derivant.config.Description.Text;
    }

    /// <summary>
    /// Fills the resource node page: description, features and buffs in the same way as
    /// UpdateFeatureAndBuffView, and the resources the node yields with their amounts.
    /// </summary>
    public void ResourceNodeView()
    {
        var resourceNode = target as ResourceNode;
        if (resourceNode == null)
            return;
        
       resourceNodeDecriptionText.text = resourceNode.config.Description.Text;

       {
            var features = resourceNode.unitLinker?.featureHandler?.EffectFeatures ?? (new List<Feature>());
            for (int i = 0; i < resourceNodeFeatureUIs.Count; i++)
            {
                var featureUI = resourceNodeFeatureUIs[i];
                if (i < features.Count)
                {
                    var data = features[i];
                    featureUI.gameObject.SetActive(true);
                    featureUI.UpdateView(data);

                    featureUI.EventTrigger.SetDetail(() => data.config.GetMainDetail(), () => data.config.GetSecDetails());
                }
                else
                {
                    featureUI.gameObject.SetActive(false);
                }
            }
            //效果
            var buffs = resourceNode.unitLinker?.buffHandler?.buffs ?? new List<Buff>();
            for (int i = 0; i < resourceNodeBuffUIs.Count; i++)
            {
                var buffUI = resourceNodeBuffUIs[i];
                if (i < buffs.Count)
                {
                    var data = buffs[i];
                    buffUI.gameObject.SetActive(true);
                    buffUI.UpdateView(data);
                    buffUI.EventTrigger.SetDetail(() => (data.GetMainDetail()), () => data.GetSecDetails());
                }
                else
                {
                    buffUI.gameObject.SetActive(false);
                }
            }
       }
       
        // Output resources come from the node's config, not from its current state.
        var resources = resourceNode.config.resources;
        for (int i = 0; i < resourceNodeOutResourceUIs.Count; i++)
        {
            var resourceUI = resourceNodeOutResourceUIs[i];
            if (i < resources.Count)
            {
                var resource = resources[i];
                resourceUI.gameObject.SetActive(true);
                resourceUI.UpdateView(resource.key.icon, resource.value);

                resourceUI.EventTrigger.SetDetail(() => resource.key.GetMainDetail(), () => resource.key.GetSecDetails());
            }
            else
            {
                resourceUI.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills the merchant page from the unit's trade handler: stage, target society, both money
    /// values and the resources carried; without a trade handler the page is left unchanged.
    /// </summary>
    public void MerchantsView()
    {
        var unit = target as UnitBase;
        if (unit == null)
            return;

        var tradeData = unit.unitLinker.tradeBehaviorHandler;
        if (tradeData == null)
            return;

        var targetSociety = tradeData.targetSociety;
      
        merchantsStatusText.text2.text = tradeData.StageName.Text;
        merchantsTargetText.text2.text = targetSociety?.DisplayName ?? Config_LocalizedText.I.uiEmpty.Text.Text;
        // SetSociety writes the same label again, so the society name, or the localized none text
        // when there is no target, is what remains.
        SetSociety(merchantsTargetText, targetSociety);
        merchantsSelfMoneyLabel.text2.text = tradeData.selfSocietyMoney.ToString() ?? "";
        merchantsTargetMoneyLabel.text2.text = tradeData.targetSocietyMoney.ToString() ?? "";

        // Only carried resources with a positive count are listed, in the dictionary's key order.
        var resources = tradeData.carryResourceDict.Keys.Where(a => tradeData.carryResourceDict[a] > 0).ToList();
        for (int i = 0; i < merchantsResourceUIs.Count; i++)
        {
            var resourceUI = merchantsResourceUIs[i];
            if (i < resources.Count)
            {
                var resource = resources[i];
                var count = tradeData.carryResourceDict[resource];
                
                resourceUI.gameObject.SetActive(true);
                resourceUI.UpdateView(resource.icon, count);

                resourceUI.EventTrigger.SetDetail(() => resource.GetMainDetail(), () => resource.GetSecDetails());
            }
            else
            {
                resourceUI.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Fills the army page from the commander's war handler: stage, target, summed battle power,
    /// the commander, and the other units grouped by their war display name.
    /// </summary>
    public void ArmyView()
    {
        // This local name shadows the target field for the rest of the method.
        var target = this.target as UnitBase;
        if (target == null)
            return;
        var warHandler = target.unitLinker.warBehaviorHandler;
        var commanderUnit = warHandler.CommanderUnit;
        // Without a commander unit the page is left unchanged.
        if (commanderUnit == null)
            return;
        // All army figures come from the commander's handler, not from the selected unit's.
        var targetData = commanderUnit.unitLinker.warBehaviorHandler;
        var units = targetData.GetAllWarUnits();
        var targetSociety = targetData.targetSociety;

        float fightPower = 0;
        // Fight power is the sum of the battle power of every unit in the army, the commander
        // included.
        foreach (var unitBase in units)
        {
            fightPower += unitBase.unitLinker.BattlePower;
        }
        
        armyStatusText.text2.text = commanderUnit.unitLinker.warBehaviorHandler.StageName.Text;
        armyTargetText.text2.text = targetSociety?.DisplayName;
        armyFightPowerText.text2.text = fightPower.ToString("0.#");
        SetSociety(armyTargetText, targetSociety);
        
        commanderText.UpdateValue(commanderUnit.unitLinker.warBehaviorHandler.WarDisplayName.Text, commanderUnit.DisplayName);
        commanderText.EventTrigger.OnPointerClick = _ =>
        {
            UIManager.Instance.GetView<UI_LevelHud>().StartRead(commanderUnit);
        };
        commanderText.EventTrigger.SetDetail(()=> new Detail
        {
            title = commanderUnit.DisplayName,
            description = commanderUnit.unitLinker.GetDescription().Text,
        }, null);
        
        // The commander is left out of the groups because it has its own row.
        Dictionary<string,List<UnitBase>> unitDict = new Dictionary<string, List<UnitBase>>();
        foreach (var unitBase in units)
        {
            if (unitBase == commanderUnit)
                continue;
            var dName = unitBase.unitLinker.warBehaviorHandler.WarDisplayName.Text;
            if (!unitDict.ContainsKey(dName))
            {
                unitDict.Add(dName, new List<UnitBase>());
            }
            unitDict[dName].Add(unitBase);
        }

        var i = 0;
        foreach (var displayName in unitDict.Keys)
        {
            var des = $"{unitDict[displayName].Count}";
            var unitGroup = armyUIs[i++];
            unitGroup.gameObject.SetActive(true);
            var humans = unitDict[displayName].ToList();
            unitGroup.UpdateValue(displayName, des,
                () => humans.Select(a => (displayName, a.unitLinker.GetFullName())).ToList(),
                (_index, _trigger) =>
                {
                    var human = humans[_index];
                    _trigger.OnPointerClick = _ =>
                    {
                        UIManager.Instance.GetView<UI_LevelHud>().StartRead(human);
                    };
                    _trigger.SetDetail(()=> new Detail
                    {
                        title = human.unitLinker.GetFullName(),
                        description = human.unitLinker.GetDescription().Text,
                    }, null);
                });
        }

        for (int j = unitDict.Count; j < armyUIs.Count; j++)
        {
            armyUIs[j].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the gathering page: the resources needed and whether the owner has them, the target
    /// dropdown, progress, cooldown and the start button state.
    /// </summary>
    public void GatheringView()
    {
        if (target is not Building building)
            return;

        gatheringName.text = building.config.gathering.DisplayName.Text;
        gatheringDes.text = building.config.gathering.Description.Text;
        
        var resources = building.config.gathering.needResources;
        for (int i = 0; i < gatheringResourceUIs.Count; i++)
        {
            var resourceUI = gatheringResourceUIs[i];
            if (i < resources.Count)
            {
                var resource = resources[i];
                resourceUI.gameObject.SetActive(true);
                resourceUI.UpdateView(resource.key.icon, resource.value);

                // Stock is read from the owning society's market; the green mask shows when stock
                // covers the need and the red one when it falls short.
                var store = building.SocietyOwner.resourceMarkets[resource.key.index].existingQuantity;
                var need = resource.value;

                resourceUI.greenMask.SetActive(store >= need);
                resourceUI.redMask.SetActive(store < need);
                resourceUI.EventTrigger.SetDetail(() =>
                {
                    var description = resource.key.Description.Text;
                    description += "\n" + Config_LocalizedText.I.uiInventory.Text.Text + "：" + store;
                    description += "\n" + Config_LocalizedText.I.uiDemand.Text.Text + "：" + need;
                    return resource.key.GetMainDetail(null,description);
                }, () => resource.key.GetSecDetails());
            }
            else
            {
                resourceUI.gameObject.SetActive(false);
            }
        }

        // The selection is saved before the options are cleared, so it can be put back after they
        // are rebuilt.
        var gloTarget = gatheringTarget.value;
        
        gatheringTarget.ClearOptions();
        // Listeners are removed so the value changes below trigger nothing.
        gatheringTarget.onValueChanged.RemoveAllListeners();

        var targets = Level.I.societyControl.societies.Where(a => a.isAlive && a != building.SocietyOwner)
            .OrderBy(a => a.id).ToList();
        if (targets.Count > 0)
        {
            // An out-of-range selection is moved to the last option.
            if (targets.Count <= gatheringTarget.value)
                gatheringTarget.value = targets.Count - 1;
            gatheringTarget.AddOptions(targets.Select(a =>
                new TMP_Dropdown.OptionData {text = a.DisplayName}).ToList());
        }
        // Target choice is allowed only when gathering is ready, a target exists and no gathering
        // is running.
        gatheringTarget.interactable = building.IsGatheringReady && targets.Count > 0 && !building.isGathering;
        // While gathering, the dropdown shows the building's actual target if it is still in the
        // list; otherwise the saved selection is put back.
        if (building.isGathering && building.gatheringTarget != null && targets.Contains(building.gatheringTarget))
        {
            gatheringTarget.SetValueWithoutNotify(targets.IndexOf(building.gatheringTarget));
        }
        else
        {
            if (gloTarget > targets.Count)
                gloTarget = targets.Count - 1;
            gatheringTarget.SetValueWithoutNotify(gloTarget);
        }

        // Progress is the whole hours since the gathering started, against its duration; 0 when
        // not gathering.
        gatheringFill.UpdateValue(Config_LocalizedText.I.uiRallyprogress.Text.Text,   !building.isGathering ? 0 : Mathf.FloorToInt( Level.I.hourTime - building.gatheringStartTime), building.config.gathering.duration, true);

        gatheringTarget.gameObject.SetActive(building.config.gathering.isNeedTarget);
        // The start button shows only for societies flagged as Olympion, and the tip shows when
        // the owner's faith is missing or not Olympion.
        startGatheringButton.gameObject.SetActive(building.SocietyOwner.IsOlympion);
        paganCantActionTip.SetActive(building.SocietyOwner.currentFaith == null || !building.SocietyOwner.currentFaith.IsOlympion);
        startGatheringButton.interactable = building.IsGatheringReady && (!building.config.gathering.isNeedTarget || targets.Count > 0);
        gatheringCd.SetActive(!building.IsGatheringReady);
        // Cooldown left is the hold interval minus the hours since the gathering ended: interval
        // 24, start 100, duration 10 and current hour 115 give 24 - (115 - 110) = 19.
        gatheringCdText.text = ( building.GatheringHoldInterval  - ( Level.I.hourTime - (building.gatheringStartTime + building.config.gathering.duration))).ToString("0");
    }

    #endregion
}
