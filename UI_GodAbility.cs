/*
 * Runs the god ability window. A basic page lists the player's owned natural abilities, grouped by
 * god, next to a detail panel. A choose toggle swaps in a page for picking a god and then one of
 * that god's offered abilities. Most of the state lives on PlayerControl.I (chosen god, offered
 * abilities, refresh count, new-ability tip); this view reads it and writes picks back.
 * RefreshWindowView rebuilds the basic page and sets the toggle from the tip flag, and the
 * toggle's handler then picks the page to show and starts its refresh. Option slots are hidden
 * first and filled a frame later by coroutines, which closing the window runs at once instead.
 */
using DG.Tweening;
using GameModules.DtAnim;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UI_GodAbility : UI_Base<UIRequest_GodAbility>
{
    public ToggleGroup toggleGroup;
    public Button btnClose;
    public DtAnimWrapper upgradeBtnHighlight;
    public UIPart_DetailView upgradeBeforeAbilityView;
    public GameObject basicPage;
    public List<UIPart_GodAbilitiesView> godAbilitiesViews;
    public Toggle chooseToggle;
    public DtAnimWrapper chooseToggleAnim;
    public GameObject chooseGodPage;
    public GameObject chooseAbilityPage;
    public Image chooseGodIcon;
    public TMPro.TextMeshProUGUI chooseGodText;
    public Button chooseRefreshBtn;
    public TMPro.TextMeshProUGUI chooseRefreshTimes;
    public List<UIPart_GodChoose> chooseGodUIs;
    public List<UIPart_GodAbilityChoose> chooseAbilityUIs;

    /// <summary>
    /// Finds the owned ability whose config matches the selected one; this is null when nothing is
    /// selected or no owned ability uses that config.
    /// </summary>
    public GodAbility CurrentGodAbility { get => PlayerControl.I.currentGodAbilities.FirstOrDefault((a) => a.config == currentGodAbilityConfig); }
    /// <summary>
    /// Set by the ability toggles on the basic page and cleared on every open, so the detail panel
    /// starts empty.
    /// </summary>
    public Config_GodAbility currentGodAbilityConfig;
    /// <summary>
    /// When true, the next ability-page setup picks a new script line and may play its voice;
    /// TryRefreshChooseAbilityView sets it back to false.
    /// </summary>
    public bool isRefreshGodScriptLine;
    /// <summary>
    /// The line shown last, which is left out of the next random pick.
    /// </summary>
    public Config_ScriptLine scriptLine;
    /// <summary>
    /// Handle of the playing script-line sound; it is released on a reroll or on a toggle change
    /// while a god is chosen.
    /// </summary>
    public ObjectState scriptLineState;

    /// <summary>
    /// Collects the slot components, inactive ones included, and wires the buttons and the toggle
    /// once; only the basic page starts visible.
    /// </summary>
    protected override void OnInitInternal()
    {
        godAbilitiesViews = GetComponentsInChildren<UIPart_GodAbilitiesView>(true).ToList();
        chooseGodUIs = chooseGodPage.GetComponentsInChildren<UIPart_GodChoose>(true).ToList();
        chooseAbilityUIs = chooseAbilityPage.GetComponentsInChildren<UIPart_GodAbilityChoose>(true).ToList();
        // A reroll spends one refresh, stops any script line, asks PlayerControl for a new set of
        // abilities and rebuilds the slots.
        chooseRefreshBtn.onClick.AddListener(() =>
        {
            PlayerControl.I.remainAbilityRefreshTimes--;
            // Cycling the page inactive and then active again re-runs what it does on enable, as
            // the delayed slot fill below relies on.
            chooseAbilityPage.gameObject.SetActive(false);
            chooseAbilityPage.gameObject.SetActive(true);
            if (scriptLineState != null)
            {
                scriptLineState.Release();
                scriptLineState = null;
            }
            PlayerControl.I.GetRandomGodAbilities(true);
            TryRefreshChooseAbilityView();
        });
        // Turning the toggle on shows the god page if no god is chosen, otherwise the ability
        // page; turning it off returns to the basic page. For example, switching it on with
        // curChooseAbilityGod set hides the basic and god pages and shows the ability page.
        chooseToggle.onValueChanged.AddListener((a) =>
        {
            basicPage.gameObject.SetActive(!a);
            chooseGodPage.gameObject.SetActive(a && PlayerControl.I.curChooseAbilityGod == null);
            chooseAbilityPage.gameObject.SetActive(a && PlayerControl.I.curChooseAbilityGod != null);
            // Once a god is chosen, a playing script line is released whichever way the toggle
            // moved; with no god chosen it keeps playing.
            if (scriptLineState != null && PlayerControl.I.curChooseAbilityGod != null)
            {
                scriptLineState.Release();
                scriptLineState = null;
            }
            if (a)
            {
                if(PlayerControl.I.curChooseAbilityGod == null)
                {
                    TryRefreshChooseGodView();
                }
                else
                {
                    // Has PlayerControl prepare the offered abilities, which
                    // TryRefreshChooseAbilityView then reads from curChooseAbilities.
                    PlayerControl.I.GetRandomGodAbilities();
                    TryRefreshChooseAbilityView();
                }
            }
            // The toggle's attention animation runs only while the page is closed and a new
            // ability is waiting; in every other state it is stopped.
            if (PlayerControl.I.AbilityNewTip && a == false)
                chooseToggleAnim.enabled = true;
            else
                chooseToggleAnim.enabled = false;
        });
        btnClose.onClick.AddListener(() =>
        {
            UIManager.Instance.UnstackView<UI_GodAbility>();
        });
        basicPage.gameObject.SetActive(true);
        chooseGodPage.gameObject.SetActive(false);
        chooseAbilityPage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the selection before rebuilding, so no ability shows in the detail panel until a
    /// toggle is picked.
    /// </summary>
    protected override void OnOpenInternal()
    {
        currentGodAbilityConfig = null;
        RefreshWindowView();
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        // The UIExit input closes the window, just as the close button does.
        if (UIManager.Instance.IsButtonDown("UIExit"))
        {
            UIManager.Instance.UnstackView<UI_GodAbility>();
        }
    }

    protected override void OnCloseInternal()
    {
        // Notifies the requester first. A slot fill still waiting a frame is then cancelled and
        // done at once, so the slots are not left hidden.
        base.Request.OnClose?.Invoke();
        if (waitToRefreshChooseGodCoroutine != null)
        {
            StopCoroutine(waitToRefreshChooseGodCoroutine);
            RefreshChooseGodView();
            waitToRefreshChooseGodCoroutine = null;
        }
        if (waitToRefreshChooseAbilityCoroutine != null)
        {
            StopCoroutine(waitToRefreshChooseAbilityCoroutine);
            RefreshChooseAbilityView();
            waitToRefreshChooseAbilityCoroutine = null;
        }
    }

    /// <summary>
    /// Chooses a path by how many gods are offered. With none, the page closes. With one, that god
    /// is chosen and the window rebuilt. With two or more, every slot is hidden and filled a frame
    /// later.
    /// </summary>
    public void TryRefreshChooseGodView()
    {
        curRefreshGods = PlayerControl.I.GetAbilityGods();
        if(curRefreshGods.Count == 0)
        {
            // Switching the toggle off runs its handler, which goes back to the basic page.
            chooseToggle.isOn = false;
        }
        else if(curRefreshGods.Count == 1)
        {
            PlayerControl.I.ChooseAbilityGod(curRefreshGods[0]);
            chooseToggle.isOn = false;
            // If AbilityNewTip is still set, RefreshWindowView switches the toggle back on and
            // runs its handler again with the god now picked.
            RefreshWindowView();
        }
        else
        {
            for(int i = 0; i < chooseGodUIs.Count; i++)
            {
                chooseGodUIs[i].gameObject.SetActive(false);
            }
            waitToRefreshChooseGodCoroutine = StartCoroutine(WaitToRefreshChooseGodView());
        }
    }

    /// <summary>
    /// The pending delayed fill of the god slots; OnCloseInternal uses it to finish the fill early.
    /// </summary>
    public Coroutine waitToRefreshChooseGodCoroutine;
    /// <summary>
    /// Gods offered by the last TryRefreshChooseGodView, read later by the delayed
    /// RefreshChooseGodView.
    /// </summary>
    public List<Config_God> curRefreshGods;

    /// <summary>
    /// 在隐藏时设置ui然后显示出来可以令ui的排版和动画正常播放
    /// </summary>
    private IEnumerator WaitToRefreshChooseGodView()
    {
        yield return null;
        RefreshChooseGodView();
    }

    /// <summary>
    /// Fills slots in order from curRefreshGods and hides the rest with their hover detail
    /// cancelled; for example, 3 gods and 4 slots leave slot 3 hidden. Click handlers are assigned,
    /// not added, so refreshes do not stack them.
    /// </summary>
    public void RefreshChooseGodView()
    {
        for (int i = 0; i < chooseGodUIs.Count; i++)
        {
            UIPart_GodChoose chooseGodUI = chooseGodUIs[i];
            if (i < curRefreshGods.Count)
            {
                // A local declared inside the loop, so each click closure keeps its own god.
                Config_God godConfig = curRefreshGods[i];
                chooseGodUI.gameObject.SetActive(true);
                chooseGodUI.EventTrigger.OnPointerClick = (_)=> 
                {
                    // Picking a god closes the page and rebuilds the window, and the rebuild may
                    // reopen the toggle onto the ability page.
                    PlayerControl.I.ChooseAbilityGod(godConfig);
                    chooseToggle.isOn = false;
                    RefreshWindowView();
                    if(chooseGodUI.soundDown != null)
                        SoundManager.Instance.PlaySoundEffect(chooseGodUI.soundDown);
                };
                chooseGodUI.Setup(godConfig);
            }
            else
            {
                chooseGodUI.gameObject.SetActive(false);
                chooseGodUI.EventTrigger.CancelDetail();
            }
        }
    }

    /// <summary>
    /// The abilities offered for the chosen god, copied from PlayerControl.I.curChooseAbilities
    /// when the page is set up.
    /// </summary>
    public List<Config_GodAbility> curRefreshAbilities;

    /// <summary>
    /// Sets up the header (god art, script line, refresh label), then hides the slots and fills
    /// them a frame later; with no chosen god it only closes the page.
    /// </summary>
    public void TryRefreshChooseAbilityView()
    {
        var curAbilityGod = PlayerControl.I.curChooseAbilityGod;
        curRefreshAbilities = PlayerControl.I.curChooseAbilities;
        if (curAbilityGod == null)
        {
            chooseToggle.isOn = false;
        }
        else
        {
            // Shows the god's body art at its native size.
            chooseGodIcon.sprite = curAbilityGod.bodyRender;
            chooseGodIcon.SetNativeSize();
            if (isRefreshGodScriptLine)
            {
                isRefreshGodScriptLine = false;
                // Leaves out the last shown line, then picks one at random with the level's random
                // generator.
                List<Config_ScriptLine> godScriptLines = curAbilityGod.scriptLines.Where((a) => a != scriptLine).ToList();
                scriptLine = godScriptLines.Random(Level.I.levelRandom);
                if(scriptLine.soundEffectConfig != null)
                {
                    var soundConfig = scriptLine.soundEffectConfig;
                    // Language code "en" swaps in the English voice clip; every other code keeps
                    // the default clip.
                    if (Game.I.languageCode == "en")
                        soundConfig = scriptLine.soundEffectConfig_en;
                    // The handle is kept so that a reroll or a toggle change can release the
                    // sound.
                    scriptLineState = SoundManager.Instance.PlaySoundEffect(soundConfig, isNotInterrupt: true, isCountOnce: true);
                }
                // Builds the text "name：line" from the god's display name and the script text,
                // passed as sub-texts 0 and 1.
                chooseGodText.text = new LocalizeText()
                {
                    content = "{0}：{1}",
                    localizeTexts = new List<SerializableKeyValue<string, LocalizeText>> {
                        new("0", curAbilityGod.DisplayName),
                        new("1", scriptLine.ScriptLineText)
                    }
                }.Text;
            }
            // The label is the localized refresh word plus the remaining count in parentheses, for
            // example 2 gives "(2)" after the word; the button hides once the count reaches 0.
            chooseRefreshTimes.text = string.Format("{0}({1})", Config_LocalizedText.I.uiRefresh.Text.Text, PlayerControl.I.remainAbilityRefreshTimes);
            chooseRefreshBtn.gameObject.SetActive(PlayerControl.I.remainAbilityRefreshTimes > 0);
            for (int i = 0; i < chooseAbilityUIs.Count; i++)
            {
                chooseAbilityUIs[i].gameObject.SetActive(false);
            }
            waitToRefreshChooseAbilityCoroutine = StartCoroutine(WaitToRefreshChooseAbilityView());
        }
    }

    /// <summary>
    /// The pending delayed fill of the ability slots, which OnCloseInternal finishes early.
    /// </summary>
    public Coroutine waitToRefreshChooseAbilityCoroutine;

    /// <summary>
    /// 在隐藏时设置ui然后显示出来可以令ui的排版和动画正常播放
    /// </summary>
    private IEnumerator WaitToRefreshChooseAbilityView()
    {
        yield return null;
        RefreshChooseAbilityView();
    }

    /// <summary>
    /// Fills the ability slots from curRefreshAbilities, giving each one a click handler and a
    /// hover detail; extra slots are hidden and their detail cancelled.
    /// </summary>
    public void RefreshChooseAbilityView()
    {
        for (int i = 0; i < chooseAbilityUIs.Count; i++)
        {
            UIPart_GodAbilityChoose chooseAbilityUI = chooseAbilityUIs[i];
            if (i < curRefreshAbilities.Count)
            {
                Config_GodAbility godAbility = curRefreshAbilities[i];
                chooseAbilityUI.gameObject.SetActive(true);
                chooseAbilityUI.EventTrigger.OnPointerClick = (_) =>
                {
                    // The first click locks every slot, so no second pick can start during the
                    // click animation. The pick itself is applied only in the animation's
                    // callback, while the sound plays at once.
                    if(chooseAbilityUI.interactable)
                    {
                        foreach (var otherAbility in chooseAbilityUIs)
                            otherAbility.interactable = false;
                        chooseAbilityUI.PlayClickAnim(() =>
                        {
                            PlayerControl.I.ChooseGodAbility(godAbility);

                            chooseToggle.isOn = false;
                            RefreshWindowView();
                        });
                        if(chooseAbilityUI.soundDown != null)
                            SoundManager.Instance.PlaySoundEffect(chooseAbilityUI.soundDown);
                    }
                };
                // The detail is given a function that reads the ability's secondary details, not
                // the details themselves.
                chooseAbilityUI.EventTrigger.SetDetail(_getSecDetails: () =>
                    {
                        return godAbility.GetSecDetails();
                    },
                    _dir: DetailDirection.Right,
                    _space: 2f,
                    _offset: new Vector2(0, 20),
                    _mainDesTextAlignmentOptions: TMPro.TextAlignmentOptions.Center);
                chooseAbilityUI.Setup(godAbility);
            }
            else
            {
                chooseAbilityUI.gameObject.SetActive(false);
                chooseAbilityUI.EventTrigger.CancelDetail();
            }
        }
    }

    /// <summary>
    /// Rebuilds the basic page with one view per entry of PlayerControl.I.GodAbilityGroup; each
    /// view's toggles set the selected ability and refresh the detail panel.
    /// </summary>
    public void RefreshAbilitiesView()
    {
        RefresDetailView();
        var attributeList = PlayerControl.I.GodAbilityGroup;

        for (int i = 0; i < godAbilitiesViews.Count; i++)
        {
            UIPart_GodAbilitiesView godAbilitiesView = godAbilitiesViews[i];
            if (i < attributeList.Count)
            {
                godAbilitiesView.gameObject.SetActive(true);
                // FindAll runs right away, so the index i read inside its predicate is still the
                // current one.
                var abilities = PlayerControl.I.currentGodAbilities.FindAll((a) => a.config.god == attributeList[i].Key && a.config.isNaturalAbility);
                // The group value is passed through to the view unchanged, and its toggles join
                // the shared toggleGroup.
                godAbilitiesView.SetUp(attributeList[i].Key, abilities, attributeList[i].Value, toggleGroup, (_isOn, _godAbility) =>
                {
                    if (_isOn)
                        currentGodAbilityConfig = _godAbility;
                    else
                        currentGodAbilityConfig = null;
                    RefresDetailView();
                });
            }
            else
            {
                // Views past the last group are shown empty up to index 2 and hidden from index 3
                // on. For example, 1 group and 5 views leave views 1 and 2 empty and views 3 and 4
                // hidden.
                if (i < 3)
                {
                    godAbilitiesView.gameObject.SetActive(true);
                    godAbilitiesView.SetUp(null, null, null, null, null);
                }
                else
                {
                    godAbilitiesView.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the basic page, then drives the toggle from AbilityNewTip. A pending tip switches
    /// it on, and its handler opens the choose page; otherwise it is off and cannot be clicked.
    /// Setting isOn to its current value raises no onValueChanged.
    /// </summary>
    public void RefreshWindowView()
    {
        RefreshAbilitiesView();
        chooseToggle.interactable = PlayerControl.I.AbilityNewTip;
        if (PlayerControl.I.AbilityNewTip)
            chooseToggle.isOn = true;
        else
            chooseToggle.isOn = false;
    }

    void RefresDetailView()
    {
        SetupAbilityWithDetailView(upgradeBeforeAbilityView, currentGodAbilityConfig);
    }

    /// <summary>
    /// Setup is called even for null; the hover detail is attached only when there is an ability.
    /// </summary>
    public void SetupAbilityWithDetailView(UIPart_DetailView _detailView, Config_GodAbility _godAbility)
    {
        _detailView.Setup(_godAbility);
        if (_godAbility != null)
        {
            _detailView.EventTrigger.SetDetail(_getSecDetails: () =>
                {
                    return _godAbility.GetSecDetails();
                }, _dir: DetailDirection.Right,
                _space: 2f,
                _mainDesTextAlignmentOptions: TMPro.TextAlignmentOptions.Center);
        }
    }
}
