/*
 * Holds the settings of one map node: its position, rogue and sandbox flags, pagan faiths, terrain
 * noise settings, starting humans and pagan invasion waves. They are copied from a
 * Config_SamsaraNode or restored from saved Data. Callers ask it for starting humans, for the
 * invasion wave at a given index, and for the resources a new city can find. Rogue nodes roll
 * humans and waves at random from invadeIntensity, using Level.I.levelRandom and the abilities
 * PaganInvadeControl already holds. Other nodes return their authored lists. Serialize and
 * Deserialize convert to and from the ProtoContract Data class, which stores each config reference
 * as a string.
 */
using DG.Tweening;
using ProtoBuf;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static ProcessNodeData;


public class ProcessNodeData
{
    public Vector2Int nodePos;
    public bool isRogue;
    public bool isSandBox;
    public List<Config_Faith> paganFaiths = new List<Config_Faith>();
    public Config_NodeSetting_MapSize mapSize;
    public Config_NodeSetting_Duration duration;
    public Config_NodeSetting_Amplitude_Temperature temperatureAmplitude;
    public Config_NodeSetting_Frequency_Temperature temperatureFrequency;
    public Config_NodeSetting_Amplitude_Fertility fertilityAmplitude;
    public Config_NodeSetting_Frequency_Fertility fertilityFrequency;
    public Config_NodeSetting_Amplitude_Altitude altitudeAmplitude;
    public Config_NodeSetting_Frequency_Altitude altitudeFrequency;
    /// <summary>
    /// Each starting human is paired with the faith it belongs to.
    /// </summary>
    public List<SerializableData<InitalHumanData, Config_Faith>> initalHumanDatas = new();
    public List<PaganInvadeRuntimeData> paganInvadeDatas = new();
    /// <summary>
    /// How many of the last authored waves are cycled once the wave index runs past the authored
    /// list; GetPaganInvadeData relies on it being at least 1.
    /// </summary>
    public int repeatLastCount = 1;
    public List<Config_TechNode> paganPriorityTechNodes = new List<Config_TechNode>();
    public string achievenmentNodeKey;
    public Config_NodeSetting_PaganCount paganCount;
    public Config_NodeSetting_InvadeIntensity invadeIntensity;
    public Config_NodeSetting_Environment environment;

    public bool IsNormalLevel => !isRogue && !isSandBox;
    /// <summary>
    /// Rebuilt on every access by flattening the abilities of all waves, so an ability used in
    /// several waves appears once.
    /// </summary>
    public List<Config_PaganAbility> PaganAbilities => paganInvadeDatas.SelectMany(a => a.abilities.Select(b => b.config)).Distinct().ToList();
    /// <summary>
    /// Same as PaganAbilities but for the events of all waves; the list is rebuilt on each read.
    /// </summary>
    public List<Config_PaganEvent> PaganEvents => paganInvadeDatas.SelectMany(a => a.events.Select(b => b.value.config)).Distinct().ToList();
    /// <summary>
    /// A new RogueConfig is built from the current settings each time it is read, so it reflects
    /// later changes to these fields.
    /// </summary>
    public RogueConfig RogueConfig => new RogueConfig(duration, paganCount, invadeIntensity, environment);
    public int RogueFaithCoinReward => Samsara.I.GetRogueFaithCoinReward(RogueConfig);

    public ProcessNodeData() { }
    /// <summary>
    /// The paganFaiths and paganPriorityTechNodes lists are assigned, not copied, so they are the
    /// same list objects the config node holds.
    /// </summary>
    public ProcessNodeData(Config_SamsaraNode _node)
    {
        nodePos = _node.position;
        isRogue = _node.isRogue;
        isSandBox = _node.isSandBox;
        paganFaiths = _node.paganFaiths;
        mapSize = _node.mapSize;
        duration = _node.duration;
        temperatureAmplitude = _node.temperatureAmplitude;
        temperatureFrequency = _node.temperatureFrequency;
        fertilityAmplitude = _node.fertilityAmplitude;
        fertilityFrequency = _node.fertilityFrequency;
        altitudeAmplitude = _node.altitudeAmplitude;
        altitudeFrequency = _node.altitudeFrequency;
        invadeIntensity = _node.invadeIntensity;
        // Authored humans and waves are all tagged with the first pagan faith; First throws
        // InvalidOperationException if paganFaiths is empty while these lists have entries.
        initalHumanDatas = _node.initalHumanDatas.Select(a => new SerializableData<InitalHumanData, Config_Faith>(a, paganFaiths.First())).ToList();
        paganInvadeDatas = _node.paganInvadeDatas.Select(a => new PaganInvadeRuntimeData(a, paganFaiths.First())).ToList();
        repeatLastCount = _node.repeatLastCount;
        paganPriorityTechNodes = _node.paganPriorityTechNodes;
        achievenmentNodeKey = _node.achievenmentNodeKey;
    }

    /// <summary>
    /// Keeps each biome where some setting overlaps the node's temperature, fertility and altitude
    /// ranges, scaled by 18, on all three axes. It then gathers the resources of resource nodes
    /// that grow in those biomes and the recipe results of beasts that spawn there. For example, a
    /// temperature range of (0.2, 0.5) becomes (3.6, 9), which overlaps a biome temperature of (5,
    /// 12).
    /// </summary>
    public List<Config_Resource> GetCityBornInitalResources(Society _society)
    {
        List<Config_Biome> biomes = new();
        biomes = ConfigTables.I.biomes.Where(a => a.settings.Any(b =>
        {
            bool _a = IsRangeOverlap((Vector2)b.temperature, temperatureAmplitude.temperatureRange * 18f);
            bool _b = IsRangeOverlap((Vector2)b.fertility, fertilityAmplitude.fertilityRange * 18f);
            bool _c = IsRangeOverlap((Vector2)b.altitude, altitudeAmplitude.altitudeRange * 18f);

            return _a && _b && _c;
        })).ToList();

        var resourceNodes = ConfigTables.I.resourceNodes.Where(a => biomes.Contains(a.growBiome)).ToList();
        var beasts = ConfigTables.I.beasts.Where(a => a.spawnBiomes.Any(b => biomes.Contains(b))).ToList();

        // The HashSet removes resources that come from more than one resource node or beast.
        var resourcesInNode = new HashSet<Config_Resource>(
            resourceNodes.SelectMany(a => a.resources).Select(a => a.key)
            .Concat(beasts.SelectMany(a => a.recipe.results).Select(a => a.key)));
        return resourcesInNode.ToList();
    }
    /// <summary>
    /// The overlap test is inclusive: (0, 3) and (3, 5) overlap because 3 &gt;= 3 and 5 &gt;= 0. It
    /// assumes x &lt;= y in both ranges.
    /// </summary>
    private static bool IsRangeOverlap(Vector2 _a, Vector2 _b)
    {
        return _a.y >= _b.x && _b.y >= _a.x;
    }
    /// <summary>
    /// Rogue nodes roll one random group from invadeIntensity.initalHumanGroups and give each human
    /// a random pagan faith, building a new list and drawing from the level random on each call.
    /// Other nodes return the stored list itself, so changes to the result change this node.
    /// </summary>
    public List<SerializableData<InitalHumanData, Config_Faith>> GetInitalHumans()
    {
        if (isRogue)
        {
            return invadeIntensity.initalHumanGroups.Random(Level.I.levelRandom).value1.Select(a => new SerializableData<InitalHumanData, Config_Faith>(
                new InitalHumanData { initalHuman = a },
                paganFaiths.Random(Level.I.levelRandom))).ToList();
        }
        return initalHumanDatas;
    }
    /// <summary>
    /// Returns the invasion wave for round _index, or null when there is none.
    /// </summary>
    public PaganInvadeRuntimeData GetPaganInvadeData(int _index)
    {
        // Waves are generated only when nothing was authored; authored waves are never mixed with
        // random ones.
        if (paganInvadeDatas == null || paganInvadeDatas.Count == 0)//随机生成
        {
            if (isRogue)
            {
                #region 持续持间
                // Early rounds are shortened. With duration 60, durationEarlyMultiplier 0.5 and
                // durationRampRounds 4, round 2 has progress 0.5 and lerps from 30 to 60, giving
                // 45. From round 4 on, the clamp gives the full 60.
                float oldDurationVar = invadeIntensity.duration;
                if (invadeIntensity.durationRampRounds > 0 && invadeIntensity.durationEarlyMultiplier > 0f)
                {
                    float _progress = Mathf.Clamp01((float)_index / invadeIntensity.durationRampRounds);
                    oldDurationVar = Mathf.Lerp(oldDurationVar * invadeIntensity.durationEarlyMultiplier, oldDurationVar, _progress);
                }
                // A random offset within plus or minus durationOffset is added after the ramp.
                float duration = oldDurationVar + Level.I.levelRandom.Range(-invadeIntensity.durationOffset, invadeIntensity.durationOffset);
                // A duration of exactly zero means no wave this round.
                if (duration == 0f)
                {
                    return null;
                }
                #endregion

                #region 能力事件
                List<PaganAbility> abilities = new List<PaganAbility>();
                List<SerializableKeyValue<float, PaganEvent>> events = new List<SerializableKeyValue<float, PaganEvent>>();

                // Abilities and events are rolled separately for each pagan faith and collected
                // into one wave.
                foreach (var faith in paganFaiths)
                {
                    //直接能力生成
                    int paganAbilityCount = Level.I.levelRandom.Range(invadeIntensity.minPaganAbilityCount, invadeIntensity.maxPaganAbilityCount + 1);
                    // A candidate must belong to this faith or to no faith, must not already be
                    // held by this faith, must have all of its requestAbilities held by this
                    // faith, and must have at least one of its requestAbilitiesOr held.
                    var _abilities = ConfigTables.I.paganAbilities.Where(_abilityConfig =>
                    {
                        //匹配到相应教派
                        if (_abilityConfig.faith == null || _abilityConfig.faith == faith)
                        {
                            //不能重复能力
                            if (PaganInvadeControl.I.paganAbilities.All(_old => faith != _old.faith || _abilityConfig != _old.config))
                            {
                                //不需要前置能力或前置能力满足条件
                                if (_abilityConfig.requestAbilities.Count == 0 || _abilityConfig.requestAbilities.All(_requestAbility => PaganInvadeControl.I.paganAbilities.Any(a => a.config == _requestAbility && a.faith == faith)))
                                {
                                    if (_abilityConfig.requestAbilitiesOr.Count == 0 || _abilityConfig.requestAbilitiesOr.Any(_requestAbility => PaganInvadeControl.I.paganAbilities.Any(a => a.config == _requestAbility && a.faith == faith)))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }).ToList();
                    // Abilities are drawn without replacement. If there are fewer candidates than
                    // the rolled count, the faith gets only what is left.
                    for (int i = 0; i < paganAbilityCount; i++)
                    {
                        if (_abilities.Count > 0)
                        {
                            var _ability = _abilities[Level.I.levelRandom.Next(0, _abilities.Count)];
                            _abilities.Remove(_ability);
                            abilities.Add(new PaganAbility(_ability, faith));
                        }
                    }

                    //生成事件
                    int paganEventCount = Level.I.levelRandom.Range(invadeIntensity.minPaganEventCount, invadeIntensity.maxPaganEventCount + 1);
                    // An event qualifies when it matches the faith, passes Request.IsPass for that
                    // faith, has its required abilities met, and its minLevelHour has been
                    // reached. A required ability may come from this wave's new rolls or from
                    // abilities already held. Because && binds tighter than ||, the
                    // conflictAbilities check applies only to the already-held branch.
                    var _events = ConfigTables.I.paganEvents.Where(_paganEvent =>
                    {
                        //匹配相应教派
                        if (_paganEvent.faith == null || _paganEvent.faith == faith)
                        {
                            //请求满足怒火值和顺序情绪值
                            if (Request.IsPass(_paganEvent.requestEntriesPackage, faith))
                            {
                                //不需要前置能力或前置能力满足条件(且除能力类型不冲突)
                                if (_paganEvent.requestAbilities.Count == 0 || _paganEvent.requestAbilities.All(_requestAbility =>
                                    abilities.Any(a => a.config == _requestAbility && a.faith == faith) || PaganInvadeControl.I.paganAbilities.Any(a => a.config == _requestAbility && a.faith == faith) &&
                                    abilities.All(a => !a.config.conflictAbilities.Contains(_requestAbility))))
                                {
                                    return _paganEvent.minLevelHour <= Level.I.hourTime;
                                }
                            }
                        }
                        return false;
                    }).ToList();
                    for (int i = 0; i < paganEventCount; i++)
                    {
                        if (_events.Count > 0)
                        {
                            // Events are picked by weight and removed after each pick, so one
                            // event appears at most once per faith.
                            Config_PaganEvent _paganEvent = _events.Choose(a => a.weight, Level.I.levelRandom);
                            _events.Remove(_paganEvent);
                            events.Add(new SerializableKeyValue<float, PaganEvent>(0, new PaganEvent(_paganEvent, faith)));
                        }
                    }
                }
                // The shuffle mixes the events of different faiths before they are given times.
                events.Shuffle(Level.I.levelRandom);
                for (int i = 0; i < events.Count; i++)
                {
                    // Events are spread evenly inside the wave and never placed at its start or
                    // end. With duration 60 and three events, the times are 15, 30 and 45.
                    events[i].key = (1f * duration) / (events.Count + 1) * (i + 1);
                }

                #endregion
                return new PaganInvadeRuntimeData
                {
                    duration = duration,
                    abilities = abilities,
                    events = events,
                };

            }
            else
            {
                return null;
            }
        }
        else
        {
            if (_index < paganInvadeDatas.Count)
            {
                var _a = paganInvadeDatas[_index];
                return _a;
            }
            else
            {
                // Past the authored list, the last repeatLastCount waves loop. With 5 waves and
                // repeatLastCount 2, _last is 3. Index 7 gives 7 % 5 % 2 = 0, so wave 3; index 6
                // gives 1, so wave 4. repeatLastCount must be between 1 and the wave count, since
                // zero throws DivideByZeroException.
                int _last = paganInvadeDatas.Count - repeatLastCount;
                int _repeatIndex = _last + _index % paganInvadeDatas.Count % repeatLastCount;
                var _b = paganInvadeDatas[_repeatIndex];
                return _b;
            }
        }
    }

    /// <summary>
    /// ProtoMember numbers identify fields in saved data, so they must stay unchanged for existing
    /// saves to load.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public Vector2IntExtend.Data nodePos;
        [ProtoMember(2)] public bool isRogue;
        [ProtoMember(3)] public bool isSandBox;
        [ProtoMember(4)] public List<string> paganFaiths = new();
        [ProtoMember(5)] public string mapSize;
        [ProtoMember(6)] public string duration;
        [ProtoMember(7)] public string temperatureAmplitude;
        [ProtoMember(8)] public string temperatureFrequency;
        [ProtoMember(9)] public string fertilityAmplitude;
        [ProtoMember(10)] public string fertilityFrequency;
        [ProtoMember(11)] public string altitudeAmplitude;
        [ProtoMember(12)] public string altitudeFrequency;
        [ProtoMember(13)] public List<SerializableData<InitalHumanData.Data, string>> initalHumanDatas = new();
        [ProtoMember(14)] public List<PaganInvadeRuntimeData.Data> paganInvadeDatas = new();
        /// <summary>
        /// Default of 1 matches the runtime field, for saves that lack this member.
        /// </summary>
        [ProtoMember(15)] public int repeatLastCount = 1;
        [ProtoMember(16)] public List<string> paganPriorityTechNodes = new();
        [ProtoMember(17)] public string achievenmentNodeKey;
        [ProtoMember(18)] public string paganCount;
        [ProtoMember(19)] public string invadeIntensity;
        [ProtoMember(20)] public string environment;
    }
    /// <summary>
    /// Node settings use ?. so an unset setting is saved as null. The lists and nodePos are
    /// serialized directly and must not be null.
    /// </summary>
    public Data Serialize()
    {
        Data _ = new Data
        {
            nodePos = nodePos.Serialize(),
            isRogue = isRogue,
            isSandBox = isSandBox,
            paganFaiths = paganFaiths.Select(a => a.Serialize()).ToList(),
            mapSize = mapSize?.Serialize(),
            duration = duration?.Serialize(),
            temperatureAmplitude = temperatureAmplitude?.Serialize(),
            temperatureFrequency = temperatureFrequency?.Serialize(),
            fertilityAmplitude = fertilityAmplitude?.Serialize(),
            fertilityFrequency = fertilityFrequency?.Serialize(),
            altitudeAmplitude = altitudeAmplitude?.Serialize(),
            altitudeFrequency = altitudeFrequency?.Serialize(),
            initalHumanDatas = initalHumanDatas.Select(a => new SerializableData<InitalHumanData.Data, string>(a.value1.Serialize(), a.value2.Serialize())).ToList(),
            paganInvadeDatas = paganInvadeDatas.Select(a => a.Serialize()).ToList(),
            repeatLastCount = repeatLastCount,
            paganPriorityTechNodes = paganPriorityTechNodes.Select(a => a.Serialize()).ToList(),
            achievenmentNodeKey = achievenmentNodeKey,
            paganCount = paganCount?.Serialize(),
            invadeIntensity = invadeIntensity?.Serialize(),
            environment = environment?.Serialize(),
        };
        return _;
    }
    /// <summary>
    /// Replaces every field with values from data and builds new lists rather than reusing the
    /// current ones.
    /// </summary>
    public void Deserialize(Data data)
    {
        nodePos = data.nodePos.Deserialize();
        isRogue = data.isRogue;
        isSandBox = data.isSandBox;
        paganFaiths = data.paganFaiths.Select(a => a.Deserialize<Config_Faith>()).ToList();
        mapSize = data.mapSize.Deserialize<Config_NodeSetting_MapSize>();
        duration = data.duration.Deserialize<Config_NodeSetting_Duration>();
        temperatureAmplitude = data.temperatureAmplitude.Deserialize<Config_NodeSetting_Amplitude_Temperature>();
        temperatureFrequency = data.temperatureFrequency.Deserialize<Config_NodeSetting_Frequency_Temperature>();
        fertilityAmplitude = data.fertilityAmplitude.Deserialize<Config_NodeSetting_Amplitude_Fertility>();
        fertilityFrequency = data.fertilityFrequency.Deserialize<Config_NodeSetting_Frequency_Fertility>();
        altitudeAmplitude = data.altitudeAmplitude.Deserialize<Config_NodeSetting_Amplitude_Altitude>();
        altitudeFrequency = data.altitudeFrequency.Deserialize<Config_NodeSetting_Frequency_Altitude>();
        initalHumanDatas = data.initalHumanDatas.Select(a => new SerializableData<InitalHumanData, Config_Faith>(InitalHumanData.Deserialize(a.value1), a.value2.Deserialize<Config_Faith>())).ToList();
        // Each wave is created empty and then filled by its own Deserialize.
        paganInvadeDatas = data.paganInvadeDatas.Select(a => { var _ = new PaganInvadeRuntimeData(); _.Deserialize(a); return _; }).ToList();
        repeatLastCount = data.repeatLastCount;
        paganPriorityTechNodes = data.paganPriorityTechNodes.Select(a => a.Deserialize<Config_TechNode>()).ToList();
        achievenmentNodeKey = data.achievenmentNodeKey;
        paganCount = data.paganCount.Deserialize<Config_NodeSetting_PaganCount>();
        invadeIntensity = data.invadeIntensity.Deserialize<Config_NodeSetting_InvadeIntensity>();
        environment = data.environment.Deserialize<Config_NodeSetting_Environment>();
    }
}
