/*
 * Holds configured entries with named reference sets and wires them together on first access.
 * EntryPackage wraps one entry and EntriesPackage a list, each with key-to-EntryRefs pairs.
 * Reading Entry or Entries builds a dictionary from those pairs and hands it to the parameters of
 * the wrapped entries and of every entry list inside every reference set, so any of them can look
 * up a reference by key. EntryRefs groups ten typed entry lists, Entries wraps a list so it can be
 * enumerated and upgraded, and Entry is an untyped parameter list with an int type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class EntryPackage<T> where T : Enum
{
    /// <summary>
    /// Read through this property rather than the entry field, since the field's parameters get the
    /// reference dictionary only on the first read here.
    /// </summary>
    public Entry<T> Entry
    {
        get
        {
            // The flag is set before wiring, so wiring runs once per instance; the dictionary is a
            // copy, so pairs added to entryRefs afterward are not seen.
            if (!m_isInit)
            {
                m_isInit = true;
                // ToDictionary throws on a duplicate key, so every key in entryRefs must be
                // distinct.
                var dict = entryRefs.ToDictionary(a => a.key, a => a.value);

                foreach (var par in entry.parameters)
                {
                    par.EntryRefs = dict;
                }
                // Parameters inside each reference set get the same dictionary, so a referenced
                // entry can in turn refer to other keys of this package.
                foreach (var entryRef in entryRefs)
                {
                    entryRef.value.effectToUnitEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.effectToSocietyEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.effectToGlobalEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.unitTriggerTimingEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.societyTriggerTimingEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.globalTriggerTimingEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.onceEffectToUnitEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.onceEffectToCellEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.onceEffectToSocietyEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.onceEffectToGlobalEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                }
            }
            return entry;
        }
    }

    /// <summary>
    /// Not serialized, so a newly loaded or created package starts unwired and wires itself on
    /// first access.
    /// </summary>
    [NonSerialized]
    private bool m_isInit;

    public Entry<T> entry = new Entry<T>();
    public List<SerializableKeyValue<string, EntryRefs>> entryRefs = new List<SerializableKeyValue<string, EntryRefs>>();
}

[Serializable]
public class EntriesPackage<T> where T : Enum
{
    public Entries<T> Entries
    {
        get
        {
            // Same one-time wiring as EntryPackage, applied to every entry in the list instead of
            // a single one.
            if (!m_isInit)
            {
                m_isInit = true;
                var dict = entryRefs.ToDictionary(a => a.key, a => a.value);

                foreach (var entry in entries)
                {
                    foreach (var par in entry.parameters)
                    {
                        par.EntryRefs = dict;
                    }
                }
                foreach (var entryRef in entryRefs)
                {
                    entryRef.value.effectToUnitEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.effectToSocietyEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.effectToGlobalEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.unitTriggerTimingEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.societyTriggerTimingEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.globalTriggerTimingEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.onceEffectToUnitEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.onceEffectToCellEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.onceEffectToSocietyEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                    entryRef.value.onceEffectToGlobalEntries.entries.ForEach(a => a.parameters.ForEach(b => b.EntryRefs = dict));
                }
            }
            return entries;
        }
    }

    [NonSerialized]
    private bool m_isInit;

    /// <summary>
    /// Read through Entries so its parameters are wired first.
    /// </summary>
    public Entries<T> entries = new Entries<T>();
    public List<SerializableKeyValue<string, EntryRefs>> entryRefs = new List<SerializableKeyValue<string, EntryRefs>>();
}

[Serializable]
public class EntryRefs
{
    /// <summary>
    /// The wiring in the packages above does not read this value.
    /// </summary>
    public EntryRefType type;
    public Entries<EffectToUnitType> effectToUnitEntries = new Entries<EffectToUnitType>(); // 会生效到单位上的效果
    public Entries<EffectToSocietyType> effectToSocietyEntries = new Entries<EffectToSocietyType>(); //会生效到Society上的效果
    public Entries<EffectToGlobalType> effectToGlobalEntries = new Entries<EffectToGlobalType>(); //会生效到全局状态的效果
    public Entries<UnitTriggerTimingType> unitTriggerTimingEntries = new Entries<UnitTriggerTimingType>(); //单位层面触发的时机
    public Entries<SocietyTriggerTimingType> societyTriggerTimingEntries = new Entries<SocietyTriggerTimingType>(); //Society层面触发的时机
    public Entries<GlobalTriggerTimingType> globalTriggerTimingEntries = new Entries<GlobalTriggerTimingType>(); //全局层面触发的时机
    public Entries<OnceEffectToUnitType> onceEffectToUnitEntries = new Entries<OnceEffectToUnitType>(); //作用单位的瞬时效果
    public Entries<OnceEffectToCellType> onceEffectToCellEntries = new Entries<OnceEffectToCellType>(); //作用格子的瞬时效果
    public Entries<OnceEffectToSocietyType> onceEffectToSocietyEntries = new Entries<OnceEffectToSocietyType>(); //作用于社会的瞬时效果
    public Entries<OnceEffectToGlobalType> onceEffectToGlobalEntries = new Entries<OnceEffectToGlobalType>(); //作用于全局的瞬时效果
}

[Serializable]
public class Entries<T> : IEnumerable<Entry<T>> where T : Enum
{
    /// <summary>
    /// The explicit interface implementations below enumerate this list directly, so foreach over
    /// Entries visits it in list order.
    /// </summary>
    public List<Entry<T>> entries = new List<Entry<T>>();

    IEnumerator<Entry<T>> IEnumerable<Entry<T>>.GetEnumerator()
    {
        return entries.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return entries.GetEnumerator();
    }

    public void Upgrade()
    {
        foreach (var entry in entries)
        {
            // Null entries in the list are skipped.
            entry?.Upgrade();
        }
    }
}

[Serializable]
public class Entry
{
    /// <summary>
    /// True when at least one parameter is present.
    /// </summary>
    private bool IsExistParameter
    {
        get
        {
            return parameters.Count > 0;
        }
    }

    public List<Parameter> parameters = new List<Parameter>();
    /// <summary>
    /// Hidden from the inspector but still a public serialized field.
    /// </summary>
    [UnityEngine.HideInInspector]
    public int type;
}
