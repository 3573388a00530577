/*
 * Sandbox screen where the player freely activates, levels up, levels down and switches forms of
 * god abilities, with a detail panel for the selected one. Opening clears the selection and
 * rebuilds every slot view. Each filled slot gets callbacks for selection, level up, level down,
 * form change and form revert. Each action callback that changes an ability edits PlayerControl,
 * updates the selected config, plays the upgrade sound if one is set and rebuilds all slots, so
 * the slots follow the player's current abilities. Closing runs the request's OnClose callback.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;
using UnityEngine.EventSystems;

public class UIRequest_SandBoxAbility : UIRequest
{
    public System.Action OnClose { get; set; }
}

public class UI_SandBoxAbility : UI_Base<UIRequest_SandBoxAbility>
{
    /// <summary>
    /// Shared by every slot so their toggles work as one group; it is passed to each SetUp call.
    /// </summary>
    public ToggleGroup tweenGroup = null;

    public Button btnClose = null;

    public UIPart_DetailView upgradeNowAbilityView = null;

    /// <summary>
    /// Filled in OnInitInternal from all children, inactive ones included, replacing any assigned
    /// list; slot order follows the hierarchy.
    /// </summary>
    public List<UIPart_GodAbilitiesViewSandBox> godAbilitiesViews = null;

    /// <summary>
    /// Ability shown in the detail view; null means no slot is selected and the detail view is set
    /// up empty.
    /// </summary>
    public Config_GodAbility currentGodAbilityConfig = null;

    protected override void OnInitInternal()
    {
        this.godAbilitiesViews = GetComponentsInChildren<UIPart_GodAbilitiesViewSandBox>(true).ToList();
        this.btnClose.onClick.AddListener(() =>
        {
            UIManager.Instance.UnstackView<UI_SandBoxAbility>();
        });
    }

    protected override void OnOpenInternal()
    {
        // Each opening starts with no selection, so the detail panel stays blank until a slot is
        // toggled on.
        this.currentGodAbilityConfig = null;
        // Only this call passes true; rebuilds from the slot callbacks use the default false. The
        // flag is forwarded unchanged to every filled slot's SetUp.
        this.RefreshAbilitiesView(true);
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        // The null-conditional call lets a request come without a close callback.
        this.Request.OnClose?.Invoke();
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();

        // Lets the UIExit input close the screen the same way as the close button.
        if (UIManager.Instance.IsButtonDown("UIExit"))
        {
            UIManager.Instance.UnstackView<UI_SandBoxAbility>();
        }
    }

    public void RefreshAbilitiesView(bool _isOff = false)
    {
        // The detail view is refreshed before the slots, so it reflects currentGodAbilityConfig as
        // the caller just set it.
        this.RefresDetailView();

        var _playerControl = PlayerControl.I;

        var _godAbilityGroup = _playerControl.GodAbilityGroup;

        for (int i = 0; i < this.godAbilitiesViews.Count; i++)
        {
            var _abilityView = this.godAbilitiesViews[i];
            // Example: with 2 ability groups and 6 slot views, slots 0 and 1 are set up, slots 2
            // and 3 are shown empty, and slots 4 and 5 are hidden.
            if (i < _godAbilityGroup.Count)
            {
                _abilityView.gameObject.SetActive(true);

                _abilityView.SetUp(_godAbilityGroup[i].Key, _godAbilityGroup[i].Value, this.tweenGroup, (_isOn, _godAbility) =>
                {
                    // Toggling a slot off clears the selection rather than keeping the old config.
                    if (_isOn)
                    {
                        this.currentGodAbilityConfig = _godAbility;
                    }
                    else
                    {
                        this.currentGodAbilityConfig = null;
                    }

                    this.RefresDetailView();

                }, (_config) =>
                {
                    // A config the player doesn't own yet is activated at that level; an owned one
                    // is upgraded instead.
                    var _godAbility = _playerControl.currentGodAbilities.Find(a => a.config == _config);

                    // Up
                    if (_godAbility == null)
                    {
                        _playerControl.ActiveGodAbility(_config);
                        this.currentGodAbilityConfig = _config;
                        this.RefreshAbilitiesView();
                        if (Config_Level.I.upgradeSkillSound)
                        {
                            SoundManager.Instance.PlaySoundEffect(Config_Level.I.upgradeSkillSound);
                        }
                    }
                    // Upgrade
                    else if (_godAbility.config.nextLevelAbility != null)
                    {
                        // Only reached when a next level exists; at max level the click changes
                        // nothing, plays no sound and skips the rebuild.
                        _playerControl.UpgradeGodAbility(_godAbility);
                        // The config is read after the upgrade call, so the detail view shows
                        // whatever config the ability holds at that point.
                        this.currentGodAbilityConfig = _godAbility.config;
                        this.RefreshAbilitiesView();
                        if (Config_Level.I.upgradeSkillSound)
                        {
                            SoundManager.Instance.PlaySoundEffect(Config_Level.I.upgradeSkillSound);
                        }
                    }

                }, (_config) =>
                {
                    // Level down does nothing for an ability the player doesn't own.
                    var _godAbility = _playerControl.currentGodAbilities.Find(a => a.config == _config);
                    if (_godAbility != null)
                    {
                        // Down to base
                        if (_godAbility.config.lastLevelAbility == null)
                        {
                            // At the lowest level the ability is removed, and the selection falls
                            // back to its BaseAbility so the detail view stays on this slot's
                            // line.
                            _playerControl.DisactiveGodAbility(_config);
                            this.currentGodAbilityConfig = _config.BaseAbility;
                            this.RefreshAbilitiesView();
                            if (Config_Level.I.upgradeSkillSound)
                            {
                                SoundManager.Instance.PlaySoundEffect(Config_Level.I.upgradeSkillSound);
                            }
                        }
                        // Downgrade
                        else
                        {
                            // Lv 다운
                            _playerControl.DowngradeGodAbility(_godAbility);
                            this.currentGodAbilityConfig = _godAbility.config;
                            this.RefreshAbilitiesView();
                            if (Config_Level.I.upgradeSkillSound)
                            {
                                SoundManager.Instance.PlaySoundEffect(Config_Level.I.upgradeSkillSound);
                            }
                        }
                    }
                }, (_config) =>
                {
                    // 폼 변경
                    foreach (var _otherFormAbility in ConfigTables.I.godAbilityDict[_config.god].Where(a => !a.IsActive && a.ExclusiveAbility == _config))
                    {
                        // Activates each inactive form whose ExclusiveAbility is this config,
                        // unless the player already has that form's max level. The god must be a
                        // key in godAbilityDict, or the indexer throws.
                        if (!_playerControl.ExistsGodAbility(_otherFormAbility.MaxAbility))
                        {
                            _playerControl.ActiveGodAbility(_otherFormAbility);
                        }
                    }
                    
                    // The sound and rebuild run even when no form was activated.
                    if (Config_Level.I.upgradeSkillSound)
                    {
                        SoundManager.Instance.PlaySoundEffect(Config_Level.I.upgradeSkillSound);
                    }
                    this.RefreshAbilitiesView();
                }, (_config) =>
                {
                    // Undoes the form change: for each matching form, finds the owned ability with
                    // the same BaseAbility at any level and deactivates it.
                    foreach (var _nowAbility in ConfigTables.I.godAbilityDict[_config.god].Where(a => !a.IsActive && a.ExclusiveAbility == _config))
                    {
                        var _godAbility = _playerControl.currentGodAbilities.Find(a => a.config.BaseAbility == _nowAbility.BaseAbility);
                        
                        if (_godAbility != null)
                        {
                            _playerControl.DisactiveGodAbility(_godAbility.config);
                        }
                    }
                    
                    if (Config_Level.I.upgradeSkillSound)
                    {
                        SoundManager.Instance.PlaySoundEffect(Config_Level.I.upgradeSkillSound);
                    }
                    this.RefreshAbilitiesView();

                }, _isOff);
            }
            else
            {
                // Slots 0 to 3 always stay visible, filled with an all-null SetUp when there is no
                // ability for them.
                if (i < 4)
                {
                    _abilityView.gameObject.SetActive(true);

                    _abilityView.SetUp(null, null, null, null, null, null, null, null);
                }
                else
                {
                    _abilityView.gameObject.SetActive(false);
                }
            }
        }
    }

    // AbilityView 하나가 on 되거나, Disable되며 Detail View 업데이트
    private void RefresDetailView()
    {
        // Drops the EventSystem selection before the panel changes, so no control stays selected
        // across a refresh.
        EventSystem.current.SetSelectedGameObject(null);
        this.SetupAbilityWithDetailView(this.upgradeNowAbilityView, this.currentGodAbilityConfig);
    }

    // Detail View 셋업
    public void SetupAbilityWithDetailView(UIPart_DetailView _detailView, Config_GodAbility _godAbility)
    {
        // Setup runs even for null; only a non-null config gets the hover detail.
        _detailView.Setup(_godAbility);
        if (_godAbility != null)
        {
            // The text comes from a lambda, so GetSecDetails runs when the trigger asks for it
            // rather than now. It is shown to the right and centred.
            _detailView.EventTrigger.SetDetail(null, () =>
            {
                return _godAbility.GetSecDetails(null);
            }, DetailDirection.Right, 2f, null, TextAlignmentOptions.Center);
        }
    }
}
