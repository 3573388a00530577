/*
 * Applies a holder's pet abilities to an owner unit and can remove them again. Setup stores the
 * owner and adds every state effect once. For each trigger ability keyed to the owner's own
 * timing, it also registers a listener that rolls the ability's chance and fires its effects with
 * the holder as source. Release undoes both. Serialize and Deserialize save the owner by ID and
 * the listeners' state in list order.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

public class PetAbilityHandler
{
    public UnitBase holder;
    public UnitBase owner;
    public List<PetAbility> petAbilities;

    public List<UnitTriggerTimingListener> unitListeners = new List<UnitTriggerTimingListener>();

    public PetAbilityHandler(UnitBase _holder, List<PetAbility> _petAbilities)
    {
        holder = _holder;
        petAbilities = _petAbilities;
    }

    public void Setup(UnitBase _owner, bool _isDeserialize = false)
    {
        owner = _owner;
        ActiveState();
        for (int i = 0; i < petAbilities.Count; i++)
        {
            int index = i;
            var ability = petAbilities[index];
            if (ability.triggerEffect && ability.triggerEntry.Entry.Type == PetTriggerType.UnitTriggerTiming_Self)
            {
                // Parameter 0 holds the timing entries watched on the owner. The callback ignores
                // its arguments and applies the effects to the holder.
                var listener = new UnitTriggerTimingListener(ability.triggerEntry.Entry.parameters[0].UnitTriggerTimingEntries, owner, (_unit, _target) =>
                {
                    TriggerEffect(ability, holder);
                }, 0);
                unitListeners.Add(listener);
                listener.Init();
            }
        }
    }


    public void TriggerEffect(PetAbility _ability, UnitBase _unit)
    {
        Prob prob = null;
        var triggerEntry = _ability.triggerEntry.Entry;
        if (triggerEntry.Type == PetTriggerType.UnitTriggerTiming_Self)
        {
            prob = triggerEntry.parameters[1].prob;
        }
        // The chance comes from parameter 1 of the trigger entry and is rolled on the level's
        // rogueRandom.
        if (RandomExtend.Random(Level.I.rogueRandom, prob.GetProb(null)))
        {
            AbilityControl.I.TriggerEffect(_ability.effectEntries.Entries, _unit,  null,null,  1, holder);
        }
    }

    public void Release()
    {
        // Only acts after Setup has set an owner, so a second Release does nothing.
        if (owner != null)
        {
            // State effects are removed before owner is cleared, because StateEffect targets
            // owner.
            DisActiveState();
            foreach (var item in unitListeners)
            {
                item.Release();
            }
            unitListeners.Clear();
            owner = null;
        }
    }

    public void ActiveState()
    {
        for (int i = 0; i < petAbilities.Count; i++)
        {
            PetAbility petAbility = petAbilities[i];
            if (petAbility.stateEffect)
            {
                StateEffect(petAbility, true);
            }
        }
    }

    public void DisActiveState()
    {
        for (int i = 0; i < petAbilities.Count; i++)
        {
            PetAbility petAbility = petAbilities[i];
            if (petAbility.stateEffect)
            {
                StateEffect(petAbility, false);
            }
        }
    }

    public void StateEffect(PetAbility _ability, bool _active)
    {
        // Activation adds the effect once and deactivation passes -1 to take it back. Only
        // Hold_Unit states do anything.
        var times = _active ? 1 : -1;
        if(_ability.stateEntry.Entry.Type == PetStateType.Hold_Unit)
        {
            AbilityControl.I.EffectToUnit(_ability.stateEntry.Entry.parameters[0].EffectToUnitEntries, owner, times, new EffectCallback(holder));
        }
    }

    public Data Serialize()
    {
        return new Data()
        {
            owner = owner?.ID ?? 0,
            unitListeners = unitListeners.Select((a) => a.Serialize()).ToList()
        };
    }

    public void Deserialize(Data data)
    {
        Release();
        var o = UnitControl.I.IdToUnit(data.owner);
        if (o != null)
        {
            // If the owner ID no longer resolves, Setup is skipped, no listeners exist and nothing
            // below is restored.
            Setup(o,true);
        }
        // Setup creates listeners in petAbilities order, and saved data is paired with them by
        // index, stopping at the shorter list.
        for (int i = 0; i < unitListeners.Count && i < data.unitListeners.Count; i++)
        {
            unitListeners[i].Deserialize(data.unitListeners[i]);
        }
    }


    [ProtoContract()]
    public class Data
    {
        [ProtoMember(1)]
        public int owner;
        [ProtoMember(2)]
        public List<UnitTriggerTimingListener.Data> unitListeners = new List<UnitTriggerTimingListener.Data>();
    }
}
