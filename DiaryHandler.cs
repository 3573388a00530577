/*
 * Keeps a diary for a unit. While the unit is in the main world it holds a shuffled set of
 * DiaryArc objects, and each day it writes one entry from the first arc that triggers. Building an
 * entry fills many placeholders from the arc and the trigger's listener data, and it may also
 * apply the arc's configured effect. Entries are stored by the day time at which they were
 * written. Leaving the main world releases every arc listener and clears the arcs, and coming back
 * builds a new shuffled set. Saving keys each arc's state by its main arc config, and loading
 * restores state only into arcs already in the list.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;

public class DiaryHandler
{
    public UnitBase holder;

    /// <summary>
    /// Filled only while the holder is in the main world.
    /// </summary>
    public List<DiaryArc> diaryArcs = new();
    /// <summary>
    /// Guards UpdateListeners so arcs are built only once on entering the main world and released
    /// only once on leaving.
    /// </summary>
    public bool isListenerActive;

    /// <summary>
    /// The key is Level.I.dayTime when the entry is written. Dictionary.Add throws if a second
    /// entry is written at the same dayTime.
    /// </summary>
    public Dictionary<int, DiaryData> diaryDataDict = new();

    public DiaryHandler(UnitBase _holder)
    {
        holder = _holder;

        holder.unitLinker.AddListener(UnitEventType.DayUpdate, () =>
        {
            // While the counter is above 0 the whole day is skipped: no arc is asked to trigger
            // and no arc is reset.
            if (holder.unitLinker.disableDiaryCounter > 0)
            {
                return;
            }

            // At most one entry per day. The loop stops at the first arc whose result has a
            // non-null arc, so arcs earlier in the shuffled list take priority.
            foreach (var arc in diaryArcs)
            {
                var data = arc.TryTriggerArc();
                if (data.arc != null)
                {
                    var text = GetDiaryText(arc, data.arc, data.data);
                    WriteDiary(text);
                    break;
                }
            }

            // Every arc resets after the trigger pass, including arcs the loop above never
            // reached.
            foreach (var arc in diaryArcs)
            {
                arc.ResetListeners();
            }
        });

        holder.unitLinker.AddListener(UnitEventType.WorldChange, () =>
        {
            UpdateListeners();
        });

        // A holder created in the main world starts with its arcs right away.
        UpdateListeners();
    }

    public void UpdateListeners()
    {
        if (holder.World == Config_Level.I.mainWorld)
        {
            if (isListenerActive == false)
            {
                isListenerActive = true;
                // The shuffle uses the level random, and the order it gives becomes each day's
                // trigger priority.
                foreach (var config in ConfigTables.I.mainDiaryArcs.GetNewShuffleList(Level.I.levelRandom))
                {
                    diaryArcs.Add(new(holder, config));
                }
            }
        }
        else
        {
            if (isListenerActive == true)
            {
                isListenerActive = false;
                // Every arc listener is released before the arcs are dropped.
                foreach (var diaryArc in diaryArcs)
                {
                    foreach (var listener in diaryArc.listeners)
                    {
                        listener.Release();
                    }
                }

                diaryArcs.Clear();
            }
        }
    }

    /// <summary>
    /// Each placeholder value stays null when its source is missing, and the nulls are still passed
    /// to AddSubText.
    /// </summary>
    private LocalizeText GetDiaryText(DiaryArc _diaryArc, Config_DiaryArc _config, ListenerData _data)
    {
        string hookUnit_FullName = null;
        string hookUnit_Name = null;
        string hookSociety_Name = null;

        string twistUnit_FullName = null;
        string twistUnit_Name = null;

        string breakUnit_FullName = null;
        string breakUnit_Name = null;

        string unit_FullName = null;
        string unit_Name = null;
        string society = null;

        LocalizeText hookUnit_Ta = null;
        LocalizeText hookUnit_Appearance = null;
        LocalizeText hookGod_Name = null;
        LocalizeText hookGod_Appearance = null;
        LocalizeText hookOccupation_Name = null;
        LocalizeText hookOccupation_FirstTouch = null;

        LocalizeText twistUnit_Ta = null;

        LocalizeText breakUnit_Ta = null;

        LocalizeText unit_Ta = null;

        LocalizeText location = null;
        LocalizeText time = null;
        LocalizeText behavior = null;
        LocalizeText abilityEffect = null;
        LocalizeText occupation = null;

        if (_diaryArc.hookUnit != null)
        {
            hookUnit_FullName = _diaryArc.hookUnit.DisplayName;
            hookUnit_Name = _diaryArc.hookUnit.unitLinker.GetFirstName();
            hookUnit_Ta = _diaryArc.hookUnit.Gender.ThirdPerson;
            // Drawing the appearance text uses the level random, so the order of these draws
            // changes later random results.
            hookUnit_Appearance = _diaryArc.hookUnit.Gender.appearanceText.GetText(_diaryArc.hookUnit.Gender, Level.I.levelRandom);

        }
        if (_diaryArc.hookSociety != null)
        {
            hookSociety_Name = _diaryArc.hookSociety.DisplayName;
        }
        if (_diaryArc.hookGod != null)
        {
            hookGod_Name = _diaryArc.hookGod.DisplayName;
            hookGod_Appearance = _diaryArc.hookGod.mortalAppearanceText.GetText(_diaryArc.hookGod, Level.I.levelRandom);
        }

        if (_diaryArc.hookOccupation != null)
        {
            hookOccupation_Name = _diaryArc.hookOccupation.DisplayName;
            hookOccupation_FirstTouch = _diaryArc.hookOccupation.firstTouchText.GetText(_diaryArc.hookOccupation, Level.I.levelRandom);
        }

        if (_diaryArc.twistUnit != null)
        {
            twistUnit_FullName = _diaryArc.twistUnit.DisplayName;
            twistUnit_Name = _diaryArc.twistUnit.unitLinker.GetFirstName();
            twistUnit_Ta = _diaryArc.twistUnit.Gender.ThirdPerson;
        }

        if (_diaryArc.breakUnit != null)
        {
            breakUnit_FullName = _diaryArc.breakUnit.DisplayName;
            breakUnit_Name = _diaryArc.breakUnit.unitLinker.GetFirstName();
            breakUnit_Ta = _diaryArc.breakUnit.Gender.ThirdPerson;
        }

        if (_data.unit != null)
        {
            unit_FullName = _data.unit.DisplayName;
            unit_Name = _data.unit.unitLinker.GetFirstName();
            // Unlike the hook, twist and break units, this unit's Gender may be null, which leaves
            // unit_Ta null.
            unit_Ta = _data.unit.Gender?.ThirdPerson;
        }

        // Location is chosen in this order: container, then a nearby building, then a biome, then
        // a random biome.
        if (_data.container != null)
        {
            location = Config_LocalizedText.I.diaryLocationContainer.Text;
            location.AddSubText("0", _data.container.DisplayName);
        }
        else if (_data.buildingNearby != null)
        {
            location = Config_LocalizedText.I.diaryLocationBuildingNearby.Text;
            location.AddSubText("0", _data.buildingNearby.unitLinker.GetFullName());
        }
        else if (_data.biome != null)
        {
            location = Config_LocalizedText.I.diaryLocationBiome.Text;
            location.AddSubText("0", _data.biome.DisplayName);
        }
        else
        {
            location = Config_LocalizedText.I.diaryLocationBiome.Text;
            // With no location data, a biome is picked at random with the level random.
            location.AddSubText("0", ConfigTables.I.biomes.Random(Level.I.levelRandom).DisplayName);
        }

        // This takes the first dayTimes entry whose hourInDay is at or below hourTime, so it
        // depends on table order. For example, with entries ordered 18, 12, 6, 0 and an hourTime
        // of 14, the 12 entry is picked.
        time = ConfigTables.I.dayTimes.FirstOrDefault(t => _data.hourTime >= t.hourInDay).DisplayName;

        if (_data.socialBehavior != null)
        {
            behavior = _data.socialBehavior.DisplayName;
        }

        if (_data.occupation != null)
        {
            occupation = _data.occupation.DisplayName;
        }

        if (_data.society != null)
        {
            society = _data.society.DisplayName;
        }


        // An ability with no description texts gets empty content, so its placeholder is filled
        // with an empty string rather than null.
        if (_data.ability != null)
        {
            if (_data.ability.mortalDescriptionText.texts.Count > 0)
            {
                abilityEffect = _data.ability.mortalDescriptionText.GetText(_data.ability, Level.I.levelRandom);
            }
            else
            {
                abilityEffect = new LocalizeText() { content = "" };
            }
        }

        // The effect text below receives the same keys and values as this main text.
        var text = _config.combinedText.GetText(_config, Level.I.levelRandom);
        text.AddSubText("HookUnit_FullName", hookUnit_FullName);
        text.AddSubText("HookUnit_Name", hookUnit_Name);
        text.AddSubText("HookUnit_Ta", hookUnit_Ta);
        text.AddSubText("HookUnit_Appearance", hookUnit_Appearance);
        text.AddSubText("HookSociety_Name", hookSociety_Name);
        text.AddSubText("HookGod", hookGod_Name);
        text.AddSubText("HookGod_Appearance", hookGod_Appearance);
        text.AddSubText("HookOccupation_Name", hookOccupation_Name);
        text.AddSubText("HookOccupation_FirstTouch", hookOccupation_FirstTouch);

        text.AddSubText("TwistUnit_FullName", twistUnit_FullName);
        text.AddSubText("TwistUnit_Name", twistUnit_Name);
        text.AddSubText("TwistUnit_Ta", twistUnit_Ta);

        text.AddSubText("BreakUnit_FullName", breakUnit_FullName);
        text.AddSubText("BreakUnit_Name", breakUnit_Name);
        text.AddSubText("BreakUnit_Ta", breakUnit_Ta);

        text.AddSubText("Unit_FullName", unit_FullName);
        text.AddSubText("Unit_Name", unit_Name);
        text.AddSubText("Unit_Ta", unit_Ta);

        text.AddSubText("Location", location);
        text.AddSubText("TimeInDay", time);

        text.AddSubText("Society", society);
        text.AddSubText("Behavior", behavior);
        text.AddSubText("Occupation", occupation);

        text.AddSubText("AbilityEffect", abilityEffect);

        // The main text is wrapped in a {diaryText} template so the effect line can be appended to
        // the template's content.
        LocalizeText diaryText = new() { content = "{diaryText}" };
        diaryText.AddSubText("diaryText", text);

        if (_config.withEffect)
        {
            // The effect appears in parentheses on its own line after the diary text.
            diaryText.content += "\n({effectText})";

            var effectText = _config.EffectText;
            effectText.AddSubText("HookUnit_FullName", hookUnit_FullName);
            effectText.AddSubText("HookUnit_Name", hookUnit_Name);
            effectText.AddSubText("HookUnit_Ta", hookUnit_Ta);
            effectText.AddSubText("HookUnit_Appearance", hookUnit_Appearance);
            effectText.AddSubText("HookSociety_Name", hookSociety_Name);
            effectText.AddSubText("HookGod", hookGod_Name);
            effectText.AddSubText("HookGod_Appearance", hookGod_Appearance);
            effectText.AddSubText("HookOccupation_Name", hookOccupation_Name);
            effectText.AddSubText("HookOccupation_FirstTouch", hookOccupation_FirstTouch);

            effectText.AddSubText("TwistUnit_FullName", twistUnit_FullName);
            effectText.AddSubText("TwistUnit_Name", twistUnit_Name);
            effectText.AddSubText("TwistUnit_Ta", twistUnit_Ta);

            effectText.AddSubText("BreakUnit_FullName", breakUnit_FullName);
            effectText.AddSubText("BreakUnit_Name", breakUnit_Name);
            effectText.AddSubText("BreakUnit_Ta", breakUnit_Ta);

            effectText.AddSubText("Unit_FullName", unit_FullName);
            effectText.AddSubText("Unit_Name", unit_Name);
            effectText.AddSubText("Unit_Ta", unit_Ta);

            effectText.AddSubText("Location", location);
            effectText.AddSubText("TimeInDay", time);

            effectText.AddSubText("Society", society);
            effectText.AddSubText("Behavior", behavior);
            effectText.AddSubText("Occupation", occupation);

            effectText.AddSubText("AbilityEffect", abilityEffect);

            diaryText.AddSubText("effectText", effectText);

            // Building the text also applies the configured effect entries to the arc, so this
            // call changes game state whenever an entry with an effect is written.
            AbilityControl.I.Effect(_config.effect.Entries, _diaryArc);
        }


        return diaryText;

    }

    private void WriteDiary(LocalizeText _text)
    {
        diaryDataDict.Add(Level.I.dayTime, new()
        {
            text = _text
        });
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public bool isListenerActive;

        /// <summary>
        /// Each arc's state is paired with its serialized main arc config, which serves as the key
        /// on load.
        /// </summary>
        [ProtoMember(2)]
        public List<SerializableKeyValue<string, DiaryArc.Data>> diaryArcs = new();

        [ProtoMember(3)]
        public List<SerializableKeyValue<int, DiaryData.Data>> diaryDataDict = new();
    }

    public Data Serialize()
    {
        return new Data()
        {
            isListenerActive = isListenerActive,
            diaryArcs = diaryArcs.Select(a => new SerializableKeyValue<string, DiaryArc.Data>(a.mainArc.Serialize(), a.Serialize())).ToList(),
            diaryDataDict = diaryDataDict.Select(a => new SerializableKeyValue<int, DiaryData.Data>(a.Key, a.Value.Serialize())).ToList()
        };
    }

    public void Deserialize(Data data)
    {
        isListenerActive = data.isListenerActive;

        // Each saved main arc must be unique, because ToDictionary throws on duplicate keys.
        var diaryArcPairs = data.diaryArcs.ToDictionary(a => a.key.Deserialize<Config_DiaryArc>(), a => a.value);
        // Only arcs already in the list are restored. A saved arc with no matching arc in the list
        // is dropped, and an arc with no saved state keeps its current state.
        foreach (var diaryArc in diaryArcs)
        {
            if (diaryArcPairs.GetValueOrDefault(diaryArc.mainArc) is DiaryArc.Data d)
            {
                diaryArc.Deserialize(d);
            }
        }

        // Replaces the whole entry dictionary with the saved entries, each rebuilt through
        // DiaryData.Deserialize.
        diaryDataDict = data.diaryDataDict.ToDictionary(a => a.key, a =>
        {
            DiaryData d = new();
            d.Deserialize(a.value);
            return d;
        });
    }
}
