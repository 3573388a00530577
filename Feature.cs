/*
 * Models one heritable trait on a unit: a gene count decides whether it is in effect. When it
 * becomes effective, it applies its configured state effects, adds its size scale to the holder
 * and creates timing listeners that fire its abilities. Activation runs from Setup or AddGenus
 * into UpdateEffect, and Release undoes the same steps, with isEffecting guarding both against
 * running twice. Fired abilities pass through TriggerEffect, which checks the target and rolls the
 * configured chance before handing effects to AbilityControl with the feature as effector.
 * Serialize and Deserialize save the gene count and listener state, rebuilding listeners from the
 * config before restoring their data by position.
 */
using ProtoBuf;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using GameModules.SoundModule;

public class Feature : IDamageProvider, IAbilityEffector, IBlackboard
{
    public UnitBase holder;

    [ConfigEnum]
    public Config_Feature config;

    /// <summary>
    /// Filled by RegisterAndMoreListener and released and cleared in Release; Serialize and
    /// Deserialize match these listeners to saved data by list position.
    /// </summary>
    public List<UnitTriggerTimingListener> unitListeners = new List<UnitTriggerTimingListener>();
    public List<GlobalTriggerTimingListener> globalTriggerTimingListeners = new List<GlobalTriggerTimingListener>();
    /// <summary>
    /// Keyed by ability so the Hold_EffectToGlobal listener made on activation can be found and
    /// released on deactivation; Dictionary.Add throws if the same ability is activated twice
    /// without a release in between.
    /// </summary>
    public Dictionary<FeatureAbility, GlobalCountListener> globalCountListeners = new Dictionary<FeatureAbility, GlobalCountListener>();

    public int genes;

    /// <summary>
    /// Dominance counts as one extra gene: a dominant feature with genes 1 is in effect (1 + 1 =
    /// 2), a recessive one needs genes 2, and genes 0 is never in effect.
    /// </summary>
    public bool IsEffect => genes + (config.isDominant ? 1 : 0) >= 2;

    /// <summary>
    /// True while listeners, state effects and scale are applied; it keeps UpdateEffect and Release
    /// from applying or undoing them twice.
    /// </summary>
    public bool isEffecting;

    public System.Action OnEffect { get; set; }

    public ManualFX fxLifeTime;

    public void Setup(UnitBase _holder)
    {
        // The holder must be set before UpdateEffect, since activation reads it for listeners,
        // scale and view refreshes.
        holder = _holder;
        UpdateEffect();
    }

    public void AddGenus()
    {
        // Two genes make IsEffect true whatever the dominance, so this call activates the feature
        // if it was not already active.
        genes = 2;
        UpdateEffect();
    }

    public void UpdateEffect()
    {
        // Only the change from inactive to active is handled here; losing effect is never undone
        // in this method, only Release turns the feature off.
        if (IsEffect && !isEffecting)
        {
            isEffecting = true;
            // Listeners and scale are applied first so the transform refresh and the GetNewFeature
            // event already see the changed unit.
            RegisterAndMoreListener();
            holder.unitLinker.unitViewHandler.unitView?.RefreshTransform();

            holder.unitLinker.Invoke(UnitEventType.GetNewFeature, this);

            holder.unitLinker.unitViewHandler.TryOpenUnitPanel();
            holder.unitLinker.unitViewHandler.unitPanel?.ShowDuration_Feature(1);
            holder.unitLinker.unitViewHandler.OnPanelRefresh();

            holder.unitLinker.UnitChange();
        }
    }

    public void RegisterAndMoreListener()
    {
        // State effects are applied before any listener exists, so a listener that fires later
        // finds them already in place.
        ActiveState();
        foreach (FeatureAbility ability in config.abilities)
        {
            if (ability.triggerEffect)
            {
                switch (ability.triggerEntry.Entry.Type)
                {
                    case FeatureTriggerType.UnitTriggerTiming_Self:
                        {
                            // Self timing fires the ability on the unit the listener reports,
                            // while the Target case below passes the other unit of the pair
                            // instead.
                            UnitTriggerTimingListener unitTriggerTimingListener = new UnitTriggerTimingListener(ability.triggerEntry.Entry.parameters[0].UnitTriggerTimingEntries, holder, (_unit, _target) => TriggerEffect(ability, _unit));
                            unitTriggerTimingListener.Init();
                            unitListeners.Add(unitTriggerTimingListener);
                        }
                        break;
                    case FeatureTriggerType.UnitTriggerTiming_Target:
                        {
                            UnitTriggerTimingListener unitTriggerTimingListener = new UnitTriggerTimingListener(ability.triggerEntry.Entry.parameters[0].UnitTriggerTimingEntries, holder, (_unit, _target) => TriggerEffect(ability, _target));
                            unitTriggerTimingListener.Init();
                            unitListeners.Add(unitTriggerTimingListener);
                        }
                        break;
                    case FeatureTriggerType.GlobalTriggerTiming:
                        {
                            // Global timing reports no unit of its own, so the ability always
                            // targets the holder.
                            GlobalTriggerTimingListener globalTriggerTimingListener = new GlobalTriggerTimingListener(ability.triggerEntry.Entry.parameters[0].GlobalTriggerTimingEntries, _ => TriggerEffect(ability, holder));
                            globalTriggerTimingListener.Init();
                            globalTriggerTimingListeners.Add(globalTriggerTimingListener);
                        }
                        break;
                }
            }
        }
        // config.scale is added here and subtracted in Release; block size and view size are then
        // recomputed from the new total.
        holder.unitLinker.scale += config.scale;
        holder.unitLinker.RefreshBlockSize();
        holder.unitLinker.OnViewSizeChange();
    }

    public void ShowView()
    {
        // Only one lifetime FX exists at a time; the null check on fxLifeTime stops a second
        // ShowView from spawning another.
        if (config.fxLifeTime != null && fxLifeTime == null)
        {
            ObjectPoolManager.Instance.Get<ManualFX>(config.fxLifeTime, true)
                .OnEnable(a =>
                {
                    fxLifeTime = a;
                    a.SetSize(holder.unitLinker.ViewSize);
                    // The FX is either placed once at the renderer position or follows it through
                    // the follow function, which OnDisable clears so the pooled object stops
                    // tracking this holder.
                    if (!config.fxLifeFollowViewPos)
                        a.transform.position = holder.RendererPos;
                    else
                        a.SetFollowFunc(holder.unitLinker.GetRendererPos);
                    a.SetFarInvisible();
                })
                .OnDisable(a => a.SetFollowFunc(null))
                .StartUpImmediately();
        }
    }

    public void HideView()
    {
        if (fxLifeTime != null)
        {
            fxLifeTime.Stop();
            // Dropping the reference lets a later ShowView create a fresh pooled FX.
            fxLifeTime = null;
        }
    }

    public void OnViewSizeChange()
    {
        if (fxLifeTime != null)
            fxLifeTime.SetSize(holder.unitLinker.ViewSize);
    }

    public void Release()
    {
        // Skipped when not effecting, so a second Release, or a Release on a feature that never
        // activated, does nothing.
        if (isEffecting)
        {
            isEffecting = false;
            DisActiveState();
            foreach (UnitTriggerTimingListener unitListener in unitListeners)
            {
                unitListener.Release();
            }
            unitListeners.Clear();
            foreach (GlobalTriggerTimingListener globalTriggerTimingListener in globalTriggerTimingListeners)
            {
                globalTriggerTimingListener.Release();
            }
            globalTriggerTimingListeners.Clear();
            holder.unitLinker.scale -= config.scale;
            holder.unitLinker.unitViewHandler.unitView?.RefreshTransform();
            holder.unitLinker.RefreshBlockSize();
            holder.unitLinker.OnViewSizeChange();
        }
    }

    public void ActiveState()
    {
        foreach (FeatureAbility ability in config.abilities)
        {
            if (ability.stateEffect)
            {
                StateEffect(ability, holder, true);
            }
        }
    }

    public void DisActiveState()
    {
        foreach (FeatureAbility ability in config.abilities)
        {
            if (ability.stateEffect)
            {
                StateEffect(ability, holder, false);
            }
        }
    }

    public void StateEffect(FeatureAbility _ability, UnitBase _unit, bool _active)
    {
        // The sign turns the same call into apply or undo: with a unit count of 3, activation
        // passes 3 and deactivation passes -3 to EffectToUnit.
        int b = _active ? 1 : -1;
        switch (_ability.featureStateEntry.Entry.Type)
        {
            case FeatureStateType.Hold_EffectToUnit:
                AbilityControl.I.EffectToUnit(_ability.featureStateEntry.Entry.parameters[0].EffectToUnitEntries, _unit, b * _ability.unitCount.GetCount(_unit), new EffectCallback(this));
                break;
            case FeatureStateType.Hold_EffectToGlobal:     
                if (_active)
                {
                    // The callback scales each reported change by the unit count, read at callback
                    // time rather than at registration; a change of 2 with a count of 3 sends 6 to
                    // EffectToGlobal.
                    globalCountListeners.Add(_ability, 
                        new GlobalCountListener(_ability.featureStateEntry.Entry.parameters[0].globalCount, 
                        (_changeValue) => AbilityControl.I.EffectToGlobal(_ability.featureStateEntry.Entry.parameters[1].EffectToGlobalEntries, _changeValue * _ability.unitCount.GetCount(_unit), new EffectCallback(this))));
                }
                else
                {
                    // Deactivation needs a prior activation of this ability, because the indexer
                    // throws when no listener was registered for it.
                    globalCountListeners[_ability].Release();
                    globalCountListeners.Remove(_ability);
                }
                break;
        }
    }

    /// <summary>
    /// Fires every triggered ability whose trigger type matches the given one, always on the
    /// holder, without going through any listener.
    /// </summary>
    public void Trigger(FeatureTriggerType _featureTriggerType)
    {
        foreach (FeatureAbility ability in config.abilities)
        {
            if (ability.triggerEffect && ability.triggerEntry.Entry.Type == _featureTriggerType)
            {
                TriggerEffect(ability, holder);
            }
        }
    }

    public void TriggerEffect(FeatureAbility _ability, UnitBase _unit)
    {
        // The target must pass the ability's unit checker first; otherwise nothing fires and
        // OnEffect is not raised.
        if (_unit.unitLinker.CheckUnit(_ability.unitChecker))
        {
            // Only the listed trigger types set prob; any other type leaves it null and the effect
            // then fires without a chance roll.
            Prob prob = null;
            var entry = _ability.triggerEntry.Entry;
            switch (entry.Type)
            {
                case FeatureTriggerType.UnitTriggerTiming_Self:
                case FeatureTriggerType.UnitTriggerTiming_Target:
                case FeatureTriggerType.GlobalTriggerTiming:
                    // For the three listener-driven types, the chance sits in the second trigger
                    // parameter, after the timing entries in the first.
                    prob = entry.parameters[1].prob;
                    break;
            }
            // The roll draws from the rogueRandom stream; GetProb receives null, so the chance
            // cannot depend on a unit here.
            if (prob == null || RandomExtend.Random(Level.I.rogueRandom, prob.GetProb(null)))
            {
                AbilityControl.I.TriggerEffect(_ability.effectEntries.Entries, _unit, null, null, _ability.unitCount.GetCount(_unit), this);
                // Raised only when effects were actually sent, after the checker and the chance
                // roll both passed.
                OnEffect?.Invoke();
            }
        }
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public string config;
        [ProtoMember(2)] public int genes;
        [ProtoMember(3)] public List<UnitTriggerTimingListener.Data> unitTriggerTimingListeners = new();
        [ProtoMember(4)] public List<GlobalTriggerTimingListener.Data> globalTriggerTimingListeners = new();
        [ProtoMember(5)] public List<GlobalCountListener.Data> globalCountListeners = new();
    }

    public Data Serialize()
    {
        // Listener lists are saved only while the feature is in effect and are null otherwise;
        // Deserialize reads them only in that same case.
        Data data = new Data
        {
            config = config?.Serialize(),
            genes = genes,
            unitTriggerTimingListeners = IsEffect ? unitListeners.Select(a => a.Serialize()).ToList() : null,
            globalTriggerTimingListeners = IsEffect ? globalTriggerTimingListeners.Select(a => a.Serialize()).ToList() : null,
            globalCountListeners = globalCountListeners.Values.Select(a => a.Serialize()).ToList()
        };
        return data;
    }

    public void Deserialize(Data data)
    {
        config = data.config.Deserialize<Config_Feature>();
        genes = data.genes;
        // An inactive feature keeps only its config and genes, and nothing is registered for it.
        if (IsEffect)
        {
            isEffecting = IsEffect;
            // Listeners are rebuilt from the config first, and their saved state is then copied in
            // by index. The config's ability order must therefore match the order used when
            // saving, and each loop stops at the shorter list.
            RegisterAndMoreListener();
            for (int i = 0; i < unitListeners.Count && i < data.unitTriggerTimingListeners.Count; i++)
            {
                unitListeners[i].Deserialize(data.unitTriggerTimingListeners[i]);
            }
            for (int i = 0; i < globalTriggerTimingListeners.Count && i < data.globalTriggerTimingListeners.Count; i++)
            {
                globalTriggerTimingListeners[i].Deserialize(data.globalTriggerTimingListeners[i]);
            }
            // Count listeners have no list order, so saved entries are paired with the
            // dictionary's current key enumeration order.
            List<FeatureAbility> featureAbilities = globalCountListeners.Keys.ToList();
            for (int i = 0; i < globalCountListeners.Count && i < data.globalCountListeners.Count; i++)
            {
                globalCountListeners[featureAbilities[i]].Deserialize(data.globalCountListeners[i]);
            }
        }
    }

    #region 接口实现

    LifeStatus IDamageProvider.LifeStatus => LifeStatus.Alive;
    LocalizeText IDamageProvider.DisplayName => config.DisplayName;
    /// <summary>
    /// As a damage provider the feature always reports itself alive and ignores damage and kill
    /// callbacks.
    /// </summary>
    void IDamageProvider.OnDamage(IDamageReceiver _receiver, int _damage) { }
    void IDamageProvider.OnKill(IDamageReceiver _receiver) { }
    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail) => config.DisplayName;
    LocalizeText IAbilityEffector.GetLogName() => config.DisplayName;

    string IAbilityEffector.GetKey() => ((IAbilityEffector)holder).GetKey() + config.name;
    /// <summary>
    /// Blackboard values come from the config, so all features sharing a config read the same
    /// initial values and modifiers.
    /// </summary>
    float? IBlackboard.GetInitialValue_Float(string _key) => ((IBlackboard)config).GetInitialValue_Float(_key);
    ValueModifier IBlackboard.GetModifier(string _key) => ((IBlackboard)config).GetModifier(_key);

    #endregion
}
