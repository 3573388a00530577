/*
 * Records gameplay steps as data objects that can be run later or saved and restored. Each Create*
 * factory sets type plus the fields that step needs, and every other field keeps its default.
 * Invoke switches on type and calls into units, buildings, map points, abilities and controllers.
 * Serialize flattens references into integer IDs, config strings and coordinate data in the nested
 * protobuf Data class. Deserialize looks those back up through UnitControl, Map, PlayerControl,
 * SocietyControl and the other controllers, so it must run after the world they describe is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameModules.SoundModule;
using ProtoBuf;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// One deferred gameplay step: a tagged union where type decides which fields are set and which
/// Invoke branch reads them. Instances come only from the Create* factories or Deserialize, so each
/// type always gets the fields its branch expects.
/// </summary>
public class InvokeAction
{
    /// <summary>
    /// Decides which switch case Invoke runs and is stored as Data tag 1. A value with no case in
    /// the switch makes Invoke do nothing.
    /// </summary>
    public InvokeActionType type;

    /// <summary>
    /// Acting unit for Attack, SkillFX and SkillEffect. It is saved as its ID, with 0 when absent.
    /// </summary>
    public UnitBase source;

    /// <summary>
    /// Receivers for Attack, SkillFX and SkillEffect. Attack and SkillEffect loop over it with no
    /// check on the list itself, so those two types need a non-null list. SkillFX accepts null.
    /// </summary>
    public List<UnitBase> targets;

    /// <summary>
    /// Damage amount for Attack. Every non-null target receives this same value.
    /// </summary>
    public float damage;

    /// <summary>
    /// Acting unit for the unlock steps, GetResources, the effect steps, RitualEffect and AddForce.
    /// </summary>
    public UnitBase unit;

    /// <summary>
    /// Target of BuildBuilding. On load it is restored by casting the looked-up unit, so an ID that
    /// now maps to another kind of unit comes back as null and the step is skipped.
    /// </summary>
    public Building building;

    /// <summary>
    /// Read by ExecutePersonalBehavior and TryBreakthrough, both of which call into it without a
    /// null check.
    /// </summary>
    public Human human;

    /// <summary>
    /// Callback for View. Data has no field for it, so after a save round trip it is null and View
    /// does nothing.
    /// </summary>
    public Action action;

    /// <summary>
    /// Nullable position, where null means no position. ActiveAbilityEffect and
    /// NaturalDisasterEffect read Value, while the other effect steps pass it on as nullable.
    /// </summary>
    public Vector2Int? pos;

    /// <summary>
    /// Single map point, saved as its coordinates and restored through Map.I.GetMapPoint.
    /// </summary>
    public MapPoint cell;

    /// <summary>
    /// Shared by ActiveAbilityEffect and GodAbilityEffect. It is saved by id and restored from
    /// PlayerControl's god ability dictionary, where an unknown id gives null.
    /// </summary>
    public GodAbility ability;

    /// <summary>
    /// Units for ActiveAbilityEffect. Null entries are dropped both when saving and when invoking.
    /// </summary>
    public List<UnitBase> abilityUnits;

    /// <summary>
    /// Map points for BuildPoint and ActiveAbilityEffect. BuildPoint reads each entry with no null
    /// checks, so it needs a non-null list without null points.
    /// </summary>
    public List<MapPoint> cells;

    /// <summary>
    /// Effect range for ActiveAbilityEffect, reused as the range argument by NaturalDisasterEffect.
    /// </summary>
    public float abilityEffectRange;

    /// <summary>
    /// Society passed to the ability, effect and pagan event steps and credited by GetResources. It
    /// is saved by id, with 0 when absent.
    /// </summary>
    public Society society;

    /// <summary>
    /// Amounts credited by GetResources. Each key is saved as its serialized config string and
    /// restored through Deserialize&lt;Config_Resource&gt;.
    /// </summary>
    public List<SerializableKeyValue<Config_Resource, int>> resources;

    /// <summary>
    /// Disaster run by NaturalDisasterEffect, saved by id.
    /// </summary>
    public NaturalDisaster naturalDisaster;

    /// <summary>
    /// Selects which effect to trigger. It is passed unchanged to TriggerEffect or TriggerEvent.
    /// </summary>
    public int effectIndex;

    /// <summary>
    /// Passed through as the times argument of the effect calls. The pagan ability factory defaults
    /// it to 1.
    /// </summary>
    public float effectTimes;

    /// <summary>
    /// Receiver of SimulateAbilityEffect. It is saved by id and restored through AbilityControl.
    /// </summary>
    public SimulateAbility simulateAbility;

    /// <summary>
    /// Receiver of ArtifactEffect. It is saved by id and restored through PlayerControl.
    /// </summary>
    public Artifact artifact;
    
    /// <summary>
    /// Receiver of PaganAbilityEffect. It is saved by id and restored through PaganInvadeControl.
    /// </summary>
    public PaganAbility paganAbility;
    /// <summary>
    /// Shared float argument, read as the work speed by BuildBuilding and BuildPoint.
    /// </summary>
    public float floatValue;
    
    /// <summary>
    /// Config for SkillFX and SkillEffect, saved as a string. Both branches read its fields without
    /// checking it for null.
    /// </summary>
    public Config_Skill skill;
    
    /// <summary>
    /// Event config handed to PaganInvadeControl by PaganEventEffect.
    /// </summary>
    public Config_PaganEvent paganEvent;
    
    /// <summary>
    /// Ritual for RitualEffect. A null ritual or unit skips the step.
    /// </summary>
    public Ritual ritual;
    /// <summary>
    /// Faith passed with pagan events. That step takes it in place of effectTimes.
    /// </summary>
    public Config_Faith faith;
    /// <summary>
    /// Force vector, used only by AddForce.
    /// </summary>
    public Vector2 v2;

    /// <summary>
    /// Private, so instances can only come from the factories below or from Deserialize.
    /// </summary>
    private InvokeAction()
    {
    }

    /// <summary>
    /// The targets list is stored by reference, so changes the caller makes to it before the step
    /// runs are seen by Invoke.
    /// </summary>
    public static InvokeAction CreateAttackAction(UnitBase _source, List<UnitBase> _targets, float _damage)
    {
        return new InvokeAction
        {
            type = InvokeActionType.Attack,
            source = _source,
            targets = _targets,
            damage = _damage
        };
    }

    /// <summary>
    /// Pair this with an earlier increment of the unit's busy counter. Running the step decrements
    /// it once.
    /// </summary>
    public static InvokeAction CreateUnlockBusyKeyAction(UnitBase _unit)
    {
        return new InvokeAction
        {
            type = InvokeActionType.UnlockBusyKey,
            unit = _unit
        };
    }

    /// <summary>
    /// Pair this with an earlier increment of the unit's stop-movement counter. Running the step
    /// decrements it once.
    /// </summary>
    public static InvokeAction CreateUnlockStopMovementKeyAction(UnitBase _unit)
    {
        return new InvokeAction
        {
            type = InvokeActionType.UnlockStopMovementKey,
            unit = _unit
        };
    }

    /// <summary>
    /// The work speed goes into the shared floatValue field, which is saved as Data tag 24.
    /// </summary>
    public static InvokeAction CreateBuildBuildingAction(Building _building, float _workSpeed)
    {
        return new InvokeAction
        {
            type = InvokeActionType.BuildBuilding,
            building = _building,
            floatValue = _workSpeed
        };
    }

    /// <summary>
    /// Each listed cell later gets road and plain work at this speed, whichever it still needs.
    /// </summary>
    public static InvokeAction CreateBuildPointAction(List<MapPoint> _cells, float _workSpeed)
    {
        return new InvokeAction
        {
            type = InvokeActionType.BuildPoint,
            cells = _cells,
            floatValue = _workSpeed
        };
    }

    /// <summary>
    /// The callback lives only in memory and does not survive Serialize and Deserialize.
    /// </summary>
    public static InvokeAction CreateViewAction(Action _action)
    {
        return new InvokeAction
        {
            type = InvokeActionType.View,
            action = _action
        };
    }

    /// <summary>
    /// On Invoke this completes the human's current personal behavior.
    /// </summary>
    public static InvokeAction CreateExecutePersonalBehaviorAction(Human _human)
    {
        return new InvokeAction
        {
            type = InvokeActionType.ExecutePersonalBehavior,
            human = _human
        };
    }

    /// <summary>
    /// Units and cells are stored as given. Null units are removed only when Invoke runs.
    /// </summary>
    public static InvokeAction CreateAbilityAction(GodAbility _ability, Vector2Int? _pos, List<UnitBase> _abilityUnits, List<MapPoint> _abilityCells, Society _abilitySociety,
        float _abilityEffectRange)
    {
        return new InvokeAction
        {
            type = InvokeActionType.ActiveAbilityEffect,
            ability = _ability,
            pos = _pos,
            abilityUnits = _abilityUnits,
            cells = _abilityCells,
            society = _abilitySociety,
            abilityEffectRange = _abilityEffectRange
        };
    }

    /// <summary>
    /// The unit is required at run time because it supplies the point the resource gain is shown
    /// from.
    /// </summary>
    public static InvokeAction CreateGetResourcesAction(Society _society, UnitBase _unit, List<SerializableKeyValue<Config_Resource, int>> _resources)
    {
        return new InvokeAction
        {
            type = InvokeActionType.GetResources,
            society = _society,
            unit = _unit,
            resources = _resources
        };
    }

    /// <summary>
    /// The non-nullable position is wrapped into the nullable pos field, which Invoke reads through
    /// Value.
    /// </summary>
    public static InvokeAction CreateNaturalDisasterEffectAction(NaturalDisaster _natureDisater, int _index, float _range, float _times, Vector2Int _pos)
    {
        return new InvokeAction
        {
            type = InvokeActionType.NaturalDisasterEffect,
            naturalDisaster = _natureDisater,
            effectIndex = _index,
            abilityEffectRange = _range,
            effectTimes = _times,
            pos = _pos
        };
    }

    /// <summary>
    /// Same field layout as the artifact, god and pagan ability effect factories. Only the effect
    /// owner and type differ.
    /// </summary>
    public static InvokeAction CreateSimulateAbilityEffectAction(SimulateAbility _simulateAbility, int _index, UnitBase _unit, Vector2Int? _pos, Society _society,
        float _times)
    {
        return new InvokeAction
        {
            type = InvokeActionType.SimulateAbilityEffect,
            simulateAbility = _simulateAbility,
            effectIndex = _index,
            unit = _unit,
            pos = _pos,
            society = _society,
            effectTimes = _times
        };
    }

    public static InvokeAction CreateArtifactEffectAction(Artifact _artifact, int _index, UnitBase _unit, Vector2Int? _pos, Society _society, float _times)
    {
        return new InvokeAction
        {
            type = InvokeActionType.ArtifactEffect,
            artifact = _artifact,
            effectIndex = _index,
            unit = _unit,
            pos = _pos,
            society = _society,
            effectTimes = _times
        };
    }

    public static InvokeAction CreateGodAbilityEffectAction(GodAbility _godAbility, int _index, UnitBase _unit, Vector2Int? _pos, Society _society, float _times)
    {
        return new InvokeAction
        {
            type = InvokeActionType.GodAbilityEffect,
            ability = _godAbility,
            effectIndex = _index,
            unit = _unit,
            pos = _pos,
            society = _society,
            effectTimes = _times
        };
    }

    /// <summary>
    /// Only the effect owner, index and unit are required. Position and society default to null and
    /// times to 1.
    /// </summary>
    public static InvokeAction CreatePaganAbilityEffectAction(PaganAbility _paganAbility, int _index, UnitBase _unit, Vector2Int? _pos = null, Society _society = null, float _times = 1f)
    {
        return new InvokeAction
        {
            type = InvokeActionType.PaganAbilityEffect,
            paganAbility = _paganAbility,
            effectIndex = _index,
            unit = _unit,
            pos = _pos,
            society = _society,
            effectTimes = _times
        };
    }

    /// <summary>
    /// Unlike the other effect factories, this one stores a faith and leaves effectTimes at 0.
    /// </summary>
    public static InvokeAction CreatePaganEventEffectAction(Config_PaganEvent _paganEvent, int _index, UnitBase _unit, Vector2Int? _pos, Society _society, Config_Faith _faith)
    {
        return new InvokeAction
        {
            type = InvokeActionType.PaganEventEffect,
            paganEvent = _paganEvent,
            effectIndex = _index,
            unit = _unit,
            pos = _pos,
            society = _society,
            faith = _faith
        };
    }

    /// <summary>
    /// Same fields as SkillEffect. The type alone decides whether Invoke plays visuals and sounds
    /// or applies effect entries.
    /// </summary>
    public static InvokeAction CreateSkillFXAction(Config_Skill _skill, UnitBase _source, List<UnitBase> _targets)
    {
        return new InvokeAction
        {
            type = InvokeActionType.SkillFX,
            skill = _skill,
            source = _source,
            targets = _targets
        };
    }
    
    public static InvokeAction CreateSkillEffectAction(Config_Skill _skill, UnitBase _source, List<UnitBase> _targets)
    {
        return new InvokeAction
        {
            type = InvokeActionType.SkillEffect,
            skill = _skill,
            source = _source,
            targets = _targets
        };
    }

    /// <summary>
    /// No position or society is stored. Invoke passes only the index, unit and times to the
    /// ritual.
    /// </summary>
    public static InvokeAction CreateRitualEffectAction(Ritual _ritual, int _index, UnitBase _unit, float _times)
    {
        return new InvokeAction
        {
            type = InvokeActionType.RitualEffect,
            ritual = _ritual,
            effectIndex = _index,
            unit = _unit,
            effectTimes = _times
        };
    }

    public static InvokeAction CreateTryBreakthroughAction(Human _human)
    {
        return new InvokeAction
        {
            type = InvokeActionType.TryBreakthrough,
            human = _human
        };
    }

    /// <summary>
    /// The force goes into v2, the only field that uses it.
    /// </summary>
    public static InvokeAction CreateAddForceAction(UnitBase _unit, Vector2 _force)
    {
        return new InvokeAction()
        {
            type = InvokeActionType.AddForce,
            unit = _unit,
            v2 = _force
        };
    }

    /// <summary>
    /// Runs the recorded step. Branches that dereference without a null check
    /// (ExecutePersonalBehavior, ActiveAbilityEffect, NaturalDisasterEffect, the ability and
    /// artifact effects, TryBreakthrough, AddForce) depend on their references still resolving,
    /// which matters after Deserialize, where unknown IDs come back as null.
    /// </summary>
    public void Invoke()
    {
        // Cases return or break with nothing after the switch, so the return in Attack ends the
        // call the same way a break would.
        switch (type)
        {
            case InvokeActionType.View:
                action?.Invoke();
                break;
            case InvokeActionType.Attack:
            {
                // A source that died before the queued attack ran deals no damage and shows no FX.
                if (source == null || source.LifeStatus != LifeStatus.Alive)
                {
                    return;
                }

                AttackBehaviorData attackBehaviorData = source.unitLinker.AttackBehaviorData;
                if (attackBehaviorData.aoe && source.unitLinker.unitViewHandler.unitView != null && attackBehaviorData.triggerFX != null)
                {
                    // Mirrors the horizontal FX offset when the view is flipped: an offset of
                    // (0.5, 0.2) lands at x -0.5 for a flipped unit, with the depth offset
                    // unchanged.
                    Vector3 triggerPos = source.ViewPos + new Vector3(
                        attackBehaviorData.fxOffset.x * (source.unitLinker.unitViewHandler.unitView.isFlipX ? -1 : 1), 0, attackBehaviorData.fxOffset.y);
                    // The pooled FX is placed and sized in its OnEnable callback, which captures
                    // triggerPos and the attack data computed above.
                    ObjectPoolManager.Instance.Get<ManualFX>(attackBehaviorData.triggerFX).OnEnable((ManualFX a) =>
                    {
                        a.transform.position = triggerPos;
                        a.SetSize(attackBehaviorData.aoeRange);
                    });
                }

                // Damage is applied after the FX is requested. Each non-null target takes the same
                // amount.
                foreach (UnitBase target in targets)
                {
                    if (target != null)
                    {
                        // The last argument is the direction from attacker to target, measured
                        // between pivot positions.
                        DamageControl.Damage(source, target, damage, DamageSourceType.Fight, target.PivotPos - source.PivotPos);
                    }
                }
                
                break;
            }
            case InvokeActionType.UnlockBusyKey:
                if (unit != null)
                {
                    // Releases one hold taken earlier on the move handler. Each queued unlock
                    // should match exactly one increment, or the counter drifts.
                    unit.unitLinker.moveBehaviorHandler.busyCounter--;
                }

                break;
            case InvokeActionType.UnlockStopMovementKey:
                if (unit != null)
                {
                    // Releases one stop-movement hold, the counterpart of UnlockBusyKey for the
                    // stop-movement counter.
                    unit.unitLinker.moveBehaviorHandler.isStopMovementCounter--;
                }

                break;
            case InvokeActionType.BuildBuilding:
                if (building != null)
                {
                    building.Build(floatValue);
                }

                break;
            case InvokeActionType.BuildPoint:
                foreach (MapPoint cell in cells)
                {
                    // The road and plain checks are independent, so one cell can receive both
                    // kinds of work in the same step.
                    if (cell.NeedBuildRoad)
                    {
                        cell.BuildRoad(floatValue);
                    }

                    if (cell.NeedBuildPlain)
                    {
                        cell.BuildPlain(floatValue);
                    }
                }

                break;
            case InvokeActionType.ExecutePersonalBehavior:
                // A human that failed to resolve on load throws here.
                human.personalBehaviorHanlder.CompleteExecuteBehavior();
                break;
            case InvokeActionType.ActiveAbilityEffect:
                // Nulls are dropped because units may have been removed or not found on load; pos
                // must be set here, since Value throws on null.
                ability.ActiveEffect(pos.Value, abilityUnits?.Where((a) => { return a != null; }).ToList(), cells, society, abilityEffectRange);
                break;
            case InvokeActionType.GetResources:
                if (society != null && unit != null)
                {
                    // The unit only supplies the on-screen point the gain comes from; without a
                    // unit the gain is skipped.
                    society.GetResources(resources, unit.unitLinker.GetCenterViewPos());
                }
                break;
            case InvokeActionType.NaturalDisasterEffect:
                // Disasters always carry a position, as their factory takes a non-nullable
                // Vector2Int.
                naturalDisaster.TriggerEffect(effectIndex, abilityEffectRange, effectTimes, pos.Value);
                break;
            case InvokeActionType.SimulateAbilityEffect:
                // Unlike the two branches above, this one and the ones below pass pos as nullable,
                // so a missing position is left to the effect owner.
                simulateAbility.TriggerEffect(effectIndex, unit, pos, society, effectTimes);
                break;
            case InvokeActionType.ArtifactEffect:
                artifact.TriggerEffect(effectIndex, unit, pos, society, effectTimes);
                break;
            case InvokeActionType.GodAbilityEffect:
                ability.TriggerEffect(effectIndex, unit, pos, society, effectTimes);
                break;
            case InvokeActionType.PaganAbilityEffect:
                paganAbility.TriggerEffect(effectIndex, unit, pos, society, effectTimes);
                break;
            case InvokeActionType.SkillFX:
            {
                // A missing source skips only its own FX and sound. Target FX and sounds still
                // play.
                if (source != null)
                {
                    // Each FX and sound entry on the skill is optional, and a null one is skipped
                    // independently.
                    if (skill.triggerFX != null)
                    {
                        ObjectPoolManager.Instance.Get<ManualFX>(skill.triggerFX).OnEnable((ManualFX a) => {
                            a.transform.position = source.ViewPos;
                            a.SetSize(skill.fxRange);
                        });
                    }

                    if (skill.triggerSound != null)
                    {
                        SoundManager.Instance.PlaySoundEffect(skill.triggerSound).OnEnable((SoundSource a) => {
                            a.transform.position = source.ViewPos;
                        });
                    }
                }

                if (targets != null)
                {
                    // A null entry in targets is skipped, as in the Attack and
                    // SkillEffect branches.
                    foreach (UnitBase target in targets)
                    {
                        if (target == null)
                        {
                            continue;
                        }

                        // Per-target FX uses the same fxRange as the source FX.
                        if (skill.triggerFXToTarget != null)
                        {
                            ObjectPoolManager.Instance.Get<ManualFX>(skill.triggerFXToTarget).OnEnable((ManualFX a) => {
                                a.transform.position = target.ViewPos;
                                a.SetSize(skill.fxRange);
                            });
                        }

                        if (skill.triggerSoundToTarget != null)
                        {
                            SoundManager.Instance.PlaySoundEffect(skill.triggerSoundToTarget).OnEnable((SoundSource a) => {
                                a.transform.position = target.ViewPos;
                            });
                        }
                    }
                }
                
                break;
            }
            case InvokeActionType.SkillEffect:
            {
                if (source != null)
                {
                    // The source is passed both as the receiver and as the origin of its own
                    // self-effects.
                    AbilityControl.I.TriggerEffect(skill.effectToSourceEntries.Entries, source, null, null, source);
                }

                // Unlike SkillFX, this loop needs targets to be non-null.
                foreach (UnitBase target in targets)
                {
                    if (target != null)
                    {
                        // Target effects still run when source is null, in which case the origin
                        // argument is null.
                        AbilityControl.I.TriggerEffect(skill.effectToTargetEntries.Entries, target, null, null, source);
                    }
                }
                break;
            }
            case InvokeActionType.PaganEventEffect:
                // Index, unit, position, society and faith go through to the controller unchanged.
                // No null checks are made here.
                PaganInvadeControl.I.TriggerEvent(paganEvent, effectIndex, unit, pos, society, faith);
                break;
            case InvokeActionType.RitualEffect:
                // Both the ritual and the unit must resolve, or the effect is skipped.
                if (ritual != null && unit != null)
                {
                    ritual.TriggerEffect(effectIndex, unit, effectTimes);
                }
                break;
            case InvokeActionType.TryBreakthrough:
                // The breakthrough attempt is routed through the human's behavior handler.
                human.unitLinker.humanBehaviorHandler.TryBreakthrough();
                break;
            case InvokeActionType.AddForce:
                // The stored force is applied to the unit through its move behavior handler.
                unit.unitLinker.moveBehaviorHandler.AddForce(v2);
                break;
        }
    }

    /// <summary>
    /// Flattens object references into IDs, config keys and coordinates so the action can be
    /// stored. A missing reference becomes ID 0, and null units are dropped from the lists, so list
    /// indices may shift after a round trip.
    /// </summary>
    public Data Serialize()
    {
        // For example, targets [unit 7, null, unit 9] serialize as [7, 9]. Cells keep every entry
        // and read each point's pos, so cells must not hold null. Scalar fields are copied as they
        // are.
        return new Data
        {
            type = type,
            source = source?.ID ?? 0,
            targets = targets?.Where((a) => { return a != null; }).Select((a) => { return a.ID; }).ToList(),
            damage = damage,
            unit = unit?.ID ?? 0,
            building = building?.unitHandler?.id ?? 0,
            human = human?.unitHandler?.id ?? 0,
            pos = pos == null ? null : pos.Value.Serialize(),
            cell = cell == null ? null : cell.pos.Serialize(),
            ability = ability?.id ?? 0,
            abilityUnits = abilityUnits?.Where((a) => { return a != null; }).Select((a) => { return a.ID; }).ToList(),
            cells = cells?.Select((a) => { return a.pos.Serialize(); }).ToList(),
            society = society?.id ?? 0,
            abilityEffectRange = abilityEffectRange,
            resources = resources?.Select((a) => { return new SerializableKeyValue<string, int>(a.key.Serialize(), a.value); }).ToList(),
            naturalDisaster = naturalDisaster?.id ?? 0,
            effectIndex = effectIndex,
            effectTimes = effectTimes,
            simulateAbility = simulateAbility?.id ?? 0,
            artifact = artifact?.id ?? 0,
            paganAbility = paganAbility?.id ?? 0,
            floatValue = floatValue,
            skill = skill?.Serialize(),
            paganEvent = paganEvent?.Serialize(),
            faith = faith?.Serialize(),
            ritual = ritual?.unitHandler?.id ?? 0,
            v2 = v2.Serialize(),
        };
    }
    
    /// <summary>
    /// protobuf contract. Tag numbers identify fields in saved data, so existing tags must keep
    /// their meaning. New fields need unused numbers, and 22 is currently unused.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// Stored as the enum's numeric value, so existing InvokeActionType members must keep their
        /// values for saved data to decode.
        /// </summary>
        [ProtoMember(1)]
        public InvokeActionType type;

        /// <summary>
        /// Holds 0 when there is no source, and Deserialize passes 0 to IdToUnit like any other id.
        /// </summary>
        [ProtoMember(2)]
        public int source;

        /// <summary>
        /// Holds only the IDs of non-null targets.
        /// </summary>
        [ProtoMember(3)]
        public ListData<int> targets;

        [ProtoMember(4)]
        public float damage;

        [ProtoMember(5)]
        public int unit;

        [ProtoMember(6)]
        public int building;

        [ProtoMember(7)]
        public int human;

        /// <summary>
        /// Null when the action had no position, and Deserialize keeps that null.
        /// </summary>
        [ProtoMember(8)]
        public Vector2IntExtend.Data pos;

        [ProtoMember(9)]
        public Vector2IntExtend.Data cell;

        [ProtoMember(10)]
        public int ability;

        [ProtoMember(11)]
        public ListData<int> abilityUnits;

        [ProtoMember(12)]
        public ListData<Vector2IntExtend.Data> cells;

        [ProtoMember(13)]
        public int society;

        [ProtoMember(14)]
        public float abilityEffectRange;

        /// <summary>
        /// Each key holds a resource config's serialized string, paired with its amount.
        /// </summary>
        [ProtoMember(15)]
        public ListData<SerializableKeyValue<string, int>> resources;

        [ProtoMember(16)]
        public int naturalDisaster;

        [ProtoMember(17)]
        public int effectIndex;

        [ProtoMember(18)]
        public float effectTimes;

        [ProtoMember(19)]
        public int simulateAbility;

        [ProtoMember(20)]
        public int artifact;
        
        /// <summary>
        /// Ritual is stored by its unit-handler id and resolved back through the unit lookup.
        /// </summary>
        [ProtoMember(21)]
        public int ritual;
        
        /// <summary>
        /// Tag 23 follows directly after 21, so tag 22 appears nowhere in this contract.
        /// </summary>
        [ProtoMember(23)]
        public int paganAbility;
        
        [ProtoMember(24)]
        public float floatValue;
        
        /// <summary>
        /// Serialized config key of the skill, restored through Deserialize&lt;Config_Skill&gt;.
        /// </summary>
        [ProtoMember(25)]
        public string skill;
        
        [ProtoMember(26)]
        public string paganEvent;
        
        [ProtoMember(27)]
        public string faith;
        
        /// <summary>
        /// Always written because Vector2 is a value type. Only AddForce sets it, so every other
        /// type stores zero.
        /// </summary>
        [ProtoMember(28)]
        public Vector2Extend.Data v2;

        /// <summary>
        /// Public parameterless constructor, so protobuf-net can create instances while decoding.
        /// </summary>
        public Data()
        {
        }
    }

    /// <summary>
    /// Rebuilds live references through the current controllers and map, so units, societies and
    /// abilities must already be loaded. IDs that no longer resolve yield null references instead
    /// of throwing here.
    /// </summary>
    public static InvokeAction Deserialize(Data data)
    {
        // For example, a saved building id that now belongs to a non-building unit becomes null
        // through the as cast, and BuildBuilding then skips it. Lists stay null when the saved
        // wrapper's Value is null.
        return new InvokeAction
        {
            type = data.type,
            source = UnitControl.I.IdToUnit(data.source),
            targets = data.targets.Value?.Select((a) => { return UnitControl.I.IdToUnit(a); }).ToList(),
            damage = data.damage,
            unit = UnitControl.I.IdToUnit(data.unit),
            building = UnitControl.I.IdToUnit(data.building) as Building,
            human = UnitControl.I.IdToUnit(data.human) as Human,
            pos = (data.pos == null ? null : new Vector2Int?(Vector2IntExtend.Deserialize(data.pos))),
            cell = data.cell != null ? Map.I.GetMapPoint(Vector2IntExtend.Deserialize(data.cell)) : null,
            ability = PlayerControl.I.godAbilitiyDict.GetValueOrDefault(data.ability),
            abilityUnits = data.abilityUnits.Value?.Select((a) => { return UnitControl.I.IdToUnit(a); }).ToList(),
            cells = data.cells.Value?.Select((a) => { return Map.I.GetMapPoint(Vector2IntExtend.Deserialize(a)); }).ToList(),
            society = SocietyControl.IdToSociety(data.society),
            abilityEffectRange = data.abilityEffectRange,
            resources = data.resources.Value?.Select((a) => { return new SerializableKeyValue<Config_Resource, int>(a.key.Deserialize<Config_Resource>(), a.value); }).ToList(),
            naturalDisaster = NaturalDisasterControl.I.IdToNaturalDisaster(data.naturalDisaster),
            effectIndex = data.effectIndex,
            effectTimes = data.effectTimes,
            simulateAbility = AbilityControl.I.IdToSimulateAbility(data.simulateAbility),
            artifact = PlayerControl.I.IdToArtifact(data.artifact),
            paganAbility = PaganInvadeControl.I.IdToPaganAbility(data.paganAbility),
            floatValue = data.floatValue,
            skill = data.skill.Deserialize<Config_Skill>(),
            paganEvent = data.paganEvent.Deserialize<Config_PaganEvent>(),
            faith = data.faith.Deserialize<Config_Faith>(),
            ritual = UnitControl.I.IdToUnit(data.ritual) as Ritual,
            v2 = Vector2Extend.Deserialize(data.v2),
        };
    }
}
