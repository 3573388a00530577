/*
 * Runs a unit's skills as its highest-priority behavior. Each Execute with no active skill tries
 * the unit's basic skills (only a Derivant has them) and then its learned skills, taking the first
 * whose cooldown has passed, whose request checks pass and whose trigger can start. An active
 * skill then resolves by trigger type: untargeted, self, a random unit in range that the holder
 * first walks to, or every matching unit in range. SkillEffect plays the animation, schedules the
 * effect and its visuals by delay, locks movement of holder and targets until the effect lands,
 * and ends the skill, stamping its cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class SkillBehaviorHandler : IUnitBehaviorHandler
{
    public UnitBase holder;
    /// <summary>
    /// Hour of each skill's last use or refused start, keyed by skill config; a skill gets its
    /// entry when first seen, so its cooldown runs from then.
    /// </summary>
    public Dictionary<Config_Skill, float> cdDict = new Dictionary<Config_Skill, float>();

    public Config_Skill currentSkill;
    public UnitBase skillTarget;

    public SkillBehaviorHandler(UnitBase _holder)
    {
        holder = _holder;
        holder.unitLinker.skillBehaviorHandler = this;
        // Leaving the main world drops the active skill and releases its target.
        holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            currentSkill = null;
            SetSkillTarget(null);
        });
    }

    public List<Config_Skill> GetBasicSkills()
    {
        //基础技能
        if (holder is Derivant derivant)
        {
            return derivant.config.skills;
        }

        return null;
    }

    void IUnitBehaviorHandler.Update()
    {
    }

    private bool IsPass(Config_Skill _skill)
    {
        //验证请求
        foreach (var entry in _skill.requestEntriesPackage.Entries)
        {
            // Only RangeUnitCount entries are checked: parameters 0 to 3 are range, unit selector,
            // compare type and value, and the count of matching units around the pivot must
            // satisfy the comparison. Any failing entry rejects the skill; a skill with no entries
            // passes.
            switch (entry.Type)
            {
                case SkillRequestType.RangeUnitCount:
                    if (!Map.I
                        .GetCrossRangeUnits(entry.parameters[1].unitSelector, holder.PivotPos,
                            entry.parameters[0].intValue).Count.CompareTo(entry.parameters[2].CompareType,
                            entry.parameters[3].intValue))
                    {
                        return false;
                    }

                    break;
            }
        }

        return true;
    }

    public bool TryStartSkill(Config_Skill _skill)
    {
        //验证请求
        if (!IsPass(_skill))
        {
            return false;
        }

        var entry = _skill.triggerEntriesPackage.Entry;

        if (entry.Type == SkillTriggerType.RangeRandomUnit)
        {
            //随机单位技能
            var checker = entry.parameters[1].unitChecker;
            // Candidates exclude the holder, units it cannot reach and units that already have a
            // skill source, so a unit is not picked while another skill targets it.
            var units = Map.I.GetCrossRangeUnits(checker, holder.PivotPos, entry.parameters[0].intValue, (a) =>
                a != holder && !holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(a) &&
                a.unitLinker.skillSources.Count <= 0);
            if (units.Count() > 0)
            {
                currentSkill = _skill;
                SetSkillTarget(Level.I.RandomSelect<UnitBase>(holder.PivotPos, units));
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            // Other trigger types start at once with no target.
            currentSkill = _skill;
            return true;
        }
    }

    public void SetSkillTarget(UnitBase _target)
    {
        // Keeps a unit's skillSources in step with the holders currently targeting it.
        if (skillTarget != null)
        {
            skillTarget.unitLinker.skillSources.Remove(holder);
        }

        skillTarget = _target;

        if (skillTarget != null)
        {
            skillTarget.unitLinker.skillSources.Add(holder);
        }
    }

    ExecutePriority IUnitBehaviorHandler.ExecutePriority => ExecutePriority.High;

    private void TryStartSkills(List<Config_Skill> _skills)
    {
        float nowTime = Level.I.hourTime;

        foreach (var skill in _skills)
        {
            if (!cdDict.TryGetValue(skill, out float lastTime))
            {
                //从来没有释放过这个技能
                lastTime = nowTime;
                // A first-seen skill is stamped with now, so it cannot fire until a full cooldown
                // has passed.
                cdDict[skill] = lastTime;
            }

            // The test is strict: with cdHour 2 and a stamp at hour 10, hour 12 still waits and
            // 12.5 starts.
            if (lastTime + skill.cdHour < nowTime)
            {
                //cd完成
                if (TryStartSkill(skill))
                {
                    // Stops at the first skill that starts; a refused one is restamped, so it
                    // waits a full cooldown before it is tried again.
                    break;
                }
                else
                {
                    cdDict[skill] = nowTime;
                }
            }
        }
    }

    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        #region 尝试开始技能

        if (currentSkill == null)
        {
            //基础技能
            var basicSkill = GetBasicSkills();
            if (basicSkill != null)
            {
                TryStartSkills(basicSkill);
            }

            // Learned skills are tried only when no basic skill started.
            if (currentSkill == null)
            {
                //生物学习的技能
                TryStartSkills(holder.unitLinker.skills);
            }
        }

        #endregion

        if (currentSkill != null)
        {
            var entry = currentSkill.triggerEntriesPackage.Entry;

            switch (entry.Type)
            {
                case SkillTriggerType.None:
                    //无对象 
                    SkillEffect(null);

                    break;
                case SkillTriggerType.Self:
                    //自身技能
                    SkillEffect(new List<UnitBase>() {holder});

                    break;
                case SkillTriggerType.RangeRandomUnit:
                    //随机单位技能
                    if (!skillTarget.unitLinker.CheckUnit(entry.parameters[1].unitChecker))
                    {
                        //合法性检测
                        EndSkill(false);
                    }
                    else
                    {
                        // The target is rechecked against the trigger's checker on each call; the
                        // holder walks until within parameters[2] cells, and a Running move leaves
                        // the skill pending for the next Execute.
                        ExecuteStatus status =
                            holder.unitLinker.moveBehaviorHandler.MoveTo(skillTarget,
                                Vector2Int.one * entry.parameters[2].intValue);
                        switch (status)
                        {
                            case ExecuteStatus.Succuss:
                                // On arrival the holder faces the target and is pushed toward it
                                // with strength parameters[3] along the normalized offset.
                                holder.unitLinker.unitViewHandler.FaceTo(skillTarget.ViewPos);
                                holder.unitLinker.moveBehaviorHandler.AddForce(entry.parameters[3].floatValue *
                                                                               (skillTarget.unitLinker
                                                                                    .GetDetailPos() -
                                                                                holder.unitLinker
                                                                                    .GetDetailPos())
                                                                               .normalized);

                                SkillEffect(new List<UnitBase>() {skillTarget});
                                break;

                            case ExecuteStatus.Fail:
                                EndSkill(false);
                                break;
                        }
                    }

                    break;
                case SkillTriggerType.RangeUnits:

                    //范围内单位
                    var checker = entry.parameters[1].unitChecker;
                    // Unlike the random trigger, this uses straight-line range in the selector's
                    // worlds and applies even when no unit matches.
                    var units = Map.I
                        .GetStraightRangeUnits(checker.unitSelector.Worlds, holder.PivotPos, entry.parameters[0].intValue)
                        .Where(a => a != holder && a.unitLinker.CheckUnit(checker) &&
                                    !holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(a)).ToList();
                    SkillEffect(units);
                    break;
            }

            return ExecuteStatus.Running;
        }
        else
        {
            // Fail is returned only when no skill is active or could start.
            return ExecuteStatus.Fail;
        }
    }

    private void SkillEffect(List<UnitBase> _targets)
    {
        //-------------表现------------
        holder.unitLinker.unitViewHandler.TriggerAnimEvent(currentSkill.animEvent);

        //播放特效
        if (currentSkill.animPrefab != null)
        {
            ObjectPoolManager.Instance.Get<Anim>(currentSkill.animPrefab).OnEnable((a) =>
            {
                // 定位特效的位置
                a.transform.position = holder.ViewCenterPos;
            });
        }

        //---------------------------
        
        InvokeActionControl.I.Invoke(currentSkill.fxDelay, InvokeAction.CreateSkillFXAction(currentSkill, holder, _targets));
        // The effect and the movement unlock share currentSkill.delay, so holder and targets stay
        // busy until the effect lands; the visuals follow fxDelay independently.
        InvokeActionControl.I.Invoke(currentSkill.delay,InvokeAction.CreateSkillEffectAction(currentSkill, holder, _targets));
        holder.unitLinker.moveBehaviorHandler.busyCounter++;
        InvokeActionControl.I.Invoke(currentSkill.delay, InvokeAction.CreateUnlockBusyKeyAction(holder));
        if (_targets != null)
        {
            foreach (var t in _targets)
            {
                // Targets without a move handler are not locked.
                if (t.unitLinker.moveBehaviorHandler != null)
                {
                    t.unitLinker.moveBehaviorHandler.busyCounter++;
                    InvokeActionControl.I.Invoke(currentSkill.delay, InvokeAction.CreateUnlockBusyKeyAction(t));
                }
            }
        }

        // The None, Self and RangeUnits triggers therefore finish within one Execute.
        EndSkill(true);
    }

    private void EndSkill(bool _isComplete)
    {
        // Only a completed skill is restamped; a failed one keeps its old stamp and may be retried
        // on the next check.
        if (_isComplete)
        {
            cdDict[currentSkill] = Level.I.hourTime;
        }

        currentSkill = null;
        SetSkillTarget(null);
    }

    //---------------序列化----------------
    [ProtoBuf.ProtoContract]
    public class Data
    {
        /// <summary>
        /// Cooldowns are saved with the skill config's serialized string as key.
        /// </summary>
        [ProtoBuf.ProtoMember(1)] public List<SerializableKeyValue<string, float>> cdDict =
            new List<SerializableKeyValue<string, float>>();

        [ProtoBuf.ProtoMember(2)] public String currentSkill;
        [ProtoBuf.ProtoMember(3)] public int skillTarget;
    }

    public SkillBehaviorHandler.Data Serialize()
    {
        SkillBehaviorHandler.Data data = new SkillBehaviorHandler.Data();
        data.cdDict = cdDict
            .Select((a) => new SerializableKeyValue<string, float>(a.Key.Serialize(), a.Value))
            .ToList();
        data.currentSkill = currentSkill?.Serialize();
        data.skillTarget = skillTarget?.ID ?? 0;

        return data;
    }

    public void Deserialize(SkillBehaviorHandler.Data data)
    {
        // Restoring the target through SetSkillTarget re-adds the holder to that unit's
        // skillSources.
        cdDict = data.cdDict.ToDictionary(a => a.key.Deserialize<Config_Skill>(), a => a.value);
        currentSkill = data.currentSkill.Deserialize<Config_Skill>();
        SetSkillTarget(UnitControl.I.IdToUnit(data.skillTarget));
    }
}
