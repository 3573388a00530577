/*
 * Defines the saved state of a society as a protobuf-net contract: grid sets, planning areas,
 * cities, tech progress, tickers, market data, road edges, status flags, task bookkeeping,
 * build-queue counters, aggregate statistics, integer lists and pair lists. The nested Data class
 * has fields only and no behaviour, so filling it and reading it back are done by other code.
 * protobuf-net matches each field by its ProtoMember number rather than by name or position, so
 * renumbering a field or giving a new field a number already used here changes how earlier saves
 * are read.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class Society : IReadable, IAbilityEffector
{
    /// <summary>
    /// List fields have initializers, so a new instance starts with empty lists rather than null;
    /// fields without initializers keep the language default until something assigns them.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// Tag 2 is not used by any field in this class; tags run up to 201 and are not in
        /// declaration order.
        /// </summary>
        [ProtoMember(1)]
        public int id;

        /// <summary>
        /// Each grid category is kept in its own list, and nothing in this class stops one grid
        /// from appearing in several lists or twice in one list.
        /// </summary>
        [ProtoMember(3)]
        public List<Vector2IntExtend.Data> occupyGrids = new List<Vector2IntExtend.Data>();

        [ProtoMember(4)]
        public List<Vector2IntExtend.Data> buildableGrids = new List<Vector2IntExtend.Data>();

        [ProtoMember(5)]
        public List<Vector2IntExtend.Data> planningAreaGrids = new List<Vector2IntExtend.Data>();

        [ProtoMember(6)]
        public List<Vector2IntExtend.Data> wildGrids = new List<Vector2IntExtend.Data>();

        [ProtoMember(7)]
        public List<Vector2IntExtend.Data> guardGrids = new List<Vector2IntExtend.Data>();

        [ProtoMember(8)]
        public List<SocietyPlanningArea.Data> planningAreas = new List<SocietyPlanningArea.Data>();
        
        /// <summary>
        /// Tag 101 sits among the low tags; only the number matters for serialization, not where
        /// the field is declared.
        /// </summary>
        [ProtoMember(101)]
        public List<BuildingArea.RefData> idleResidenceBuildingAreas = new List<BuildingArea.RefData>();

        [ProtoMember(9)]
        public List<CityData.Data> cityDatas = new List<CityData.Data>();

        [ProtoMember(14)]
        public Vector2IntExtend.Data centerGrid;

        [ProtoMember(15)]
        public int age;

        [ProtoMember(16)]
        public EventLogs.Data eventLogs;

        [ProtoMember(18)]
        public Ticker buildTicker;

        /// <summary>
        /// A string field, so it is null until assigned.
        /// </summary>
        [ProtoMember(24)]
        public string currentFaith;

        [ProtoMember(27)]
        public Ticker priceUpdateTicker;

        [ProtoMember(28)]
        public Ticker selectTechNodeTicker;

        [ProtoMember(29)]
        public Ticker refreshTechNodeTicker;

        /// <summary>
        /// Tag 12 is declared here, next to the tech-node selection fields tagged 50 to 53.
        /// </summary>
        [ProtoMember(12)]
        public int curResearchTechNode;

        [ProtoMember(50)]
        public bool isCanSelectTechNode;

        [ProtoMember(51)]
        public int curSelectTechNodeIndex;

        [ProtoMember(52)]
        public float curSelectTechNodeInterval;

        [ProtoMember(53)]
        public bool isFirstSelectTechNode;
        
        [ProtoMember(11)]
        public List<TechNode.Data> techNodes = new List<TechNode.Data>();

        [ProtoMember(17)]
        public string cityStateName;

        [ProtoMember(37)]
        public string societyStyle;

        /// <summary>
        /// Unlike the lists, this array has no initializer and is null until assigned.
        /// </summary>
        [ProtoMember(38)]
        public ResourceMarketData.Data[] resourceMarkets;
        
        [ProtoMember(39)]
        public Ticker roadEdgeCreateTicker;

        [ProtoMember(40)]
        public DynamicListTicker roadEdgeUpdateTicker;

        [ProtoMember(41)]
        public List<RoadEdge.Data> roadEdges = new List<RoadEdge.Data>();

        [ProtoMember(42)]
        public bool isAlive;
        
        [ProtoMember(43)]
        public bool isSettleDown;

        [ProtoMember(102)]
        public bool cantSettleDown;

        [ProtoMember(44)]
        public bool isWar;

        [ProtoMember(48)]
        public bool isHighlight;

        [ProtoMember(49)]
        public bool isSelected;

        [ProtoMember(30)]
        public float lastTaskHourTime;

        [ProtoMember(32)]
        public int issueTaskRefreshTimes;

        [ProtoMember(31)]
        public bool isCanIssueTask;

        [ProtoMember(33)]
        public List<string> alreadyIssueTasks = new List<string>();

        [ProtoMember(34)]
        public int beastAttackCount;

        [ProtoMember(36)]
        public List<string> societyStates = new List<string>();

        /// <summary>
        /// Pairs of a string and an int; nothing in this class keeps the keys unique, so a reader
        /// that wants a dictionary has to build one or scan the list.
        /// </summary>
        [ProtoMember(103)]
        public List<SerializableKeyValue<string, int>> planPublicBuildings = new List<SerializableKeyValue<string, int>>();

        /// <summary>
        /// Six counters, a built count and a needed count for each of the wall, residence and
        /// public categories.
        /// </summary>
        [ProtoMember(106)]
        public int buildQueueBuildCountWall;

        [ProtoMember(107)]
        public int buildQueueBuildCountResidence;

        [ProtoMember(108)]
        public int buildQueueBuildCountPublic;

        [ProtoMember(109)]
        public int buildQueueNeedCountWall;

        [ProtoMember(111)]
        public int buildQueueNeedCountResidence;

        [ProtoMember(121)]
        public int buildQueueNeedCountPublic;

        /// <summary>
        /// Keyed by the DamageSourceType enum, with an int count for each key.
        /// </summary>
        [ProtoMember(201)]
        public List<SerializableKeyValue<DamageSourceType, int>> deadHumanDict = new List<SerializableKeyValue<DamageSourceType, int>>();

        /// <summary>
        /// Two levels of pairs: each string key maps to a list of grid and float pairs.
        /// </summary>
        [ProtoMember(104)]
        public List<SerializableKeyValue<string, ListData<SerializableKeyValue<Vector2IntExtend.Data, float>>>> gridTurbulencetDict = new List<SerializableKeyValue<string, ListData<SerializableKeyValue<Vector2IntExtend.Data, float>>>>();

        [ProtoMember(105)]
        public List<int> needBuildBuildings = new List<int>();
        

        /// <summary>
        /// Totals and per-human figures are stored as separate fields, so this class does not keep
        /// a total and its per-human value consistent with each other.
        /// </summary>
        [ProtoMember(110)]
        public float techValue;

        [ProtoMember(112)]
        public float lifeTimePerHuman;

        [ProtoMember(113)]
        public float totalBattlePower;

        [ProtoMember(114)]
        public float battlePowerPerHuman;

        [ProtoMember(115)]
        public float totalWealth;

        [ProtoMember(116)]
        public float wealthPerHuman;

        [ProtoMember(117)]
        public float totalFood;

        [ProtoMember(118)]
        public float foodPerHuman;

        [ProtoMember(119)]
        public float priceIndex;

        [ProtoMember(120)]
        public float middleWealth;

        /// <summary>
        /// These lists hold plain int values, not object references.
        /// </summary>
        [ProtoMember(54)]
        public List<int> humans = new List<int>();

        [ProtoMember(55)]
        public List<int> adults = new List<int>();

        /// <summary>
        /// Each entry pairs a string key with its own list of ints.
        /// </summary>
        [ProtoMember(56)]
        public List<SerializableData<string, List<int>>> occupationDatas = new List<SerializableData<string, List<int>>>();

        [ProtoMember(57)]
        public List<int> guardUnits = new List<int>();

        [ProtoMember(19)]
        public List<int> presetBuildings = new List<int>();

        [ProtoMember(58)]
        public List<int> buildBuildings = new List<int>();

        [ProtoMember(59)]
        public List<int> occupyBuildings = new List<int>();

        [ProtoMember(60)]
        public List<SerializableData<string, List<int>>> occupyBuildingDatas = new List<SerializableData<string, List<int>>>();

        [ProtoMember(61)]
        public List<SerializableData<string, int>> maxBuildingDict = new List<SerializableData<string, int>>();
        
        [ProtoMember(62)]
        public List<SerializableData<string, int>> maxOccupationDict = new List<SerializableData<string, int>>();
        
        [ProtoMember(63)]
        public List<string> uiOccupations = new List<string>();
        
        [ProtoMember(64)]
        public List<string> uiBuildings = new List<string>();

        [ProtoMember(13)]
        public List<Vector2IntExtend.Data> tempGrids = new List<Vector2IntExtend.Data>();

        [ProtoMember(20)]
        public List<int> families = new List<int>();

        /// <summary>
        /// Keyed by an int, with a SocietyRelationship value for each key; keys are not checked for
        /// duplicates here.
        /// </summary>
        [ProtoMember(21)]
        public List<SerializableKeyValue<int, SocietyRelationship>> relationshipDict = new List<SerializableKeyValue<int, SocietyRelationship>>();
        
        /// <summary>
        /// Each grid is paired with one int.
        /// </summary>
        [ProtoMember(22)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, int>> wallBuildings = new List<SerializableKeyValue<Vector2IntExtend.Data, int>>();

        [ProtoMember(23)]
        public List<SerializableKeyValue<string, int>> faithCountDict = new List<SerializableKeyValue<string, int>>();
    }
}
