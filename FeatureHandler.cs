/*
 * Holds the features of one unit, decides at birth which traits it carries, and applies the rules
 * for adding and removing them. The constructor registers the handler on the unit linker and
 * listens for the Init event that carries two parents. Each feature config is then rolled
 * naturally or inherited from the parents and added through AddFeature. AddFeature resolves
 * clashes with features sharing a flag or base feature, and with AbilityControl's one-holder
 * registry, before calling Setup and playing the get effects; RemoveFeature reverses this.
 * Serialize and Deserialize save and rebuild the list.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using GameModules.SoundModule;

public class FeatureHandler
{
    public UnitBase holder;

    public List<Feature> features = new List<Feature>();
    /// <summary>
    /// Builds a new filtered list on each access, so ShowViews and HideViews touch only features
    /// that are in effect.
    /// </summary>
    public List<Feature> EffectFeatures => features.Where(a => a.IsEffect).ToList();

    public FeatureHandler(UnitBase _holder)
    {
        holder = _holder;
        // Registering on the linker lets GetFeature be reached through featureHandler, as the Init
        // handler does on the parent units.
        holder.unitLinker.featureHandler = this;
        holder.unitLinker.AddListener<(UnitBase _parent1, UnitBase _parent2)>(UnitEventType.Init, data =>
        {
            foreach (Config_Feature featurePool in ConfigTables.I.features)
            {
                int genes = 0;
                // Configs marked not inherited, and units missing either parent, roll naturally
                // with two independent rolls at naturalRatio; a ratio of 0.5 gives 0, 1 or 2 genes
                // with chances of 25, 50 and 25 percent.
                if (featurePool.BaseFeature.notInherited || data._parent1 == null || data._parent2 == null)
                {
                    if (featurePool.naturalRatio > 0)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            if (RandomExtend.Random(Level.I.levelRandom, featurePool.naturalRatio))
                            {
                                genes++;
                            }
                        }
                    }
                }
                else
                {
                    Feature feature1 = data._parent1.unitLinker.featureHandler?.GetFeature(featurePool);
                    Feature feature2 = data._parent2.unitLinker.featureHandler?.GetFeature(featurePool);
                    if (feature1 != null)
                    {
                        // Each parent passes one gene: always when it carries two, half the time
                        // when it carries one, and never when it lacks the feature.
                        switch (feature1.genes)
                        {
                            case 1:
                                if (RandomExtend.Random(Level.I.levelRandom, 0.5f))
                                    genes++;
                                break;
                            case 2:
                                genes++;
                                break;
                        }
                        // An effective parent may instead pass its whole gene count. This check
                        // runs after parent1's normal pass but before parent2's. If parent1 has 2
                        // genes and wins the roll, genes becomes 2; a parent2 with 2 genes then
                        // raises it to 3, which the Min below clamps back to 2.
                        if (feature1.IsEffect && RandomExtend.Random(Level.I.levelRandom, data._parent1.unitLinker.featureExtraGeneticsProb))
                            genes = Mathf.Max(feature1.genes, genes);
                    }
                    if (feature2 != null)
                    {
                        switch (feature2.genes)
                        {
                            case 1:
                                if (RandomExtend.Random(Level.I.levelRandom, 0.5f))
                                    genes++;
                                break;
                            case 2:
                                genes++;
                                break;
                        }
                        if (feature2.IsEffect && RandomExtend.Random(Level.I.levelRandom, data._parent2.unitLinker.featureExtraGeneticsProb))
                            genes = Mathf.Max(feature2.genes, genes);
                    }
                }
                // No gene means no feature object, and the unit selector can also reject a config
                // this unit may not carry.
                if (genes > 0 && holder.SelectUnit(featurePool.unitSelector))
                {
                    Feature feature = new Feature()
                    {
                        config = featurePool,
                        genes = Mathf.Min(genes, 2)
                    };
                    AddFeature(feature);
                }
            }
        });
    }

    public void TryAddFeafure(Config_Feature _feature)
    {
        // Units the config's selector rejects are left unchanged; otherwise the feature ends with
        // two genes, whether an existing one is upgraded or a new one is created.
        if (!holder.SelectUnit(_feature.unitSelector))
            return;
        var feature = holder.unitLinker.featureHandler?.GetFeature(_feature);
        if (feature != null)
        {
            feature.AddGenus();
        }
        else
        {
            feature = new Feature()
            {
                config = _feature,
                genes = 2
            };
            AddFeature(feature);
        }
    }

    public void AddFeature(Feature _feature)
    {
        // A clash is another feature with the same non-None flag or the same base feature. The one
        // with the higher Level stays, and a tie keeps the existing one, so the new feature is
        // dropped with no effect.
        var exits = features.Find(a => (_feature.config.featureFlag != FeatureFlag.None && a.config.featureFlag == _feature.config.featureFlag)
        || a.config.BaseFeature == _feature.config.BaseFeature);
        if (exits != null)
        {
            if (exits.config.Level >= _feature.config.Level)
                return;
            else
                RemoveFeature(exits.config);
        }
        if (_feature.config.BaseFeature.isOnlyOne)
        {
            // An isOnlyOne feature is held by one unit at a time: its previous holder loses it,
            // and that removal nulls the dictionary entry, so the assignment to this holder must
            // come after it.
            UnitBase unitBase = AbilityControl.I.onlyOneFeatureUnitDict.GetValueOrDefault(_feature.config.BaseFeature);
            if (unitBase != null)
                unitBase.unitLinker.featureHandler.RemoveFeature(_feature.config.BaseFeature);
            AbilityControl.I.onlyOneFeatureUnitDict[_feature.config.BaseFeature] = holder;
        }
        features.Add(_feature);
        // Setup activates the feature immediately if its genes already make it effective.
        _feature.Setup(holder);
        LocalizeText text = Config_LocalizedText.I.logGetFeature.Text;
        text.AddSubText("0", _feature.config.DisplayName);
        holder.unitLinker.animalHandler?.LogEvent(text);
        if (holder.unitLinker.unitViewHandler.IsShowing)
        {
            _feature.ShowView();
        }
        if (_feature.config.getFX != null)
        {
            ObjectPoolManager.Instance.Get<ManualFX>(_feature.config.getFX, true).OnEnable(a => a.transform.position = holder.ViewPos);
        }
        if (_feature.config.getSound != null)
        {
            SoundManager.Instance.PlaySoundEffect(_feature.config.getSound).OnEnable(a => a.transform.position = holder.ViewPos);
        }
        if (_feature.config.getScreenTip != null)
        {
            LocalizeText text2 = _feature.config.getScreenTip.Text;
            text2.AddSubText("Name", holder.DisplayName);
            UIManager.Instance.GetView<UI_LevelHud>().ScreenTip(text2.Text);
        }
        if (_feature.config.getCameraShake != null)
        {
            PlayerControl.I.CameraShake.RegisterShake(_feature.config.name, _feature.config.getCameraShake);
        }
    }

    public void RemoveFeature(Config_Feature _)
    {
        // Matching is by base feature rather than exact config, so any level of the same trait is
        // removed.
        Feature feature = features.Find(_check => _check.config.BaseFeature == _.BaseFeature);
        if (feature != null)
        {
            // The lifetime FX is stopped only while the unit is shown; Release then undoes
            // listeners, state effects and scale.
            if (holder.unitLinker.unitViewHandler.IsShowing)
            {
                feature.HideView();
            }
            feature.Release();
            features.Remove(feature);
            if (feature.config.BaseFeature.isOnlyOne)
            {
                // The entry is set to null rather than removed, so later GetValueOrDefault lookups
                // see no holder.
                AbilityControl.I.onlyOneFeatureUnitDict[feature.config.BaseFeature] = null;
            }
        }
    }

    public void RemoveAllFeature()
    {
        // Iterates a copy because RemoveFeature removes items from features during the loop.
        foreach (var feature in features.ToList())
        {
            RemoveFeature(feature.config);
        }
    }

    public Feature GetFeature(Config_Feature _config)
    {
        // Looks up by exact config reference, unlike RemoveFeature, which matches any config with
        // the same base feature.
        return features.Find(a => a.config == _config);
    }

    public bool IsFeatureEffect(Config_Feature _config)
    {
        return EffectFeatures.Find(a => a.config == _config) != null;
    }

    public void ShowViews()
    {
        EffectFeatures.ForEach(a => a.ShowView());
    }

    public void HideViews()
    {
        EffectFeatures.ForEach(a => a.HideView());
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public List<Feature.Data> features = new List<Feature.Data>();
    }

    public Data Serialize()
    {
        return new()
        {
            features = features.Select(a => a.Serialize()).ToList()
        };
    }

    public void Deserialize(Data data)
    {
        // Replaces the list without calling Setup or playing get effects; holder is assigned
        // before Feature.Deserialize because rebuilding listeners reads it.
        features = data.features.Select(a =>
        {
            Feature feature = new() { holder = holder };
            feature.Deserialize(a);
            return feature;
        }).ToList();
    }
}
