/*
 * Drives the Samsara selection screen. OnInitInternal wires buttons, toggles and background
 * pointer events once, and OnOpenInternal hides every panel and rebuilds their contents. Each
 * frame OnUpdateInternal pans the camera, routes submit and cancel input by Samsara.I.stage and
 * keeps the selection marker over the chosen node. Nearly all state lives in the Samsara.I
 * singleton: the Refresh methods read it to rebuild panels, and their listeners write player
 * choices back before calling a Refresh again. Each panel is a CanvasGroup shown or hidden by a
 * matching Set...Active method that refreshes its content first, fades alpha over 0.1 s and
 * switches raycast blocking at once.
 */
using DG.Tweening;
using GameModules.DtAnim;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Screen view opened through UI_Base with a UIRequest_Samsara. The public fields are scene
/// references grouped by the panel they belong to, plus runtime state for dragging, input actions
/// and tween sequences.
/// </summary>
public class UI_Samsara : UI_Base<UIRequest_Samsara>
{
    /// <summary>
    /// Full-screen background that receives hover, drag and click events. Dragging it pans the
    /// camera, and its clicks feed onSubmit and onCancel.
    /// </summary>
    public UIPart_EventTrigger bgEventTrigger;

    [Header("自定义玩法模式")]
    public Toggle toggle_CustomMode;
    public Toggle toggle_SandBoxMode;
    [Header("暂停")]
    public Button btn_Pause;
    [Header("信仰")]
    public TextMeshProUGUI faithPoint;
    [Header("商店")]
    public Button btn_Shop;
    public DtAnimWrapper shopAnim;
    [Header("关卡选择")]
    public CanvasGroup nodeSelected;
    public Anim_Frame nodeSelectedPlanet;
    public Anim_Frame[] nodeSelectedStars;
    [Header("关卡详情")]
    public CanvasGroup nodeUI;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI narrativeDisplayNameText;
    public TextMeshProUGUI narrativeDescriptionText;
    public TextMeshProUGUI statusText;
    public TextMeshProUGUI tipText;
    public TextMeshProUGUI rewardText;
    public TextMeshProUGUI skipLevelTip;
    public Button startButton;
    public Button backButton;
    /// <summary>
    /// Passed to GetRewardDes for completed nodes, so their first-clear reward is drawn in this
    /// colour.
    /// </summary>
    public Color rewardReceivedColor;
    public UIPart_EventTrigger[] paganismAbilities;
    public UIPart_EventTrigger[] paganismEvents;
    [Header("前置设置")]
    public CanvasGroup optionUI;
    [Tooltip("存放神祇的窗口")]
    public GameObject godToggleWindow;
    /// <summary>
    /// Replayed when a supply is turned on without enough remaining supply points.
    /// </summary>
    public DtAnimWrapper fullSupplyDt;
    public GameObject banNodeTip;
    public GameObject wishlistNodeTip;
    public GameObject addWishlist;
    /// <summary>
    /// Container searched for supply toggles in OnInitInternal; only toggles under it fill
    /// supplyUIs.
    /// </summary>
    public RectTransform supplyObjs;
    [Header("随机生成模式")]
    public CanvasGroup rogueUI;
    public TextMeshProUGUI rogueDescriptionText;
    public TMP_Dropdown rogueFaithStageCount;
    public TMP_Dropdown roguePaganCount;
    public TMP_Dropdown rogueInvadeIntensity;
    public TMP_Dropdown rogueEnvironment;
    public TextMeshProUGUI rogueRewardText;
    public TextMeshProUGUI winningStreakText;
    public CanvasGroup sandBoxUI;
    public CanvasGroup sandBoxSaveDataUI;
    public TextMeshProUGUI sandBoxDescriptionText;
    public TMP_Dropdown sandBoxMapSize;
    public TMP_Dropdown sandBoxTemperature;
    public TMP_Dropdown sandBoxTemperatureFrequency;
    public TMP_Dropdown sandBoxFertility;
    public TMP_Dropdown sandBoxFertilityFrequency;
    public TMP_Dropdown sandBoxAltitude;
    public TMP_Dropdown sandBoxAltitudeFrequency;
    public UIPart_SandBoxWorld sandBoxWorldUI;
    public Button sandBoxNewSaveDataBtn;
    public Button sandBoxStartButton;
    public Button sandBoxBackButton;

    /// <summary>
    /// World-space point grabbed when a drag begins. OnUpdateInternal keeps moving the camera so
    /// that this point stays under the cursor.
    /// </summary>
    public Vector2 lastWorldPos;
    public bool isHoverBg;
    /// <summary>
    /// Set only when a drag begins while the camera is not fading, and cleared when the drag ends.
    /// </summary>
    public bool isDragging = false;
    /// <summary>
    /// Invoked by a left click on the background that is not the end of a drag, and by the UISubmit
    /// button during NodeDetail.
    /// </summary>
    public System.Action onSubmit;
    /// <summary>
    /// Cleared at the start of every OnUpdateInternal and set again only in the NodeDetail stage. A
    /// right click on the background therefore cancels only while a node's details are open and the
    /// view is interactable.
    /// </summary>
    public System.Action onCancel;
    [NonSerialized]
    public int curSelectIndex = -1;

    /// <summary>
    /// One tween sequence per panel. Each Set...Active method kills its own sequence before
    /// starting a new one, so a quick show followed by a hide never leaves two fades fighting over
    /// the same alpha.
    /// </summary>
    public Sequence starUISequence;
    public Sequence nodeUISequence;
    public Sequence rogueUISequence;
    public Sequence optionUISequence;
    public Sequence sandBoxUISequence;
    public Sequence sandBoxSaveDataUISequence;

    /// <summary>
    /// Gates all drag and keyboard handling in OnUpdateInternal and switches raycast blocking on
    /// the root CanvasGroup. False makes the whole view ignore pointer input without hiding it.
    /// </summary>
    public bool Interactable
    {
        get => interactable;
        set
        {
            // Returning when the value is unchanged skips the GetComponent lookup on repeated
            // sets.
            if (interactable == value) { return; }
            interactable = value;
            GetComponent<CanvasGroup>().blocksRaycasts = interactable;
        }
    }
    public bool interactable = true;

    /// <summary>
    /// Pool of world-list entries, reused by index. The template sandBoxWorldUI is added as entry 0
    /// in OnInitInternal, and clones are appended when there are more worlds than entries.
    /// </summary>
    public List<UIPart_SandBoxWorld> sandBoxWorldUIs;
    public List<UIPart_GodToggle> godUIs;
    public List<UIPart_GodOption> selectGodUIs;
    public List<UIPart_SupplyToggle> supplyUIs;
    public List<UIPart_SupplyOption> selectSupplyUIs;
    public List<UIPart_SupplyToggle> shopSupplyUIs;

    protected override void OnInitInternal()
    {
        // The panels stay active from here on; their visibility is controlled only by CanvasGroup
        // alpha and blocksRaycasts in the Set...Active methods.
        nodeUI.gameObject.SetActive(true);
        rogueUI.gameObject.SetActive(true);
        sandBoxUI.gameObject.SetActive(true);

        startButton.onClick.AddListener(() =>
        {
            Samsara.I.ProcessNode();
        });
        backButton.onClick.AddListener(() =>
        {
            Samsara.I.CancelNode();
        });

        btn_Shop.onClick.AddListener(() =>
        {
            // Opening the shop stops the attention animation and clears the new-shop flag. The
            // option panel is rebuilt when the shop view closes so it reflects whatever the shop
            // changed in Samsara.I.
            shopAnim.enabled = false;
            Samsara.I.newShopTip = false;
            UIManager.Instance.StackView<UI_FaithShop>(new UIRequest_FaithShop()
            {
                OnClose = () => { RefreshOptionUI(); }
            });
        });

        // Passing true includes inactive children, so hidden slots are collected too and
        // RefreshOptionUI can turn them on or off by index.
        godUIs = GetComponentsInChildren<UIPart_GodToggle>(true).ToList();
        selectGodUIs = GetComponentsInChildren<UIPart_GodOption>(true).ToList();
        supplyUIs = supplyObjs.GetComponentsInChildren<UIPart_SupplyToggle>(true).ToList();
        selectSupplyUIs = GetComponentsInChildren<UIPart_SupplyOption>(true).ToList();

        bgEventTrigger.OnPointerEnter += (PointerEventData _) =>
        {
            isHoverBg = true;
        };
        bgEventTrigger.OnPointerExit += (PointerEventData _) =>
        {
            isHoverBg = false;
        };
        bgEventTrigger.OnBeginDrag += (PointerEventData _) =>
        {
            // A drag that begins while the camera fades is ignored for its whole length:
            // isDragging stays false, so OnUpdateInternal does not pan until a new drag starts.
            if (!Samsara.I.IsCameraFading)
            {
                isDragging = true;
                lastWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            }
        };
        bgEventTrigger.OnEndDrag += (PointerEventData _) =>
        {
            isDragging = false;
        };
        bgEventTrigger.OnPointerClick += (PointerEventData a) =>
        {
            if (a == null) { return; }
            switch (a.button)
            {
                case PointerEventData.InputButton.Left:
                    // Releasing the button at the end of a drag also raises a click while dragging
                    // is still set, so a pan never triggers a submit.
                    if (a.dragging) { return; }
                    onSubmit?.Invoke();
                    break;
                case PointerEventData.InputButton.Right:
                    onCancel?.Invoke();
                    break;
                case PointerEventData.InputButton.Middle:
                    break;
            }
        };

        // Entering custom mode while a normal node is selected clears that selection and swaps its
        // detail panel for the rogue panel without fading, before RogueNode is selected. Turning
        // the toggle off cancels whatever node is selected.
        toggle_CustomMode.onValueChanged.AddListener(_value =>
        {
            if (_value)
            {
                if (Samsara.I.currentSelectNode != null)
                {
                    Samsara.I.currentSelectNode = null;
                    UIManager.Instance.GetView<UI_Samsara>().SetNodeUIActive(false, false);
                    UIManager.Instance.GetView<UI_Samsara>().SetRogueUIActive(true, false);
                }
                Samsara.I.SelectNode(Samsara.I.RogueNode);
            }
            else
            {
                Samsara.I.CancelNode();
            }
        });
        // Same flow as the custom-mode toggle, but it swaps to the sandbox panel and selects
        // SandBoxNode.
        toggle_SandBoxMode.onValueChanged.AddListener(_value =>
        {
            if (_value)
            {
                if (Samsara.I.currentSelectNode != null)
                {
                    Samsara.I.currentSelectNode = null;
                    UIManager.Instance.GetView<UI_Samsara>().SetNodeUIActive(false, false);
                    UIManager.Instance.GetView<UI_Samsara>().SetSandBoxUIActive(true, false);
                }
                Samsara.I.SelectNode(Samsara.I.SandBoxNode);
            }
            else
            {
                Samsara.I.CancelNode();
            }
        });
        btn_Pause.onClick.AddListener(() =>
        {
            UIManager.Instance.StackView<UI_PauseMenu>(new UIRequest_PauseMenu());
        });
        addWishlist.GetComponent<UIPart_AddWishlist>().btn.onClick.AddListener(() =>
        {
            RefreshNodeUI();
        });
        // Clicks close the god picker only when the raycast hit the window object itself, that is
        // its backdrop. Clicks on god toggles inside it hit child objects and are ignored here.
        godToggleWindow.GetComponent<UIPart_EventTrigger>().OnPointerClick += (PointerEventData a) =>
        {
            if (a == null) { return; }
            if (a.pointerCurrentRaycast.gameObject != godToggleWindow) { return; }
            switch (a.button)
            {
                case PointerEventData.InputButton.Left:
                case PointerEventData.InputButton.Right:
                    godToggleWindow.SetActive(false);
                    break;
            }
        };
        // Must run before any RefreshSandBoxSaveDataUI call, because that method indexes this pool
        // from 0.
        sandBoxWorldUIs.Add(sandBoxWorldUI);
        sandBoxNewSaveDataBtn.onClick.AddListener(() =>
        {
            UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup()
            {
                Content = Config_LocalizedText.I.uiConfirmNewWorld.Text.Text,
                OnConfirm = () =>
                {
                    // A new world gets a fresh GUID and the localized default name. It is added
                    // and saved, made current, and the list is rebuilt before the popup closes.
                    SandBoxWorld newWorld = new SandBoxWorld()
                    {
                        guid = Guid.NewGuid().ToString(),
                        displayName = Config_LocalizedText.I.uiNewWorldDefaultName.Text.Text
                    };
                    Samsara.I.sandBoxWorlds.Add(newWorld);
                    Samsara.I.Save();
                    SetSandBoxWorld(newWorld);
                    RefreshSandBoxSaveDataUI();
                    UIManager.Instance.UnstackView<UI_Popup>();
                },
                OnCancel = () =>
                {
                    UIManager.Instance.UnstackView<UI_Popup>();
                }
            });
        });
        sandBoxStartButton.onClick.AddListener(() =>
        {
            Samsara.I.EnterSandBoxWorld();
        });
        sandBoxBackButton.onClick.AddListener(() =>
        {
            Samsara.I.CancelNode();
        });

        // Language changes re-run the node, rogue and sandbox texts through OnLanguageChanged.
        I2.Loc.LocalizationManager.OnLocalizeEvent += OnLanguageChanged;
    }

    protected override void OnOpenInternal()
    {
        // Every panel is hidden without fading, so the screen opens with no panel or marker
        // showing. The option, rogue and sandbox contents are then rebuilt from the current
        // Samsara.I state.
        base.OnOpenInternal();
        shopAnim.enabled = Samsara.I.newShopTip;
        SetStarActive(false, false);
        SetNodeUIActive(false, false);
        SetRogueUIActive(false, false);
        SetOptionUIActive(false, false);
        SetSandBoxUIActive(false, false);
        SetSandBoxSaveDataUIActive(false, false);
        RefreshOptionUI();
        RefreshRogueUI();
        RefreshSandBoxUI();
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        // Reset each frame, so the background's right click has no cancel action unless the
        // NodeDetail case below sets it again this frame.
        onCancel = null;
        faithPoint.text = Samsara.I.faithCoin + "";
        btn_Shop.gameObject.SetActive(Samsara.I.unlockShop);

        if (Interactable)
        {
            switch (Samsara.I.stage)
            {
                case Samsara.Stage.Idle:
                    // Panning works like this: lastWorldPos is fixed at drag start, so movement is
                    // how far the grabbed world point has drifted from the cursor. For example,
                    // with x 5 grabbed and the cursor now over world x 4, movement is +1 and the
                    // camera moves right by 1, putting world x 5 back under the cursor. The
                    // Vector2 difference has z 0, so camera depth is unchanged.
                    Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    if (isDragging)
                    {
                        Vector3 movement = lastWorldPos - mousePosition;
                        Vector3 newCameraPosition = Camera.main.transform.position + movement;
                        // Clamping keeps the camera centre inside Samsara.I.BoundsInt. At the edge
                        // the cursor slides off the grabbed point instead of pushing further.
                        newCameraPosition.x = Mathf.Clamp(newCameraPosition.x, Samsara.I.BoundsInt.min.x, Samsara.I.BoundsInt.max.x);
                        newCameraPosition.y = Mathf.Clamp(newCameraPosition.y, Samsara.I.BoundsInt.min.y, Samsara.I.BoundsInt.max.y);
                        Camera.main.transform.position = newCameraPosition;
                    }

                    // The exit key opens the pause menu only in the Idle stage; NodeDetail does
                    // not check it.
                    if (UIManager.Instance.IsButtonDown("UIExit"))
                    {
                        UIManager.Instance.StackView<UI_PauseMenu>(new UIRequest_PauseMenu());
                    }
                    break;
                case Samsara.Stage.NodeDetail:
                    // In NodeDetail the submit and cancel keys invoke the same actions as clicks
                    // on the background.
                    onCancel = () => { Samsara.I.CancelNode(); };
                    if (UIManager.Instance.IsButtonDown("UISubmit")) { onSubmit?.Invoke(); }
                    if (UIManager.Instance.IsButtonDown("UICancel")) { onCancel?.Invoke(); }
                    break;
            }
        }

        // Runs whether or not the view is interactable, so the marker keeps tracking the selected
        // node while the camera moves.
        if (Samsara.I.currentSelectNode != null)
        {
            Vector3 screenPos = Camera.main.WorldToScreenPoint(Samsara.I.currentSelectNode.view.transform.position);  // 在屏幕空间的位置（0，0在左下角）
            Vector2 localPos;  // 转换到本地UI里的位置
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, screenPos, UIManager.Instance.ViewCamera, out localPos);
            nodeSelected.transform.localPosition = localPos;
        }

        // Mode toggles follow the unlock state every frame, so a mode unlocked during the session
        // appears without reopening the view.
        toggle_CustomMode.gameObject.SetActive(Samsara.I.IsUnlockRogueMode);
        toggle_SandBoxMode.gameObject.SetActive(Samsara.I.IsUnlockSandBoxMode);
    }

    /// <summary>
    /// Rebuilds the pre-run option panel in four passes: god picker toggles, chosen-god slots,
    /// supply toggles and chosen-supply slots. The toggle passes remove old listeners before
    /// setting isOn, so that assignment never fires a stale handler. Spare UI entries get a null
    /// setup, are disabled, or are hidden.
    /// </summary>
    public void RefreshOptionUI()
    {
        // Owned gods sort first because unowned ones get order + 10000. For example, an owned god
        // with order 5 sorts by 5 and an unowned one with order 1 by 10001, so the owned one is
        // listed first. Player gods and hidden gods are excluded.
        var allGods = ConfigTables.I.gods.Where(a => !a.isPlayerGod && !a.isHide).OrderBy(a => !Samsara.I.gods.ContainsKey(a) ? a.order + 10000 : a.order).ToList();
        for (int i = 0; i < godUIs.Count; i++)
        {
            var ui = godUIs[i];
            ui.toggle.onValueChanged.RemoveAllListeners();
            if (i < allGods.Count)
            {
                var god = allGods[i];
                ui.gameObject.SetActive(true);
                // The state steps from Unlock (not owned) to Unselect (owned) to Selected (owned
                // and in selectGods); each later check overrides the earlier one.
                var state = UIPart_GodToggle.State.Unlock;
                if (Samsara.I.gods.ContainsKey(god))
                {
                    state = UIPart_GodToggle.State.Unselect;
                }
                if (Samsara.I.selectGods.ContainsKey(god))
                {
                    state = UIPart_GodToggle.State.Selected;
                }
                ui.Setup(god, state);
                if (Samsara.I.gods.ContainsKey(god))
                {
                    ui.toggle.interactable = true;
                    ui.toggle.isOn = Samsara.I.selectGods.ContainsKey(god);
                    // The second check reads selectGods after the first may have changed it, so
                    // for a god that was already selected both branches can run in one call. It is
                    // then selected again into curSelectIndex if a god point remains. A god is
                    // only added while RemainGodPoint is above zero, and the picker closes in
                    // every case.
                    ui.toggle.onValueChanged.AddListener(a =>
                    {
                        if (Samsara.I.selectGods.ContainsKey(god))
                        {
                            Samsara.I.CancelSelectGod(god);
                        }
                        if (!Samsara.I.selectGods.ContainsKey(god))
                        {
                            if (Samsara.I.RemainGodPoint > 0)
                            {
                                Samsara.I.SelectGod(god, curSelectIndex);
                                RefreshOptionUI();
                            }
                        }
                        godToggleWindow.SetActive(false);
                    });
                    // The bool value stored for the god in Samsara.I.gods decides whether its new
                    // marker shows.
                    if (Samsara.I.gods.ContainsKey(god) && Samsara.I.gods[god])
                    {
                        ui.newTip.gameObject.SetActive(true);
                    }
                    else
                    {
                        ui.newTip.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Unowned gods stay visible but are switched off, locked and shown without a
                    // new marker.
                    ui.toggle.isOn = false;
                    ui.toggle.interactable = false;
                    ui.newTip.gameObject.SetActive(false);
                }
            }
            else
            {
                // Spare toggles get a null setup before they are hidden.
                ui.Setup(null, UIPart_GodToggle.State.Unlock);
                ui.gameObject.SetActive(false);
            }
        }

        var selectGods = Samsara.I.selectGods;
        // Only the first MaxGodPoint slots are shown. selectGods maps each chosen god to its slot
        // index, so the scan looks for the god whose value equals this slot. If two gods share an
        // index, the one enumerated last wins.
        for (int i = 0; i < selectGodUIs.Count; i++)
        {
            // Copies i so that each listener keeps its own slot number.
            int index = i;
            var ui = selectGodUIs[i];
            if (i < Samsara.I.MaxGodPoint)
            {
                ui.button.onClick.RemoveAllListeners();
                ui.gameObject.SetActive(true);
                Config_God god = null;
                foreach (var kvp in selectGods)
                {
                    if (kvp.Value == index) { god = kvp.Key; }
                }
                if (god != null)
                {
                    ui.Setup(god);
                    // Clicking a filled slot deselects its god, rebuilds the panel and plays the
                    // cancel sound if one is set.
                    ui.button.onClick.AddListener(() =>
                    {
                        Samsara.I.CancelSelectGod(god);
                        RefreshOptionUI();
                        if (ui.soundCancel != null)
                        {
                            SoundManager.Instance.PlaySoundEffect(ui.soundCancel, false, false, 1, true, true, false);
                        }
                    });
                }
                else
                {
                    ui.Setup(null);
                    // Clicking an empty slot stores it in curSelectIndex for the picker's toggle
                    // listener, then opens the picker.
                    ui.button.onClick.AddListener(() =>
                    {
                        curSelectIndex = index;
                        godToggleWindow.SetActive(true);
                        if (ui.soundOpenWindow != null)
                        {
                            SoundManager.Instance.PlaySoundEffect(ui.soundOpenWindow, false, false, 1, true, true, false);
                        }
                    });
                }
                // Every visible slot shows the new marker while any entry in Samsara.I.gods is
                // still flagged true.
                if (Samsara.I.gods.Values.Contains(true))
                {
                    ui.newTip.gameObject.SetActive(true);
                    ui.newTip.PlayAnimation("Idle");
                }
                else
                {
                    ui.newTip.gameObject.SetActive(false);
                }
            }
            else
            {
                ui.gameObject.SetActive(false);
            }
        }

        // Supplies are listed by Order. The bool value in Samsara.I.supplies is the new flag shown
        // on each toggle.
        var allSupplies = Samsara.I.supplies.OrderBy(a => a.Key.Order).ToList();
        for (int i = 0; i < supplyUIs.Count; i++)
        {
            var ui = supplyUIs[i];
            if (i < allSupplies.Count)
            {
                var supply = allSupplies[i];
                ui.Setup(supply.Key);
                ui.toggle.interactable = true;
                ui.toggle.onValueChanged.RemoveAllListeners();
                ui.toggle.isOn = Samsara.I.selectSupplies.ContainsKey(supply.Key);
                // Any change clears the supply's new flag. Turning a toggle on selects the supply
                // when RemainSupplyPoint covers its Cost, and turning it off releases the supply
                // if it was selected.
                ui.toggle.onValueChanged.AddListener(a =>
                {
                    if (Samsara.I.supplies.ContainsKey(supply.Key))
                    {
                        Samsara.I.supplies[supply.Key] = false;
                    }
                    ui.newTip.gameObject.SetActive(false);
                    if (a)
                    {
                        if (!Samsara.I.selectSupplies.ContainsKey(supply.Key))
                        {
                            if (Samsara.I.RemainSupplyPoint >= supply.Key.Cost)
                            {
                                // Takes the lowest slot index below MaxSupplyPoint that no chosen
                                // supply uses. For example, with slots 0 and 2 taken and
                                // MaxSupplyPoint 4, the result is 1. When every slot is taken,
                                // index stays -1 and is passed to SelectSupply unchanged.
                                int index = -1;
                                for (int i = 0; i < Samsara.I.MaxSupplyPoint; i++)
                                {
                                    if (!Samsara.I.selectSupplies.Values.Contains(i))
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                                Samsara.I.SelectSupply(supply.Key, index);
                                RefreshOptionUI();
                            }
                            else
                            {
                                // Setting isOn to false here calls this listener again with false.
                                // The supply is not selected, so that second call only clears the
                                // new flag again. The full-supply animation then replays.
                                ui.toggle.isOn = false;
                                fullSupplyDt.Replay();
                            }
                        }
                    }
                    else
                    {
                        if (Samsara.I.selectSupplies.ContainsKey(supply.Key))
                        {
                            Samsara.I.CancelSelectSupply(supply.Key);
                            RefreshOptionUI();
                        }
                    }
                });
                ui.newTip.gameObject.SetActive(supply.Value);
            }
            else
            {
                ui.toggle.interactable = false;
                ui.Setup(null);
                ui.newTip.gameObject.SetActive(false);
            }
        }

        // Chosen-supply slots mirror the god slots. Each slot finds the supply whose slot value
        // matches its index and lets its button remove that supply. Empty slots are made
        // non-interactable.
        var selectSupplies = Samsara.I.selectSupplies;
        for (int i = 0; i < selectSupplyUIs.Count; i++)
        {
            int index = i;
            var ui = selectSupplyUIs[i];
            if (i < Samsara.I.MaxSupplyPoint)
            {
                ui.gameObject.SetActive(true);
                Config_Supply supply = null;
                foreach (var kvp in selectSupplies)
                {
                    if (kvp.Value == index) { supply = kvp.Key; }
                }

                if (supply != null)
                {
                    ui.Setup(supply);
                    ui.button.interactable = true;
                    ui.button.onClick.RemoveAllListeners();
                    ui.button.onClick.AddListener(() =>
                    {
                        Samsara.I.CancelSelectSupply(supply);
                        RefreshOptionUI();
                    });
                }
                else
                {
                    ui.button.interactable = false;
                    ui.Setup(null);
                }
            }
            else
            {
                ui.gameObject.SetActive(false);
            }
        }
    }

    public void OnLanguageChanged()
    {
        // Rebuilds only while a node is highlighted, and refreshes the rogue or sandbox panel only
        // when that node is of that kind. The Samsara.I null check covers events raised when the
        // singleton does not exist.
        if (Samsara.I != null && Samsara.I.currentHighlightNode != null)
        {
            RefreshNodeUI();
            if (Samsara.I.currentHighlightNode.config.isRogue)
            {
                RefreshRogueUI();
            }
            if (Samsara.I.currentHighlightNode.config.isSandBox)
            {
                RefreshSandBoxUI();
            }
        }
    }

    #region 关卡选中
    /// <summary>
    /// Shows or hides the selection marker. Showing refreshes the stars and planet first, so the
    /// marker never appears with stale content. With _isFade false alpha is set at once; otherwise
    /// it fades over 0.1 s.
    /// </summary>
    public void SetStarActive(bool _isActive, bool _isFade = true)
    {
        starUISequence?.Kill();
        starUISequence = DOTween.Sequence();
        if (_isActive)
        {
            RefreshSelectedTip();
            if (_isFade)
            {
                starUISequence.Append(nodeSelected.DOFade(1, 0.1f));
            }
            else
            {
                nodeSelected.alpha = 1;
            }
        }
        else
        {
            if (_isFade)
            {
                starUISequence.Append(nodeSelected.DOFade(0, 0.1f));
            }
            else
            {
                nodeSelected.alpha = 0;
            }
        }
        starUISequence.Play();
    }
    #endregion

    #region 关卡UI
    /// <summary>
    /// Fills the detail panel from currentHighlightNode, which must be non-null. Ability and event
    /// icons fill their slots in order and extra slots are hidden. The detail text is passed to
    /// SetDetail as callbacks rather than strings, so it can be built later from the current data.
    /// </summary>
    public void RefreshNodeUI()
    {
        var node = Samsara.I.currentHighlightNode;
        for (int i = 0; i < paganismAbilities.Length; i++)
        {
            var ui = paganismAbilities[i];
            if (i < node.config.PaganAbilities.Count)
            {
                var ability = node.config.PaganAbilities[i];
                ui.gameObject.SetActive(true);
                ui.transform.Find("Icon").GetComponent<Image>().sprite = ability.icon;
                ui.SetDetail(() =>
                {
                    return ability.GetMainDetail(node.config.ShowPaganFaith);
                }, () =>
                {
                    return ability.GetSecDetails();
                }, DetailDirection.Up, 2, null, TextAlignmentOptions.Midline);
            }
            else
            {
                ui.gameObject.SetActive(false);
            }
        }
        for (int i = 0; i < paganismEvents.Length; i++)
        {
            var ui = paganismEvents[i];
            if (i < node.config.PaganEvents.Count)
            {
                var events = node.config.PaganEvents[i];
                ui.gameObject.SetActive(true);
                ui.transform.Find("Icon").GetComponent<Image>().sprite = events.icon;
                ui.SetDetail(
                    () =>
                    {
                        return events.GetMainDetail(node.config.ShowPaganFaith);
                    },
                    () =>
                    {
                        return events.GetSecDetails();
                    },
                    DetailDirection.Up,
                    2,
                    null,
                    TextAlignmentOptions.Midline);
            }
            else
            {
                ui.gameObject.SetActive(false);
            }
        }

        // The null-conditional chain sets the name to null when the node has no shown pagan faith
        // or that faith has no display name.
        nameText.text = node.config.ShowPaganFaith?.DisplayName?.Text;
        descriptionText.text = node.config.MechanismDescription;
        narrativeDisplayNameText.text = node.config.NarrativeDisplayName.Text;
        narrativeDescriptionText.text = node.config.NarrativeDescription.Text;
        switch (node.stage)
        {
            // Complete, FullComplete and Challenge show the star count; any stage not listed leaves
            // the previous status text in place.
            case NodeStage.Complete:
            case NodeStage.FullComplete:
            case NodeStage.Challenge:
                statusText.text = string.Format(Config_LocalizedText.I.uiCompletedWithStar.Text.Text, node.completeStar);
                break;
            case NodeStage.Idle:
                statusText.text = Config_LocalizedText.I.uiUncomplete.Text.Text;
                break;
        }
        // Completed nodes pass rewardReceivedColor, which tints the first-clear reward, and the
        // tip gets the received suffix in brackets.
        rewardText.text = node.config.GetRewardDes(node.IsComplete ? rewardReceivedColor : null).Text;
        tipText.text = Config_LocalizedText.I.uiFirstReward.Text.Text + (node.IsComplete ? "(" + Config_LocalizedText.I.uiReceived.Text.Text + ")" : "");
        // The start button is hidden on locked nodes. On unlocked nodes it is disabled when the
        // node is banned, or when it is a wishlist node while Game.I.isWishlist is false. The tips
        // below show under the same conditions.
        startButton.gameObject.SetActive(node.IsUnlock);

        bool isBan = Config_Samsara.I.banNodes.Contains(node.config);
        bool isShowWish = Config_Samsara.I.wishlistNodes.Contains(node.config) && !Game.I.isWishlist;
        startButton.interactable = !isBan && !isShowWish;
        banNodeTip.SetActive(Config_Samsara.I.banNodes.Contains(node.config));
        addWishlist.SetActive(!Game.I.isWishlist && Config_Samsara.I.wishlistNodes.Contains(node.config));
        wishlistNodeTip.SetActive(!Game.I.isWishlist && Config_Samsara.I.wishlistNodes.Contains(node.config));
        // b stays true only when every god in checkLackGod is owned. An empty list leaves it true,
        // which hides the skip tip.
        bool b = true;
        foreach (var god in node.config.checkLackGod)
        {
            if (!Samsara.I.gods.ContainsKey(god))
            {
                b = false;
                break;
            }
        }
        skipLevelTip.gameObject.SetActive(!b);
    }

    /// <summary>
    /// Uses the same show and hide pattern as SetStarActive. blocksRaycasts switches at once, so a
    /// hiding panel stops taking clicks while it is still fading out.
    /// </summary>
    public void SetNodeUIActive(bool _isActive, bool _isFade = true)
    {
        nodeUISequence?.Kill();
        nodeUISequence = DOTween.Sequence();
        if (_isActive)
        {
            RefreshNodeUI();
            if (_isFade)
            {
                nodeUISequence.Append(nodeUI.DOFade(1, 0.1f));
            }
            else
            {
                nodeUI.alpha = 1;
            }
        }
        else
        {
            if (_isFade)
            {
                nodeUISequence.Append(nodeUI.DOFade(0, 0.1f));
            }
            else
            {
                nodeUI.alpha = 0;
            }
        }
        nodeUISequence.Play();

        nodeUI.blocksRaycasts = _isActive;
    }
    #endregion

    #region 随机生成UI
    /// <summary>
    /// Rebuilds the four rogue dropdowns from the unlocked option lists, and the description from
    /// the unlocked faith names. Each listener maps the chosen index back into the same list,
    /// stores the entry in Samsara.I and refreshes the reward and streak.
    /// </summary>
    public void RefreshRogueUI()
    {
        if (Samsara.I == null) { return; }
        if (!Samsara.I.IsUnlockRogueMode) { return; }
        var rogueDesc = Config_LocalizedText.I.uiRogueDescription.Text;
        // Sub-text "0" receives the unlocked faith names joined with the localized delimiter.
        rogueDesc.AddSubText("0", new LocalizeText()
        {
            content = string.Join(Config_LocalizedText.I.uiDelimiter.Text.Text, Samsara.I.RogueUnlockFaiths.Select(a => a.DisplayName.Text))
        });
        rogueDescriptionText.text = rogueDesc.Text;

        var faithStageCounts = Samsara.I.RogueUnlockDuration.ToList();
        var faithStageCountOptions = new List<TMP_Dropdown.OptionData>();
        foreach (var count in faithStageCounts)
        {
            faithStageCountOptions.Add(new TMP_Dropdown.OptionData(count.DisplayName.Text));
        }
        rogueFaithStageCount.ClearOptions();
        rogueFaithStageCount.AddOptions(faithStageCountOptions);
        // Old listeners are removed first because this method runs again on opening, on showing
        // the panel and on language change; otherwise every rebuild would add another handler.
        rogueFaithStageCount.onValueChanged.RemoveAllListeners();
        rogueFaithStageCount.onValueChanged.AddListener((value) =>
        {
            Samsara.I.rogueDuration = faithStageCounts[value];
            RefreshRogueResult();
        });

        var paganCounts = Samsara.I.RogueUnlockPaganCounts.ToList();
        var paganCountOptions = new List<TMP_Dropdown.OptionData>();
        foreach (var count in paganCounts)
        {
            paganCountOptions.Add(new TMP_Dropdown.OptionData(count.paganCount.ToString()));
        }
        roguePaganCount.ClearOptions();
        roguePaganCount.AddOptions(paganCountOptions);
        roguePaganCount.onValueChanged.RemoveAllListeners();
        roguePaganCount.onValueChanged.AddListener((value) =>
        {
            Samsara.I.roguePaganCount = paganCounts[value];
            RefreshRogueResult();
        });

        var invadeIntensitys = Samsara.I.RogueUnlockInvadeIntensities.ToList();
        var invadeIntensityOptions = new List<TMP_Dropdown.OptionData>();
        foreach (var invade in invadeIntensitys)
        {
            invadeIntensityOptions.Add(new TMP_Dropdown.OptionData(invade.DisplayName.Text));
        }
        rogueInvadeIntensity.ClearOptions();
        rogueInvadeIntensity.AddOptions(invadeIntensityOptions);
        rogueInvadeIntensity.onValueChanged.RemoveAllListeners();
        rogueInvadeIntensity.onValueChanged.AddListener((value) =>
        {
            Samsara.I.rogueInvadeIntensity = invadeIntensitys[value];
            RefreshRogueResult();
        });

        var environments = Samsara.I.RogueUnlockEnvironments.ToList();
        var environmentOptions = new List<TMP_Dropdown.OptionData>();
        foreach (var environment in environments)
        {
            environmentOptions.Add(new TMP_Dropdown.OptionData(environment.DisplayName.Text));
        }
        rogueEnvironment.ClearOptions();
        rogueEnvironment.AddOptions(environmentOptions);
        rogueEnvironment.onValueChanged.RemoveAllListeners();
        rogueEnvironment.onValueChanged.AddListener((value) =>
        {
            Samsara.I.rogueEnvironment = environments[value];
            RefreshRogueResult();
        });

        // The index comes from the full Config_Samsara list, so it lines up with the dropdown only
        // when the unlocked list begins with the same entries in the same order. Listeners are
        // attached by now, so a changed value writes the setting back through them.
        rogueFaithStageCount.value = Config_Samsara.I.rogueDurations.IndexOf(Samsara.I.RogueDuration);
        roguePaganCount.value = Config_Samsara.I.roguePaganCounts.IndexOf(Samsara.I.RoguePaganCount);
        rogueInvadeIntensity.value = Config_Samsara.I.rogueInvadeIntensities.IndexOf(Samsara.I.RogueInvadeIntensity);
        rogueEnvironment.value = Config_Samsara.I.rogueEnvironments.IndexOf(Samsara.I.RogueEnvironment);
        // Also called directly, because an unchanged dropdown value raises no change event.
        RefreshRogueResult();
    }

    public void RefreshRogueResult()
    {
        // Shows the faith coin label plus the coin reward for the current rogue config. The streak
        // falls back to 0 for configs with no entry.
        rogueRewardText.text = Config_LocalizedText.I.faithCoin.Text.Text + "+" + Samsara.I.GetRogueFaithCoinReward(Samsara.I.RogueConfig);
        winningStreakText.text = Samsara.I.winningStreaks.GetValueOrDefault(Samsara.I.RogueConfig, 0) + "";
    }

    /// <summary>
    /// Chooses one of three cases from the current world. A selected world without thumbnail data
    /// gets editable dropdowns of the unlocked values. A selected world with thumbnail data gets
    /// read-only dropdowns showing its stored settings. With no world selected, the dropdowns are
    /// emptied and disabled.
    /// </summary>
    public void RefreshSandBoxUI()
    {
        if (Samsara.I == null) { return; }
        if (!Samsara.I.IsUnlockSandBoxMode) { return; }
        sandBoxDescriptionText.text = Config_LocalizedText.I.uiSandBoxDescription.Text.Text;
        // LoadThumbData runs only when a world is selected; otherwise thumb stays null.
        var thumb = Samsara.I.currentSandBoxWorld?.LoadThumbData();
        if (Samsara.I.currentSandBoxWorld != null && thumb == null)
        {
            var mapSizes = Samsara.I.UnlockMapSizes.ToList();
            var mapSizeOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var mapSize in mapSizes)
            {
                mapSizeOptions.Add(new TMP_Dropdown.OptionData(mapSize.DisplayName.Text));
            }
            sandBoxMapSize.ClearOptions();
            sandBoxMapSize.AddOptions(mapSizeOptions);
            sandBoxMapSize.interactable = true;
            sandBoxMapSize.onValueChanged.RemoveAllListeners();
            // Unlike the rogue dropdowns, these listeners only store the chosen entry in Samsara.I
            // and trigger no further refresh.
            sandBoxMapSize.onValueChanged.AddListener((value) =>
            {
                Samsara.I.sandBoxMapSize = mapSizes[value];
            });

            var temperatures = Samsara.I.UnlockTemperatures.ToList();
            var temperatureOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var temperature in temperatures)
            {
                temperatureOptions.Add(new TMP_Dropdown.OptionData(temperature.DisplayName.Text));
            }
            sandBoxTemperature.ClearOptions();
            sandBoxTemperature.AddOptions(temperatureOptions);
            sandBoxTemperature.interactable = true;
            sandBoxTemperature.onValueChanged.RemoveAllListeners();
            sandBoxTemperature.onValueChanged.AddListener((value) =>
            {
                Samsara.I.sandBoxTemperature = temperatures[value];
            });

            var temperatureFrequencys = Samsara.I.UnlockTemperatureFrequencys.ToList();
            var temperatureFrequencyOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var frequency in temperatureFrequencys)
            {
                temperatureFrequencyOptions.Add(new TMP_Dropdown.OptionData(frequency.DisplayName.Text));
            }
            sandBoxTemperatureFrequency.ClearOptions();
            sandBoxTemperatureFrequency.AddOptions(temperatureFrequencyOptions);
            sandBoxTemperatureFrequency.interactable = true;
            sandBoxTemperatureFrequency.onValueChanged.RemoveAllListeners();
            sandBoxTemperatureFrequency.onValueChanged.AddListener((value) =>
            {
                Samsara.I.sandBoxTemperatureFrequency = temperatureFrequencys[value];
            });

            var fertilitys = Samsara.I.UnlockFertilitys.ToList();
            var fertilityOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var fertility in fertilitys)
            {
                fertilityOptions.Add(new TMP_Dropdown.OptionData(fertility.DisplayName.Text));
            }
            sandBoxFertility.ClearOptions();
            sandBoxFertility.AddOptions(fertilityOptions);
            sandBoxFertility.interactable = true;
            sandBoxFertility.onValueChanged.RemoveAllListeners();
            sandBoxFertility.onValueChanged.AddListener((value) =>
            {
                Samsara.I.sandBoxFertility = fertilitys[value];
            });

            var fertilityFrequencys = Samsara.I.UnlockFertilityFrequencys.ToList();
            var fertilityFrequencyOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var frequency in fertilityFrequencys)
            {
                fertilityFrequencyOptions.Add(new TMP_Dropdown.OptionData(frequency.DisplayName.Text));
            }
            sandBoxFertilityFrequency.ClearOptions();
            sandBoxFertilityFrequency.AddOptions(fertilityFrequencyOptions);
            sandBoxFertilityFrequency.interactable = true;
            sandBoxFertilityFrequency.onValueChanged.RemoveAllListeners();
            sandBoxFertilityFrequency.onValueChanged.AddListener((value) =>
            {
                Samsara.I.sandBoxFertilityFrequency = fertilityFrequencys[value];
            });

            var altitudes = Samsara.I.UnlockAltitudes.ToList();
            var altitudeOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var altitude in altitudes)
            {
                altitudeOptions.Add(new TMP_Dropdown.OptionData(altitude.DisplayName.Text));
            }
            sandBoxAltitude.ClearOptions();
            sandBoxAltitude.AddOptions(altitudeOptions);
            sandBoxAltitude.interactable = true;
            sandBoxAltitude.onValueChanged.RemoveAllListeners();
            sandBoxAltitude.onValueChanged.AddListener((value) =>
            {
                Samsara.I.sandBoxAltitude = altitudes[value];
            });

            var altitudeFrequencys = Samsara.I.UnlockAltitudeFrequencys.ToList();
            var altitudeFrequencyOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var frequency in altitudeFrequencys)
            {
                altitudeFrequencyOptions.Add(new TMP_Dropdown.OptionData(frequency.DisplayName.Text));
            }
            sandBoxAltitudeFrequency.ClearOptions();
            sandBoxAltitudeFrequency.AddOptions(altitudeFrequencyOptions);
            sandBoxAltitudeFrequency.interactable = true;
            sandBoxAltitudeFrequency.onValueChanged.RemoveAllListeners();
            sandBoxAltitudeFrequency.onValueChanged.AddListener((value) =>
            {
                Samsara.I.sandBoxAltitudeFrequency = altitudeFrequencys[value];
            });

            // Here the index comes from the same unlocked list the options were built from, so it
            // matches an entry whenever the current setting is unlocked; IndexOf gives -1
            // otherwise.
            sandBoxMapSize.value = Samsara.I.UnlockMapSizes.ToList().IndexOf(Samsara.I.SandBoxMapSize);
            sandBoxTemperature.value = Samsara.I.UnlockTemperatures.ToList().IndexOf(Samsara.I.SandBoxTemperature);
            sandBoxTemperatureFrequency.value = Samsara.I.UnlockTemperatureFrequencys.ToList().IndexOf(Samsara.I.SandBoxTemperatureFrequency);
            sandBoxFertility.value = Samsara.I.UnlockFertilitys.ToList().IndexOf(Samsara.I.SandBoxFertility);
            sandBoxFertilityFrequency.value = Samsara.I.UnlockFertilityFrequencys.ToList().IndexOf(Samsara.I.SandBoxFertilityFrequency);
            sandBoxAltitude.value = Samsara.I.UnlockAltitudes.ToList().IndexOf(Samsara.I.SandBoxAltitude);
            sandBoxAltitudeFrequency.value = Samsara.I.UnlockAltitudeFrequencys.ToList().IndexOf(Samsara.I.SandBoxAltitudeFrequency);
        }
        else if(Samsara.I.currentSandBoxWorld != null)
        {
            // The settings of an existing world are read from its saved ProcessNodeData. Each
            // dropdown gets that single value and is disabled, so it can be seen but not edited.
            var processData = new ProcessNodeData();
            processData.Deserialize(thumb.processNodeData);
            var mapSizeOptions = new List<TMP_Dropdown.OptionData>();
            mapSizeOptions.Add(new TMP_Dropdown.OptionData(processData.mapSize.DisplayName.Text));
            sandBoxMapSize.ClearOptions();
            sandBoxMapSize.AddOptions(mapSizeOptions);
            sandBoxMapSize.interactable = false;

            var temperatureOptions = new List<TMP_Dropdown.OptionData>();
            temperatureOptions.Add(new TMP_Dropdown.OptionData(processData.temperatureAmplitude.DisplayName.Text));
            sandBoxTemperature.ClearOptions();
            sandBoxTemperature.AddOptions(temperatureOptions);
            sandBoxTemperature.interactable = false;

            var temperatureFrequencyOptions = new List<TMP_Dropdown.OptionData>();
            temperatureFrequencyOptions.Add(new TMP_Dropdown.OptionData(processData.temperatureFrequency.DisplayName.Text));
            sandBoxTemperatureFrequency.ClearOptions();
            sandBoxTemperatureFrequency.AddOptions(temperatureFrequencyOptions);
            sandBoxTemperatureFrequency.interactable = false;

            var fertilityOptions = new List<TMP_Dropdown.OptionData>();
            fertilityOptions.Add(new TMP_Dropdown.OptionData(processData.fertilityAmplitude.DisplayName.Text));
            sandBoxFertility.ClearOptions();
            sandBoxFertility.AddOptions(fertilityOptions);
            sandBoxFertility.interactable = false;

            var fertilityFrequencyOptions = new List<TMP_Dropdown.OptionData>();
            fertilityFrequencyOptions.Add(new TMP_Dropdown.OptionData(processData.fertilityFrequency.DisplayName.Text));
            sandBoxFertilityFrequency.ClearOptions();
            sandBoxFertilityFrequency.AddOptions(fertilityFrequencyOptions);
            sandBoxFertilityFrequency.interactable = false;

            var altitudeOptions = new List<TMP_Dropdown.OptionData>();
            altitudeOptions.Add(new TMP_Dropdown.OptionData(processData.altitudeAmplitude.DisplayName.Text));
            sandBoxAltitude.ClearOptions();
            sandBoxAltitude.AddOptions(altitudeOptions);
            sandBoxAltitude.interactable = false;

            var altitudeFrequencyOptions = new List<TMP_Dropdown.OptionData>();
            altitudeFrequencyOptions.Add(new TMP_Dropdown.OptionData(processData.altitudeFrequency.DisplayName.Text));
            sandBoxAltitudeFrequency.ClearOptions();
            sandBoxAltitudeFrequency.AddOptions(altitudeFrequencyOptions);
            sandBoxAltitudeFrequency.interactable = false;
        }
        else
        {
            // With no world selected the dropdowns are emptied and disabled. The start button is
            // handled separately by RefreshSanBoxSaveDataEnterButton.
            sandBoxMapSize.ClearOptions();
            sandBoxMapSize.interactable = false;

            sandBoxTemperature.ClearOptions();
            sandBoxTemperature.interactable = false;

            sandBoxTemperatureFrequency.ClearOptions();
            sandBoxTemperatureFrequency.interactable = false;

            sandBoxFertility.ClearOptions();
            sandBoxFertility.interactable = false;

            sandBoxFertilityFrequency.ClearOptions();
            sandBoxFertilityFrequency.interactable = false;

            sandBoxAltitude.ClearOptions();
            sandBoxAltitude.interactable = false;

            sandBoxAltitudeFrequency.ClearOptions();
            sandBoxAltitudeFrequency.interactable = false;
        }
    }

    /// <summary>
    /// Syncs the pooled entries with Samsara.I.sandBoxWorlds: entries are reused by index, cloned
    /// from the template when the list outgrows the pool, and surplus ones are hidden. Toggles are
    /// reset without notification, the current world's entry is then turned on, and the start
    /// button and settings panel refresh last.
    /// </summary>
    public void RefreshSandBoxSaveDataUI()
    {
        var allSandBoxWorlds = Samsara.I.sandBoxWorlds;
        for (int i = 0; i < allSandBoxWorlds.Count; i++)
        {
            if (i >= sandBoxWorldUIs.Count)
            {
                // Clones sit next to the template, and SetSiblingIndex(i) keeps display order
                // equal to list order.
                var newUI = Instantiate(sandBoxWorldUI, sandBoxWorldUI.transform.parent);
                newUI.transform.SetSiblingIndex(i);
                sandBoxWorldUIs.Add(newUI);
            }
            // k and world are copied per iteration so that each listener binds its own world.
            int k = i;
            var ui = sandBoxWorldUIs[k];
            ui.gameObject.SetActive(true);
            var world = allSandBoxWorlds[k];
            ui.Setup(world);
            // Clears leftover toggle state without calling the old listener. That listener could
            // otherwise clear the current world and save.
            ui.toggle.SetIsOnWithoutNotify(false);
            ui.toggle.onValueChanged.RemoveAllListeners();
            // Turning an entry on makes its world current, and turning off the current world's
            // entry clears it. Both checks skip calls that change nothing, so setting isOn again
            // on the current entry does not save again.
            ui.toggle.onValueChanged.AddListener(a =>
            {
                if (a && Samsara.I.currentSandBoxWorld != world)
                {
                    SetSandBoxWorld(world);
                }
                else if (!a && Samsara.I.currentSandBoxWorld == world)
                {
                    SetSandBoxWorld(null);
                }
            });
            ui.deleteBtn.onClick.RemoveAllListeners();
            ui.deleteBtn.onClick.AddListener(() =>
            {
                UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup()
                {
                    Content = Config_LocalizedText.I.uiDeleteConfirmTip.Text.Text,
                    OnConfirm = () =>
                    {
                        // allSandBoxWorlds is the same list as Samsara.I.sandBoxWorlds, so the
                        // removal goes straight into the saved data. The toggle is turned off
                        // while its listener is still attached, which clears the current world if
                        // it was this one, before the list is rebuilt.
                        world.Delete();
                        allSandBoxWorlds.Remove(world);
                        Samsara.I.Save();
                        ui.toggle.isOn = false;
                        RefreshSandBoxSaveDataUI();
                        UIManager.Instance.UnstackView<UI_Popup>();
                    },
                    OnCancel = () =>
                    {
                        UIManager.Instance.UnstackView<UI_Popup>();
                    }
                });
            });
        }

        // Surplus entries lose their world and their listeners, so a hidden toggle cannot act on a
        // world that was removed.
        for (int i = allSandBoxWorlds.Count; i < sandBoxWorldUIs.Count; i++)
        {
            sandBoxWorldUIs[i].toggle.SetIsOnWithoutNotify(false);
            sandBoxWorldUIs[i].world = null;
            sandBoxWorldUIs[i].toggle.onValueChanged.RemoveAllListeners();
            sandBoxWorldUIs[i].gameObject.SetActive(false);
        }

        // Turning the matching entry on fires its listener, but that world is already current, so
        // nothing is saved again.
        var target = sandBoxWorldUIs.Find(a => a.world == Samsara.I.currentSandBoxWorld);
        if (target != null)
        {
            target.toggle.isOn = true;
        }

        RefreshSanBoxSaveDataEnterButton();
        RefreshSandBoxUI();
    }

    public void SetSandBoxWorld(SandBoxWorld _world)
    {
        // Stores the choice and saves at once, then refreshes the start button and the settings
        // panel, whose contents depend on whether this world has thumbnail data.
        Samsara.I.currentSandBoxWorld = _world;
        Samsara.I.Save();
        RefreshSanBoxSaveDataEnterButton();
        RefreshSandBoxUI();
    }

    public void RefreshSanBoxSaveDataEnterButton()
    {
        // Entering a sandbox needs a selected world.
        sandBoxStartButton.interactable = Samsara.I.currentSandBoxWorld != null;
    }

    public void SetRogueUIActive(bool _isActive, bool _isFade = true)
    {
        rogueUISequence?.Kill();
        rogueUISequence = DOTween.Sequence();
        if (_isActive)
        {
            // Showing the rogue panel also refreshes the node detail panel, which reads
            // currentHighlightNode, so a node must be highlighted before this is called with true.
            RefreshNodeUI();
            RefreshRogueUI();
            if (_isFade)
            {
                rogueUISequence.Append(rogueUI.DOFade(1, 0.1f));
            }
            else
            {
                rogueUI.alpha = 1;
            }
        }
        else
        {
            if (_isFade)
            {
                rogueUISequence.Append(rogueUI.DOFade(0, 0.1f));
            }
            else
            {
                rogueUI.alpha = 0;
            }
        }
        rogueUISequence.Play();

        rogueUI.blocksRaycasts = _isActive;
    }

    public void SetOptionUIActive(bool _isActive, bool _isFade = true)
    {
        optionUISequence?.Kill();
        optionUISequence = DOTween.Sequence();
        if (_isActive)
        {
            RefreshOptionUI();
            if (_isFade)
            {
                optionUISequence.Append(optionUI.DOFade(1, 0.1f));
            }
            else
            {
                optionUI.alpha = 1;
            }
        }
        else
        {
            if (_isFade)
            {
                optionUISequence.Append(optionUI.DOFade(0, 0.1f));
            }
            else
            {
                optionUI.alpha = 0;
            }
            // Hiding the option panel also closes the god picker, so it cannot stay open over a
            // hidden panel.
            godToggleWindow.SetActive(false);
        }
        optionUISequence.Play();

        optionUI.blocksRaycasts = _isActive;
    }

    public void SetSandBoxUIActive(bool _isActive, bool _isFade = true)
    {
        sandBoxUISequence?.Kill();
        sandBoxUISequence = DOTween.Sequence();
        if (_isActive)
        {
            // Settings are rebuilt before the fade so the panel appears with the current world's
            // values.
            RefreshSandBoxUI();
            if (_isFade)
            {
                sandBoxUISequence.Append(sandBoxUI.DOFade(1, 0.1f));
            }
            else
            {
                sandBoxUI.alpha = 1;
            }
        }
        else
        {
            if (_isFade)
            {
                sandBoxUISequence.Append(sandBoxUI.DOFade(0, 0.1f));
            }
            else
            {
                sandBoxUI.alpha = 0;
            }
        }
        sandBoxUISequence.Play();
        sandBoxUI.blocksRaycasts = _isActive;
    }

    public void SetSandBoxSaveDataUIActive(bool _isActive, bool _isFade = true)
    {
        sandBoxSaveDataUISequence?.Kill();
        sandBoxSaveDataUISequence = DOTween.Sequence();
        if (_isActive)
        {
            // Showing the save list rebuilds it, which also refreshes the settings panel and the
            // start button.
            RefreshSandBoxSaveDataUI();
            if (_isFade)
            {
                sandBoxSaveDataUISequence.Append(sandBoxSaveDataUI.DOFade(1, 0.1f));
            }
            else
            {
                sandBoxSaveDataUI.alpha = 1;
            }
        }
        else
        {
            if (_isFade)
            {
                sandBoxSaveDataUISequence.Append(sandBoxSaveDataUI.DOFade(0, 0.1f));
            }
            else
            {
                sandBoxSaveDataUI.alpha = 0;
            }
        }
        sandBoxSaveDataUISequence.Play();
        sandBoxSaveDataUI.blocksRaycasts = _isActive;
    }
    #endregion

    #region 选中标记
    /// <summary>
    /// Shows one star per completed star, except stars flagged new in isNewStars, counts the stars
    /// shown, and picks the planet's idle animation. The rarity score, or 0 when there is none, is
    /// appended to every animation name.
    /// </summary>
    public void RefreshSelectedTip()
    {
        int score = 0;
        var selectNode = Samsara.I.currentSelectNode;
        if (selectNode == null) { return; }
        if (selectNode != null && selectNode.config != null && selectNode.config.rarity != null)
        {
            score = selectNode.config.rarity.score;
        }
        var starCount = 0;
        for (int i = 0; i < nodeSelectedStars.Length; i++)
        {
            var star = nodeSelectedStars[i];
            var isNew = false;
            foreach (var kvp in selectNode.isNewStars)
            {
                if (i == kvp.key && kvp.value)
                {
                    isNew = true;
                    break;
                }
            }
            // Example: with completeStar 2 and key 1 flagged new, only star 0 shows and starCount
            // is 1.
            if (i < selectNode.completeStar && !isNew)
            {
                starCount++;
                star.gameObject.SetActive(true);
            }
            else
            {
                star.gameObject.SetActive(false);
            }
        }
        // At plantStage 0 the shown stars decide the clip: none gives uncompleted, 1 or 2
        // completed, 3 full; a higher count plays nothing. Stages 1 to 3 use a fixed idle, 1 and 3
        // uncompleted and 2 completed, until PlayPlantAnim sets the stage back to 0.
        switch (selectNode.plantStage)
        {
            case 0:
                switch (starCount)
                {
                    case 0:
                        nodeSelectedPlanet.PlayAnimation("Idle_UnCompleted_" + score);
                        break;
                    case 1:
                    case 2:
                        nodeSelectedPlanet.PlayAnimation("Idle_Completed_" + score);
                        break;
                    case 3:
                        nodeSelectedPlanet.PlayAnimation("Idle_FullCompleted_" + score);
                        break;
                }
                break;
            case 1:
                nodeSelectedPlanet.PlayAnimation("Idle_UnCompleted_" + score);
                break;
            case 2:
                nodeSelectedPlanet.PlayAnimation("Idle_Completed_" + score);
                break;
            case 3:
                nodeSelectedPlanet.PlayAnimation("Idle_UnCompleted_" + score);
                break;
        }
    }

    /// <summary>
    /// Plays the transition for the plantStage of currentSelectNode, which must be non-null. Stage
    /// 1 plays Show_UTC, stage 2 Show_CTF, and stage 3 chains Show_UTC into Show_CTF. A frame event
    /// then sets plantStage to 0 and refreshes, switching the idle to the star-based choice. Stage
    /// 0 plays nothing.
    /// </summary>
    public void PlayPlantAnim()
    {
        int score = 0;
        var selectNode = Samsara.I.currentSelectNode;
        if (selectNode.config.rarity != null)
        {
            score = selectNode.config.rarity.score;
        }
        switch (selectNode.plantStage)
        {
            case 1:
                {
                    // Frame 12 of Show_UTC ends stage 1; with score 2, for example, the clip is
                    // Show_UTC_2.
                    nodeSelectedPlanet.PlayAnimation("Show_UTC_" + score, false, false, new List<FrameAnimEvent>() {
                        new FrameAnimEvent(12,()=>{
                            selectNode.plantStage = 0;
                            RefreshSelectedTip();
                        })
                    });
                }
                break;
            case 2:
                {
                    // Frame 7 of Show_CTF ends stage 2.
                    nodeSelectedPlanet.PlayAnimation("Show_CTF_" + score, false, false, new List<FrameAnimEvent>() {
                        new FrameAnimEvent(7,()=>{
                            selectNode.plantStage = 0;
                            RefreshSelectedTip();
                        })
                    });
                }
                break;
            case 3:
                {
                    nodeSelectedPlanet.PlayAnimation("Show_UTC_" + score, false, false, new List<FrameAnimEvent>() {
                    new FrameAnimEvent(12,()=>{

                        // Stage 3 starts Show_CTF from Show_UTC's frame-12 event, and resets the
                        // stage only at CTF frame 7, after both clips have started.
                        nodeSelectedPlanet.PlayAnimation("Show_CTF_" + score, false, false, new List<FrameAnimEvent>() {
                            new FrameAnimEvent(7,()=>{
                                selectNode.plantStage = 0;
                                RefreshSelectedTip();
                            })
                        });
                    })
                });
                break;
                }

        }
    }
    #endregion
}
