/*
 * Defines sources of ability effects and carries them through a single effect. SerializeRef turns
 * an effector into a type name plus id, and DeserializeRef turns that back into an object through
 * the lookup dictionaries on the control singletons. OnceEffectCallback keeps a list whose first
 * entry is the effector given to its constructor, with sub effectors appended after it. Its
 * queries walk the list from last to first, so the latest-added effector wins for single values,
 * while modifiers are summed over all entries. Its lifecycle methods forward unit and level events
 * for each matching effector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public interface IAbilityEffector {

    /// <summary>
    /// Unless an implementer overrides them, Pos defaults to null and GetDurationRatio defaults to
    /// 0.
    /// </summary>
    public Vector2Int? Pos => default;
    LocalizeText GetLogName();
    string GetKey();
    LocalizeText GetDisplayName(bool _withDetail = false);
    public ValueModifier GetRangeModifier() => default;
    public ValueModifier GetDamageModifier(UnitBase _unit) => default;
    public Config_Faith GetFaith() => default;
    public float GetDurationRatio() => default;

    /// <summary>
    /// Only the four listed types can be serialized, and any other implementer throws
    /// NotImplementedException. The stored type string is the class name, which must match the
    /// nameof labels in DeserializeRef.
    /// </summary>
    public RefData SerializeRef() {
        RefData v = new RefData();
        switch (this) {
            case GodAbility godAbility:
                v.type = typeof(GodAbility).Name;
                v.id = godAbility.id;
                break;
            case SimulateAbility simulateAbility:
                v.type = typeof(SimulateAbility).Name;
                v.id = simulateAbility.id;
                break;
            case PaganAbility paganAbility:
                v.type = typeof(PaganAbility).Name;
                v.id = paganAbility.id;
                break;
            case Artifact artifact:
                v.type = typeof(Artifact).Name;
                v.id = artifact.id;
                break;
            default:
                throw new NotImplementedException();
        }

        return v;
    }

    /// <summary>
    /// Returns null through GetValueOrDefault when the id is absent, and throws when the type is
    /// unknown. For example, type "Artifact" with id 3 resolves to PlayerControl.I.artifactDict[3],
    /// or to null if that key is missing. The matching singleton must already exist.
    /// </summary>
    public static IAbilityEffector DeserializeRef(RefData data) {
        switch (data.type) {
            case nameof(GodAbility):
                return PlayerControl.I.godAbilitiyDict.GetValueOrDefault(data.id);
            case nameof(SimulateAbility):
                return AbilityControl.I.simulateAbilitiesDict.GetValueOrDefault(data.id);
            case nameof(PaganAbility):
                return PaganInvadeControl.I.paganAbilitiesDict.GetValueOrDefault(data.id);
            case nameof(Artifact):
                return PlayerControl.I.artifactDict.GetValueOrDefault(data.id);
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The ProtoMember tags 1 and 2 fix the wire layout, so renumbering them breaks data that has
    /// already been serialized.
    /// </summary>
    [ProtoContract]
    public class RefData {
        [ProtoMember(1)]
        public string type;

        [ProtoMember(2)]
        public int id;
    }
}

/// <summary>
/// Wraps one effector, and MainEffector simply returns it.
/// </summary>
public class EffectCallback {
    public IAbilityEffector effector;
    public IAbilityEffector MainEffector => effector;

    public EffectCallback(IAbilityEffector _effector) {
        this.effector = _effector;
    }
}

/// <summary>
/// The constructor leaves effectPos and effectUnitTargets null, so callers set them when needed.
/// </summary>
public class OnceEffectCallback : IBlackboard {

    public List<IAbilityEffector> effectors;
    public Vector2Int? effectPos;
    public List<UnitBase> effectUnitTargets;

    public OnceEffectCallback(IAbilityEffector _effector) {
        this.effectors = new List<IAbilityEffector>() {
            _effector
        };
    }

    public void AddSubEffector(IAbilityEffector _effector) {
        this.effectors.Add(_effector);
    }

    /// <summary>
    /// Gives the config of the last GodAbility in the list, or null if the list has none.
    /// </summary>
    public Config_GodAbility GodAbility {
        get {
            for (int i = this.effectors.Count - 1; i >= 0 ; i--) {
                var v = this.effectors[i];
                if (v is GodAbility godAbility) {
                    return godAbility.config;
                }
            }

            return null;
        }
    }
    /// <summary>
    /// Gives the position of the latest effector whose Pos is not null.
    /// </summary>
    public Vector2Int? TriggerPos {
        get {
            for (int i = effectors.Count - 1; i >= 0; i--) {
                var v = effectors[i];
                if (v.Pos != null) {
                    return v.Pos;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Maps grid x and y to world x and z on the ground plane, so (3, 5) becomes (3, 0, 5).
    /// </summary>
    public Vector3? TriggerViewPos {
        get {
            if (TriggerPos != null) {
                return new Vector3(TriggerPos.Value.x, 0, TriggerPos.Value.y);
            }

            return null;
        }
    }

    public Vector3? EffectViewPos {
        get {
            if (effectPos != null) {
                return new Vector3(effectPos.Value.x, 0, effectPos.Value.y);
            }

            return null;
        }
    }

    /// <summary>
    /// Gives index 0, which is the effector passed to the constructor.
    /// </summary>
    public IAbilityEffector MainEffector {
        get {
            return effectors.FirstOrDefault();
        }
    }

    /// <summary>
    /// Starts from an empty ValueModifier and adds each non-null range modifier, so every effector
    /// contributes.
    /// </summary>
    public ValueModifier GetRangeModifier() {
        ValueModifier valueModifier = new ValueModifier();
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i].GetRangeModifier();
            if (v != null) {
                valueModifier += v;
            }
        }

        return valueModifier;
    }

    /// <summary>
    /// Gives the first non-null faith found when searching from the end.
    /// </summary>
    public Config_Faith GetFaith() {
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i].GetFaith();
            if (v != null) {
                return v;
            }
        }

        return null;
    }

    /// <summary>
    /// Consults only the last effector and does no fallback search. The constructor always puts one
    /// element in the list, so Last has something to return.
    /// </summary>
    public float GetDurationRatio() {
        return effectors.Last().GetDurationRatio();
    }

    public ValueModifier GetDamageModifier(UnitBase _unit) {
        ValueModifier valueModifier = new ValueModifier();
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i].GetDamageModifier(_unit);
            if (v != null) {
                valueModifier += v;
            }
        }

        return valueModifier;
    }

    /// <summary>
    /// Gives the latest effector that also implements IDamageProvider.
    /// </summary>
    public IDamageProvider DamageProvider {
        get {
            for (int i = effectors.Count - 1; i >= 0; i--) {
                var v = effectors[i];
                if (v is IDamageProvider damageProvider) {
                    return damageProvider;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Raises the unit event and the level event for every GodAbility in the list, newest first.
    /// </summary>
    public void BeforeEffect(UnitBase _unit) {
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i];
            if (v is GodAbility godAbility) {
                _unit.unitLinker.Invoke(UnitEventType.BeforeEffectByGodAbility, godAbility.config);
                Level.I.LevelLinker.OnUnitEffectBeforeyGodAbility?.Invoke(_unit, godAbility.config);
            }
        }
    }

    /// <summary>
    /// Unlike BeforeEffect, this also raises events for NaturalDisaster entries.
    /// </summary>
    public void OnSpawn(UnitBase _unit) {
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i];
            if (v is GodAbility godAbility) {
                _unit.unitLinker.Invoke(UnitEventType.SpawnFromGodAbility, godAbility.config);
                Level.I.LevelLinker.OnUnitSpawnByGodAbility?.Invoke(_unit, godAbility.config);
            }
            else if (v is NaturalDisaster naturalDisaster) {
                _unit.unitLinker.Invoke(UnitEventType.SpawnFromNaturalDisaster, naturalDisaster.config);
                Level.I.LevelLinker.OnUnitSpawnByNaturalDisaster?.Invoke(_unit, naturalDisaster.config);
            }
        }
    }

    /// <summary>
    /// Raises only the unit-level event, and only for GodAbility entries.
    /// </summary>
    public void AfterSpawn(UnitBase _unit) {
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i];
            if (v is GodAbility godAbility) {
                _unit.unitLinker.Invoke(UnitEventType.AfterSpawnFromGodAbility, godAbility.config);
            }
        }
    }

    /// <summary>
    /// Artifacts fire only their own callback. God abilities fire their callback and a unit event,
    /// and no level event is raised here.
    /// </summary>
    public void OnEffect(UnitBase _unit) {
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i];
            if (v is Artifact artifact) {
                artifact.OnEffect?.Invoke();
            }
            else if (v is GodAbility godAbility) {
                godAbility.OnEffect?.Invoke();
                _unit.unitLinker.Invoke(UnitEventType.EffectByGodAbility, godAbility.config);
            }
        }
    }

    /// <summary>
    /// The GodAbility payload is a tuple of the config and the key. The NaturalDisaster payload
    /// carries the disaster object itself rather than its config, and no level event is raised for
    /// it.
    /// </summary>
    public void OnEffectKey(UnitBase _unit, string _key) {
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i];
            if (v is GodAbility godAbility) {
                _unit.unitLinker.Invoke(UnitEventType.EffectByGodAbilityWithKey, (godAbility.config, _key));
                Level.I.LevelLinker.OnUnitEffectKeyByGodAbility?.Invoke(_unit, godAbility.config, _key);
            }
            else if (v is NaturalDisaster naturalDisaster) {
                _unit.unitLinker.Invoke(UnitEventType.EffectByNaturalDisasterWithKey, (naturalDisaster, _key));
            }
        }
    }

    /// <summary>
    /// Searches from the end and returns the first non-null value from an effector that is also an
    /// IBlackboard, or null if none gives one.
    /// </summary>
    float? IBlackboard.GetInitialValue_Float(string _key) {
        float? value = null;
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i];
            if (v is IBlackboard blackboard) {
                value = blackboard.GetInitialValue_Float(_key);
                if (value != null) {
                    return value;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Sums the modifiers from every IBlackboard effector, unlike the first-found lookup of the
    /// initial value.
    /// </summary>
    ValueModifier IBlackboard.GetModifier(string _key) {
        ValueModifier valueModifier = new ValueModifier();
        
        for (int i = effectors.Count - 1; i >= 0 ; i--) {
            var v = effectors[i];
            if (v is IBlackboard blackboard) {
                valueModifier += blackboard.GetModifier(_key);
            }
        }
        
        return valueModifier;
    }
}
