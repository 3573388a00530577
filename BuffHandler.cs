/*
 * Keeps the list of buffs on one unit and is where they are added, stacked, upgraded, removed,
 * treated, reset and shown. The constructor registers the handler on the holder's unit linker,
 * which the other methods then use for unit selection, immunity, events and view state. Adding a
 * buff raises GetNewBuff, removing one raises BuffEnd, and both then raise BuffChange; views are
 * hidden or shown there only while the holder's view is showing. Serialize and Deserialize convert
 * the list to and from protobuf data.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class BuffHandler
{
    /// <summary>
    /// Protobuf payload holding one serialized entry per buff, in list order.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public List<Buff.Data> buffs = new List<Buff.Data>();
    }

    public UnitBase holder;

    public List<Buff> buffs = new List<Buff>();

    /// <summary>
    /// Sets itself as the linker's buff handler, so code that reads unitLinker.buffHandler on the
    /// holder finds this instance.
    /// </summary>
    public BuffHandler(UnitBase _holder)
    {
        this.holder = _holder;
        this.holder.unitLinker.buffHandler = this;
    }

    /// <summary>
    /// 获取Buff
    /// </summary>
    public Buff GetBuff(Config_Buff _config)
    {
        // Matches by config reference and returns the first match, or null when the unit has no
        // buff with that config.
        return buffs.Find((a) => a.config == _config);
    }

    public void OnAfterDead()
    {
        // Passes false as the natural-end flag, so buffs stripped on death are ended as not
        // natural.
        RemoveBuffs((a) => a.config.isDeadRemove, false);
    }

    /// <summary>
    /// 添加Buff
    /// </summary>
    public void AttachBuff(Buff _buff, int _layer = 1)
    {
        // A zero or negative layer count adds nothing.
        if (_layer <= 0) return;

        //不匹配
        if (!holder.unitLinker.SelectUnit(_buff.config.unitSelector)) return;

        //免疫Buff
        if (holder.unitLinker.immuneBuffs.Contains(_buff.config)) return;

        //叠加自动转级
        Buff buff = buffs.Find((a) => a.config.BaseBuff == _buff.config.BaseBuff);
        // Buffs of one base family stack by level: an existing higher level blocks the new buff, a
        // lower level is removed entirely so the new one is added fresh, and an equal level goes
        // on to the merge rules below.
        if (buff != null)
        {
            if (buff.config.Level > _buff.config.Level) return;
            else if (buff.config.Level < _buff.config.Level)
            {
                RemoveBuff(buff.config);
                buff = null;
            }
        }

        //唤醒资源节点
        if (holder is ResourceNode node)
        {
            UnitControl.I.ActiveResourceNode(node);
        }

        switch (_buff.config.mergeType)
        {
            // The when guards send a buff with no same-family match to the default branch, so a
            // first attach always adds a new entry whatever the merge type.
            case MergeType.UpgradeAndReset when buff != null:
            {
                // Layers are added only while below the maximum, but a capped buff is still reset.
                if (!buff.IsMaxLayer) buff.Layer += _layer;
                buff.Reset();
                break;
            }
            case MergeType.Upgrade when buff != null:
            {
                // Unlike the case above, the existing buff is not reset, and the incoming buff
                // object is not added to the list.
                if (!buff.IsMaxLayer) buff.Layer += _layer;
                break;
            }
            // NotMerge also lands here when an equal-level buff exists, so the list can then hold
            // two buffs with the same config.
            case MergeType.NotMerge:
            default:
            {
                _buff.Setup(holder);
                buffs.Add(_buff);
                // Adds _layer minus one on top of the layer count present after Setup; attaching
                // with _layer 3 adds two layers.
                _buff.Layer += _layer - 1;
                holder.unitLinker.Invoke(UnitEventType.GetNewBuff, _buff);
                holder.unitLinker.BuffChange();
                if (holder.unitLinker.unitViewHandler.IsShowing) _buff.ShowView();
                break;
            }
        }
    }

    /// <summary>
    /// 删除某些Buff
    /// </summary>
    public void RemoveBuffs(Func<Buff, bool> _filter, bool _naturalEnd = false)
    {
        // Removing at i and then decrementing i keeps the loop on the element that slid into
        // position i. A null filter matches every buff, and BuffChange is raised once after the
        // loop even when nothing matched.
        for (int i = 0; i < buffs.Count; i++)
        {
            Buff b = buffs[i];
            if (_filter?.Invoke(b) ?? true)
            {
                if (holder.unitLinker.unitViewHandler.IsShowing)
                    b.HideView();
                buffs.RemoveAt(i);
                i--;
                b.Remove(_naturalEnd);
                holder.unitLinker.Invoke(UnitEventType.BuffEnd, b);
            }
        }
        holder.unitLinker.BuffChange();
    }

    /// <summary>
    /// 移除Buff
    /// </summary>
    public void RemoveBuff(Config_Buff _buff, int _layer = 1000)
    {
        // With the default of 1000 every layer is stripped. Each matching entry loses the given
        // layers and is removed, with its view hidden and BuffEnd raised, once its count reaches
        // zero or below.
        if (_layer <= 0) return;
        for (int i = 0; i < buffs.Count; i++)
        {
            Buff b = buffs[i];
            if (b.config == _buff)
            {
                b.Layer -= _layer;
                if (b.layer <= 0)
                {
                    if (holder.unitLinker.unitViewHandler.IsShowing)
                        b.HideView();
                    b.Remove(false);
                    buffs.RemoveAt(i);
                    i--;
                    holder.unitLinker.Invoke(UnitEventType.BuffEnd, b);
                }
            }
        }
        holder.unitLinker.BuffChange();
    }

    /// <summary>
    /// 治疗Buff
    /// </summary>
    public void TreatBuff(int _layer)
    {
        int l = _layer;
        for (int i = 0; i < buffs.Count; i++)
        {
            Buff b = buffs[i];
            // 可被治疗
            if (b.config.canBeTreat)
            {
                //可被治疗移除的层数
                int minLay = Mathf.Min(l, b.Layer);
                // The layer budget is shared across treatable buffs in list order: with _layer 5
                // and treatable buffs of 3 and 4 layers, the first loses 3 and is removed, leaving
                // 2, the second drops to 2 layers, and the loop stops. Buffs that cannot be
                // treated use none of the budget.
                l -= minLay;
                b.Layer -= minLay;
                if (b.layer <= 0)
                {
                    if (holder.unitLinker.unitViewHandler.IsShowing)
                        b.HideView();
                    b.Remove(false);
                    buffs.RemoveAt(i);
                    i--;
                    holder.unitLinker.Invoke(UnitEventType.BuffEnd, b);
                }
                if (l <= 0) break;
            }
        }
        holder.unitLinker.BuffChange();
    }

    /// <summary>
    /// 重置Buff
    /// </summary>
    public void ResetBuffs(Func<Buff, bool> _filter)
    {
        for (int i = 0; i < buffs.Count; i++)
        {
            // Reset runs only on buffs the filter accepts; nothing is removed and no events or
            // BuffChange are raised. The filter is invoked directly, so a null filter throws here.
            if (_filter.Invoke(buffs[i]))
            {
                buffs[i].Reset();
            }
        }
    }

    /// <summary>
    /// 显示所有Buff
    /// </summary>
    public void ShowViews()
    {
        // Unlike the add and remove paths, these calls do not check IsShowing.
        buffs.ForEach(a => a.ShowView());
    }

    /// <summary>
    /// 隐藏所有Buff
    /// </summary>
    public void HideViews()
    {
        buffs.ForEach(a => a.HideView());
    }

    public Data Serialize()
    {
        return new Data() { buffs = buffs.Select(a => a.Serialize()).ToList() };
    }

    public void Deserialize(Data data)
    {
        // Replaces the whole list; restored buffs get only the holder and their saved data, with
        // no Setup call, no events, no BuffChange and no view shown.
        buffs = data.buffs.Select(a =>
        {
            Buff b = new Buff() { holder = holder };
            b.Deserialize(a);
            return b;
        }).ToList();
    }
}
