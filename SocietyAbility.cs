/*
 * Serializable society ability: a trigger entry with its effects, and a state effect entry, each
 * behind a bool flag.
 */
using System;
using UnityEngine;

[Serializable]
public class SocietyAbility
{
    public bool triggerEffect;
    public EntryPackage<SocietyTriggerType> triggerEntry;
    public EntriesPackage<TriggerEffectType> effectEntries;
    public bool stateEffect;
    public EntryPackage<SocietyStateType> stateEffectEntry;
}
