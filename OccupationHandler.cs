/*
 * Tracks a unit's current occupation, its workplace and a history of past stints, and keeps the
 * unit's stats and events in step with them. The constructor registers the handler on the holder's
 * linker and hooks world exit so the job ends. SetOccupation ends any old job through
 * CancelOccupation and then applies the new job's damage, armor and move speed modifiers.
 * CancelOccupation logs the end, records a career entry, removes those modifiers and calls Fire on
 * the workplace. Saving stores the occupation key and the workplace id, and Deserialize reapplies
 * the modifiers because they are not part of the save.
 */
#region

using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

#endregion

public class OccupationHandler
{
    public Config_Occupation currentOccupation;
    public Building workHouse;
    public List<OccupationCareer> occupationCareers = new();
    public float currentOccupationStartHour;
    public UnitBase holder;

    public bool CanUpgrade
    {
        get
        {
            // Upgrading needs a next occupation, a workplace and enough total service, counted as
            // the current stint plus every past career in any occupation. With hourToDay 24 and
            // upgradeDay 3 the bar is 72 hours, so 30 current hours plus 50 past hours passes.
            if (CurrentOccupation.upgradeOccupation != null && workHouse != null &&
                Level.I.hourTime - currentOccupationStartHour + occupationCareers.Sum(_a => _a.CareerDuration) >=
                CurrentOccupation.upgradeDay * Config_Level.I.hourToDay)
            {
                return true;
            }

            return false;
        }
    }

    public LocalizeText DisplayName
    {
        get { return CurrentOccupation?.DisplayName; }
    }

    public Config_Occupation NearestOccupation
    {
        get
        {
            if (currentOccupation == null)
            {
                // With no job, falls back to the occupation of the most recent career, and then to
                // the level default.
                return occupationCareers.LastOrDefault()?.occupation ?? Config_Level.I.defaultOccupation;
            }

            return currentOccupation;
        }
    }

    /// <summary>
    /// Unlike the field, this returns the level default when the unit has no job, so CanUpgrade and
    /// DisplayName see the default occupation.
    /// </summary>
    public Config_Occupation CurrentOccupation
    {
        get
        {
            if (currentOccupation != null)
            {
                return currentOccupation;
            }

            return Config_Level.I.defaultOccupation;
        }
    }

    #region 生命周期

    public OccupationHandler(UnitBase _holder)
    {
        holder = _holder;
        holder.unitLinker.occupationHandler = this;
        // Leaving the main world ends the job with the exit flag set, so the lastOccupation chain
        // is not walked for resources.
        holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, delegate
        {
            CancelOccupation(_isGiveUp: false, _isExitWorld: true);
        });
        // Any occupation change is passed on as a general unit change.
        holder.unitLinker.AddListener(UnitEventType.OccupationChange,
            delegate { holder.unitLinker.Invoke(UnitEventType.UnitChange); });
    }

    public void SetOccupation(Config_Occupation _occupation)
    {
        // The old job is cancelled first, so its modifiers are removed while currentOccupation
        // still points to it.
        if (currentOccupation != null)
        {
            CancelOccupation(_isGiveUp: false);
        }

        currentOccupation = _occupation;
        if (currentOccupation != null)
        {
            ApplyOccupationModifier();
            LocalizeText _log = Config_LocalizedText.I.logGetOccupation.Text;
            _log.AddSubText("0", currentOccupation.DisplayName);
            holder.unitLinker.animalHandler.LogEvent(_log);
            SteamManager.UnlockAchievement(currentOccupation.unlockAchievementKey);
        }

        // The start hour is reset even when the occupation being set is null.
        currentOccupationStartHour = Level.I.hourTime;
        holder.unitLinker.Invoke(UnitEventType.OccupationChange);
        holder.unitLinker.RefreshView();
    }

    public void ApplyOccupationModifier()
    {
        // Each modifier is stored with the occupation's name as its source. CancelOccupation later
        // removes the first entry whose modifier value matches.
        holder.unitLinker.damage.Add((currentOccupation.damageModifier, currentOccupation.DisplayName));
        holder.unitLinker.armor.Add((currentOccupation.armorModifier, currentOccupation.DisplayName));
        holder.unitLinker.moveSpeed += currentOccupation.moveSpeedModifier;
    }

    public void SetWorkHouse(Building _workHouse)
    {
        workHouse = _workHouse;
        holder.unitLinker.Invoke(UnitEventType.OccupationChange);
    }

    /// <summary>
    ///     结局某份工作
    /// </summary>
    /// <param name="_isGiveUp">是否是辞职（或者开除）</param>
    /// <param name="_isExitWorld">是否是因为退出世界</param>
    public void CancelOccupation(bool _isGiveUp = false, bool _isExitWorld = false)
    {
        if (currentOccupation == null)
        {
            return;
        }

        // The career entry uses CurrentOccupation and runs from the stored start hour to the
        // current hour.
        var occupationCareer = new OccupationCareer
        {
            occupation = CurrentOccupation,
            startHour = currentOccupationStartHour,
            endHour = Level.I.hourTime,
            isGiveUp = _isGiveUp
        };
        occupationCareers.Add(occupationCareer);
        if (_isGiveUp)
        {
            LocalizeText _log = Config_LocalizedText.I.logGiveUpOccupation.Text;
            _log.AddSubText("0", currentOccupation.DisplayName);
            holder.unitLinker.animalHandler.LogEvent(_log);
        }
        else
        {
            LocalizeText _log = Config_LocalizedText.I.logLoseOccupation.Text;
            _log.AddSubText("0", currentOccupation.DisplayName);
            holder.unitLinker.animalHandler.LogEvent(_log);
        }

        // The modifiers are removed before currentOccupation changes below, because these lookups
        // read its values.
        holder.unitLinker.damage.Remove(holder.unitLinker.damage.Find(_a => _a.Item1 == currentOccupation.damageModifier));
        holder.unitLinker.armor.Remove(holder.unitLinker.armor.Find(_a => _a.Item1 == currentOccupation.armorModifier));
        holder.unitLinker.moveSpeed -= currentOccupation.moveSpeedModifier;
        // Outside a world exit, this walks the lastOccupation chain down to null. At each step it
        // calls GetResources with that step's resourceCosts, on the society if there is one and
        // otherwise on the family. The loop leaves currentOccupation null.
        if (!_isExitWorld)
        {
            Society _soc = holder.unitLinker.GetSociety();
            while (currentOccupation != null)
            {
                if (_soc != null)
                {
                    _soc.GetResources(currentOccupation.resourceCosts);
                }
                else
                {
                    holder.Family.GetResources(currentOccupation.resourceCosts);
                }

                currentOccupation = currentOccupation.lastOccupation;
            }
        }
        else
        {
            // On world exit the chain is skipped and the job is simply cleared.
            currentOccupation = null;
        }

        // The holder is passed to Fire as a Human; the workHouse field itself is not reset here.
        if (workHouse != null)
        {
            workHouse.Fire(holder as Human);
        }

        holder.unitLinker.Invoke(UnitEventType.OccupationChange);
        holder.unitLinker.RefreshView();
    }

    #endregion

    #region 序列化

    public Data Serialize()
    {
        // The workplace is saved as its unit handler id, or 0 when there is none.
        Data _data = new Data
        {
            currentOccupation = currentOccupation?.Serialize(),
            currentOccupationStartHour = currentOccupationStartHour,
            workHouse = workHouse?.unitHandler?.id ?? 0,
            occupationCareers = occupationCareers.Select(_a => _a.Serialize()).ToList()
        };
        return _data;
    }

    public void Deserialize(Data data)
    {
        currentOccupation = data.currentOccupation.Deserialize<Config_Occupation>();
        currentOccupationStartHour = data.currentOccupationStartHour;
        // The id is resolved through UnitControl and cast, so a unit that is not a Building
        // becomes null.
        workHouse = UnitControl.I.IdToUnit(data.workHouse) as Building;
        occupationCareers = data.occupationCareers.Select(_a =>
        {
            OccupationCareer _career = new OccupationCareer();
            _career.Deserialize(_a);
            return _career;
        }).ToList();
        // Modifiers live on the holder's stat lists, not in the save data, so they are reapplied
        // for a restored job. The holder's stats should not already contain them.
        if (currentOccupation != null)
        {
            ApplyOccupationModifier();
        }
    }

    #region 类

    /// <summary>
    /// ProtoMember numbers identify fields in saved data, so the existing numbers must keep their
    /// meaning.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public string currentOccupation;

        [ProtoMember(2)] public float currentOccupationStartHour;

        [ProtoMember(3)] public int workHouse;

        [ProtoMember(4)] public List<OccupationCareer.Data> occupationCareers = new();
    }

    #endregion

    #endregion
}
