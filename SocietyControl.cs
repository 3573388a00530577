/*
 * Keeps the registry of societies and families, with id-keyed dictionaries for lookup and lists
 * that the periodic updates walk through. LogicUpdate ticks societies and families on configured
 * hour cycles. A separate ticker tries to form a new society by pairing nearby unaffiliated
 * families, scoring their intimacy and grouping them greedily. The static helpers reach the one
 * instance held in I, so Create must run before any of them. Saving writes chunk files plus a main
 * file; loading runs DeserializeId to allocate objects by id, then Deserialize to fill them, then
 * AfterDeserilize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using Sirenix.Utilities;

public class SocietyControl
{
    /// <summary>
    /// Number of societies written per chunk file. Serialize and both load methods derive chunk
    /// counts from these sizes, so a save written with a different size would be read with the
    /// wrong chunk layout.
    /// </summary>
    private const int CHUNK_SIZE_SOCIETY = 500;
    private const int CHUNK_SIZE_FAMILY = 100000;

    /// <summary>
    /// Id lookup used by IdToSociety and by loading, keyed by the counter-assigned id.
    /// </summary>
    public Dictionary<int, Society> societyDict = new Dictionary<int, Society>();
    public Dictionary<int, Family> familyDict = new Dictionary<int, Family>();
    /// <summary>
    /// Walked by the update ticker and DayUpdate. It is saved as ids and rebuilt from societyDict
    /// on load, keeping the saved order.
    /// </summary>
    public List<Society> societies = new List<Society>();
    public List<Family> families = new List<Family>();
    /// <summary>
    /// Set by Create; every static helper below dereferences it.
    /// </summary>
    public static SocietyControl I { get; set; }
    public int SpawnSocietyCount => societyDict.Count;

    /// <summary>
    /// Ticker state is saved, so update cycles carry on across a load.
    /// </summary>
    public DynamicListTicker societyUpdateTicker = new DynamicListTicker();
    public DynamicListTicker familyUpdateTicker = new DynamicListTicker();
    public Ticker nonSocietyTicker;
    public int familyIdCounter;
    public int societyIdCounter;
    public Dictionary<MapGrid, FaithDistributed> beliefMaps = new Dictionary<MapGrid, FaithDistributed>();
    /// <summary>
    /// Reused scratch set of grids guarded by live, settled societies, rebuilt on each
    /// TryCreateNewSocieties call.
    /// </summary>
    private HashSet<MapGrid> otherSocietyAreas = new HashSet<MapGrid>(256);

    public List<Society> OlympionSocieties => GetSocieties(a => a.isAlive && a.currentFaith != null && a.currentFaith.IsOlympion);
    public List<Society> OrderSocieties => societies.OrderBy(a => a.id).ToList();

    public void Create()
    {
        I = this;
        // Ids start at 1, so 0 can stand for no family in SocietyHandler.Serialize, and
        // IdToFamily(0) then returns null.
        familyIdCounter = societyIdCounter = 1;
        nonSocietyTicker = new Ticker(Level.LogicHour);
    }

    public void LogicUpdate()
    {
        // In profile mode, society updates run only while F6 is held (family updates need F7);
        // outside profile mode both always run.
        if(!Game.IsProfile || Input.GetKey(KeyCode.F6))
        {
            societyUpdateTicker.Tick(societies, Level.LogicHour, Config_Level.I.societyUpdateCycleHour, a => a.CycleUpdate());
        }
        if(!Game.IsProfile || Input.GetKey(KeyCode.F7))
        {
            // The family cycle length comes from UnitControl, scaled by the current number of
            // families.
            float familyCycleHour = UnitControl.GetFamilyCycleUpdateTriggerHourScaledByCount(families.Count, Config_Level.I.familyUpdateCycleHour);
            familyUpdateTicker.Tick(families, Level.LogicHour, familyCycleHour, a => a.CycleUpdate());
        }
        // Once every societyTryCreateCycleHour, tries to form a society and then refreshes the
        // belief map.
        nonSocietyTicker.Tick(Config_Level.I.societyTryCreateCycleHour, () =>
        {
            TryCreateNewSocieties();
            RefreshBeliefMap();
        });
    }

    public void DayUpdate()
    {
        foreach(var society in societies)
        {
            society.OnDayUpdate();
        }
        foreach(var family in families)
        {
            family.OnDayUpdate();
        }
    }

    public void RefreshBeliefMap()
    {
    }

    /// <summary>
    /// Averages over grown-up members only. Each cross-family pair adds both one-way scores, and
    /// the sum is divided by the pair count, so the result is about twice a one-way average.
    /// Example: 2 and 3 adults give 6 pairs; if every one-way score is 10, the sum is 120 and the
    /// result is 20. With no adults on either side, the divisor floors at 1 and the result is 0.
    /// Integer division truncates.
    /// </summary>
    public static int GetFamilyIntimacy(Family _family1, Family _family2, int _speciesAndSocietyIntimacy)
    {
        int intimacy = 0;
        var family1Humans = _family1.GetUnits().Where(a => a.unitLinker.IsGrowUp()).ToList();
        var family2Humans = _family2.GetUnits().Where(a => a.unitLinker.IsGrowUp()).ToList();

        for(int i = 0; i < family1Humans.Count; i++)
        {
            for(int j = 0; j < family2Humans.Count; j++)
            {
                var intimacy1 = GetHumanIntimacyScore(family1Humans[i], family2Humans[j], _speciesAndSocietyIntimacy);
                var intimacy2 = GetHumanIntimacyScore(family2Humans[j], family1Humans[i], _speciesAndSocietyIntimacy);
                intimacy += intimacy1;
                intimacy += intimacy2;
            }
        }
        intimacy /= Mathf.Max(1, family1Humans.Count * family2Humans.Count);
        return intimacy;
    }

    /// <summary>
    /// Uses the existing relationship's intimacy when the source has one toward the target.
    /// Otherwise it takes the species and society base plus a faith bonus, added only when both
    /// units have a faith, and maps the total through the intimacy table to a score. The result can
    /// differ by direction, because the relationship is looked up from the source.
    /// </summary>
    public static int GetHumanIntimacyScore(UnitBase _source, UnitBase _target, int _speciesAndSocietyIntimacy)
    {
        var relationship = _source.unitLinker.socialBehaviorHandler.GetRelationship(_target);
        if(relationship != null)
        {
            return ConfigTables.I.GetIntimacy(relationship.GetIntimacy()).score;
        }
        else
        {
            int extra = 0;
            if(_source.AttributeHandler.IsEmptyFaith == false && _target.AttributeHandler.IsEmptyFaith == false)
            {
                if(_source.AttributeHandler.currentFaith != _target.AttributeHandler.currentFaith)
                {
                    extra = Config_Level.I.differentFaithIntimacyAddition;
                }
                else
                {
                    extra = Config_Level.I.sameFaithIntimacyAddition;
                }
            }
            return ConfigTables.I.GetIntimacy(extra + _speciesAndSocietyIntimacy).score;
        }
    }

    /// <summary>
    /// 检查是否有可以形成新的社会的族群，查找合法区域判断每个族群之间的亲密度
    /// </summary>
    public void TryCreateNewSocieties()
    {
        otherSocietyAreas.Clear();
        foreach(var society in societies)
        {
            // Only alive, settled societies claim areas that block new societies.
            if(society.isAlive == false || society.isSettleDown == false)
            {
                continue;
            }
            otherSocietyAreas.AddRange(society.guardGrids);
        }
        // Candidates are families without a society, shuffled with the level RNG. Each is paired
        // with a position: its wild house centre if it has one, otherwise the Center of its units'
        // pivot positions.
        var availableFamilies = GetFamilies(f => f.society == null)
            .Shuffle(Level.I.levelRandom)
            .Select(_family =>
            (_family,
            _family.wildHouse != null ? _family.wildHouse.CenterPos :
            _family.GetUnits().Center(a => a.PivotPos)));
        var nonAreaFamilies = availableFamilies.Where(a => otherSocietyAreas.Contains(Map.I.GetMapGridWithPos(a.Item2)) == false);
        // Families on claimed grids are dropped, and at most 100 are kept, a random sample because
        // of the shuffle. This caps the pair loop below at 4950 pairs.
        var pickupFamilies = nonAreaFamilies.Take(100).ToList();

        List<(Family, Family, int)> intimacyFamilyGroups = new List<(Family, Family, int)>();
        int sameSpeciesIntimacy = Config_Level.I.humanSameSpeciesIntimacy;
        for(int i = 0; i < pickupFamilies.Count; i++)
        {
            for(int j = i + 1; j < pickupFamilies.Count; j++)
            {
                // Only pairs whose position difference has a CrossDistance below
                // societyConnectDistance are scored.
                if(Vector2IntExtend.CrossDistance(pickupFamilies[i].Item2 - pickupFamilies[j].Item2) < Config_Level.I.societyConnectDistance)
                {
                    intimacyFamilyGroups.Add((pickupFamilies[i].Item1, pickupFamilies[j].Item1,
                        GetFamilyIntimacy(pickupFamilies[i].Item1, pickupFamilies[j].Item1, sameSpeciesIntimacy)));
                }
            }
        }
        // Sorted with the highest intimacy first, so the greedy grouping links the strongest pairs
        // first.
        intimacyFamilyGroups = intimacyFamilyGroups.OrderByDescending(a => a.Item3).ToList();

        HashSet<Family> connectFamilies = new HashSet<Family>();
        List<List<Family>> distributeFamiliesList = new List<List<Family>>();
        // Places a family not yet placed into the group that already holds its partner, or into a
        // new group of one. Each family is placed once, so groups never merge. Example: pairs
        // (A,B) then (C,B) give [A], then [A,B] as B joins A's group, then [A,B,C].
        void TryAddGroup(Family _source, Family _target)
        {
            if(connectFamilies.Contains(_source) == false)
            {
                var group = distributeFamiliesList.Find(a => a.Contains(_target));
                if(group == null)
                {
                    distributeFamiliesList.Add(new List<Family>() { _source });
                }
                else
                {
                    group.Add(_source);
                }
                connectFamilies.Add(_source);
            }
        }

        foreach(var intimacyFamilyGroup in intimacyFamilyGroups)
        {
            // Pairs below createSocietyIntimacy are skipped. Since the list is sorted, every later
            // pair is skipped too.
            if(intimacyFamilyGroup.Item3 >= Config_Level.I.createSocietyIntimacy)
            {
                TryAddGroup(intimacyFamilyGroup.Item1, intimacyFamilyGroup.Item2);
                TryAddGroup(intimacyFamilyGroup.Item2, intimacyFamilyGroup.Item1);
            }
        }

        // Only groups with at least one family whose house is built or upgraded qualify. The
        // largest one is taken, and its count is compared below, so at most one society forms per
        // call.
        var maxFamilyGroup = distributeFamiliesList
            .Where(a => a.Any(b => b.House != null && b.House.IsBuildCompleteOrUpgradeFromBase))
            .MaxOf(a => a.Count, true);
        if(maxFamilyGroup.Item2 >= Config_Level.I.societyCreateFamilyCount)
        {
            var society = CreateSociety(maxFamilyGroup.Item1);
            UIManager.Instance.GetView<UI_LevelHud>().ShowTip(string.Format(Config_LocalizedText.I.societyCreateTip.Text.Text, society));
        }
    }

    /// <summary>
    /// Returns null for an id not in the dictionary.
    /// </summary>
    public static Society IdToSociety(int _id)
    {
        return I.societyDict.GetValueOrDefault(_id);
    }

    public static Family IdToFamily(int _id)
    {
        return I.familyDict.GetValueOrDefault(_id);
    }

    /// <summary>
    /// Assigns the next id and picks, with equal weights, a city-state name not used by any listed
    /// society. It registers the society before Create, then lets each family react and joins it.
    /// Init runs last, once all families are in.
    /// </summary>
    public static Society CreateSociety(List<Family> _families)
    {
        var society = new Society();
        society.id = I.societyIdCounter++;
        var cityStateNames = ConfigTables.I.cityStateNames;
        var availableCityStateNames = cityStateNames.Where(_cityStateName => I.societies.Exists(_s => _s.cityStateName == _cityStateName) == false).ToList();
        society.cityStateName = availableCityStateNames.Choose(_ => 1, Level.I.levelRandom);

        I.societyDict.Add(society.id, society);
        I.societies.Add(society);
        society.Create();
        foreach(var family in _families)
        {
            family.OnCreateSociety(society);
            society.AddFamily(family);
        }
        society.Init();
        return society;
    }

    /// <summary>
    /// Removes the society from the list walked by updates; its societyDict entry stays, so id
    /// lookups still find it.
    /// </summary>
    public static void RemoveSociety(Society _society)
    {
        I.societies.Remove(_society);
        TaskControl.I.CheckAllTaskFails();
    }

    /// <summary>
    /// A null filter returns every listed society.
    /// </summary>
    public static List<Society> GetSocieties(Func<Society, bool> _filter = null)
    {
        return I.societies.Where(a => _filter?.Invoke(a) ?? true).ToList();
    }

    /// <summary>
    /// A null society leaves the family unaffiliated, which makes it a candidate for
    /// TryCreateNewSocieties.
    /// </summary>
    public static Family CreateFamily(List<UnitBase> _parents, List<UnitBase> _children, Society _society)
    {
        Family family = new Family();
        family.id = I.familyIdCounter++;
        family.Init(_parents, _children);

        I.familyDict.Add(family.id, family);
        I.families.Add(family);

        _society?.AddFamily(family);
        return family;
    }

    /// <summary>
    /// Releases wild house and building area ownership before unregistering the family from both
    /// collections.
    /// </summary>
    public static void RemoveFamily(Family _family)
    {
        if(_family.wildHouse != null)
        {
            _family.wildHouse.CancelWildOwner();
        }
        if(_family.buildingArea != null)
        {
            _family.buildingArea.CancelOwner();
        }

        I.families.Remove(_family);
        I.familyDict.Remove(_family.id);
    }

    public static List<Family> GetFamilies(Func<Family, bool> _filter)
    {
        return I.families.Where(a => _filter?.Invoke(a) ?? true).ToList();
    }

    #region 序列化
    /// <summary>
    /// Main save record. The collections are stored as ids only, while the objects live in chunk
    /// files. The dictionary key lists decide chunk counts on load, and the list fields keep update
    /// order.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)]
        public List<int> societyDict = new List<int>();
        [ProtoBuf.ProtoMember(2)]
        public List<int> familyDict = new List<int>();

        [ProtoBuf.ProtoMember(3)]
        public List<int> societies = new List<int>();
        [ProtoBuf.ProtoMember(4)]
        public List<int> families = new List<int>();

        [ProtoBuf.ProtoMember(5)]
        public DynamicListTicker societyUpdateTicker;
        [ProtoBuf.ProtoMember(6)]
        public DynamicListTicker familyUpdateTicker;
        [ProtoBuf.ProtoMember(7)]
        public Ticker nonSocietyTicker;
        [ProtoBuf.ProtoMember(8)]
        public int familyIdCounter;
        [ProtoBuf.ProtoMember(9)]
        public int societyIdCounter;
        [ProtoBuf.ProtoMember(10)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, FaithDistributed>> beliefMaps = new List<SerializableKeyValue<Vector2IntExtend.Data, FaithDistributed>>();
    }

    /// <summary>
    /// 序列化社会数据
    /// </summary>
    /// <param name="_parentDirName">父目录路径</param>
    /// <remarks>
    /// 实现流程：
    /// 1. 收集所有社会数据并按块分割
    /// 2. 序列化每个社会块到独立文件
    /// 3. 收集所有家族数据并按块分割
    /// 4. 序列化每个家族块到独立文件
    /// 5. 序列化全局数据到主文件
    /// </remarks>
    /// <see cref="CHUNK_SIZE_SOCIETY"/>
    /// <see cref="CHUNK_SIZE_FAMILY"/>
    public void Serialize(string _parentDirName)
    {
        // The same path names the main file and is the base of the chunk file paths.
        string _path = Path.Combine(_parentDirName, nameof(SocietyControl));
        var data = new Data()
        {
            societies = societies.Select(a => a.id).ToList(),
            families = families.Select(a => a.id).ToList(),
            societyUpdateTicker = this.societyUpdateTicker,
            familyUpdateTicker = this.familyUpdateTicker,
            nonSocietyTicker = this.nonSocietyTicker,
            familyIdCounter = this.familyIdCounter,
            societyIdCounter = this.societyIdCounter,
            beliefMaps = beliefMaps.Select(a => new SerializableKeyValue<Vector2IntExtend.Data, FaithDistributed>(a.Key.gridPos.Serialize(), a.Value)).ToList()
        };
        data.societyDict = societyDict.Keys.ToList();
        var societyList = societyDict.ToList();
        // The chunk index is i divided by the size; 1200 societies give chunk_0, chunk_1 and
        // chunk_2, holding 500, 500 and 200.
        for(int i = 0; i < societyList.Count; i += CHUNK_SIZE_SOCIETY)
        {
            var chunk = societyList.Skip(i).Take(CHUNK_SIZE_SOCIETY).Select(a => new SerializableKeyValue<int, Society.Data>(a.Key, a.Value.Serialize())).ToList();
            ProtoBufTool.SaveFile(Path.Combine(_path, "Society", $"chunk_{i / CHUNK_SIZE_SOCIETY}"), new SerializableData<List<SerializableKeyValue<int, Society.Data>>>(chunk));
        }
        data.familyDict = familyDict.Keys.ToList();
        var familyList = familyDict.ToList();
        for(int i = 0; i < familyList.Count; i += CHUNK_SIZE_FAMILY)
        {
            var chunk = familyList.Skip(i).Take(CHUNK_SIZE_FAMILY).Select(a => new SerializableKeyValue<int, Family.Data>(a.Key, a.Value.Serialize())).ToList();
            ProtoBufTool.SaveFile(Path.Combine(_path, "Family", $"chunk_{i / CHUNK_SIZE_FAMILY}"), new SerializableData<List<SerializableKeyValue<int, Family.Data>>>(chunk));
        }
        ProtoBufTool.SaveFile(_path, data);
    }

    /// <summary>
    /// 反序列化社会控制系统ID数据
    /// </summary>
    /// <param name="_parentDirName">父目录名</param>
    /// <remarks>
    /// 实现流程：
    /// 1. 加载主数据文件
    /// 2. 反序列化所有社会对象ID
    /// 3. 反序列化所有家族对象ID
    /// 4. 重建ID到对象的映射关系
    /// </remarks>
    public void DeserializeId(string _parentDirName)
    {
        // This literal matches the nameof used in Serialize.
        string _path = Path.Combine(_parentDirName, "SocietyControl");
        var data = ProtoBufTool.LoadFile<Data>(_path);

        // Takes the ceiling of the key count over the chunk size, matching Serialize: 1200 keys
        // over 500 gives 3 chunks.
        int societyChunkCount = Mathf.CeilToInt(data.societyDict.Count / (float)CHUNK_SIZE_SOCIETY);
        for(int i = 0; i < societyChunkCount; i++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, Society.Data>>>>(Path.Combine(_path, "Society", $"chunk_{i}"));
            foreach(var kvp in chunk.value1)
            {
                var society = new Society();
                society.DeserializeId(kvp.value);
                // Creates empty objects under their ids, so later lookups by id resolve before
                // Deserialize fills them in.
                societyDict[kvp.key] = society;
            }
        }

        int familyChunkCount = Mathf.CeilToInt(data.familyDict.Count / (float)CHUNK_SIZE_FAMILY);
        for(int i = 0; i < familyChunkCount; i++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, Family.Data>>>>(Path.Combine(_path, "Family", $"chunk_{i}"));
            foreach(var kvp in chunk.value1)
            {
                var family = new Family();
                familyDict[kvp.key] = family;
            }
        }
    }

    /// <summary>
    /// 反序列化全局数据
    /// </summary>
    /// <param name="_parentDirName">父目录路径</param>
    /// <remarks>
    /// 实现流程：
    /// 1. 加载全局数据文件
    /// 2. 分块加载社会数据并反序列化
    /// 3. 分块加载家族数据并反序列化
    /// 4. 反序列化全局对象关系
    /// 5. 重建信仰分布地图
    /// </remarks>
    /// <see cref="CHUNK_SIZE_SOCIETY"/>
    /// <see cref="CHUNK_SIZE_FAMILY"/>
    public void Deserialize(string _parentDirName)
    {
        string _path = Path.Combine(_parentDirName, "SocietyControl");
        var data = ProtoBufTool.LoadFile<Data>(_path);

        int societyChunkCount = Mathf.CeilToInt(data.societyDict.Count / (float)CHUNK_SIZE_SOCIETY);
        for(int i = 0; i < societyChunkCount; i++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, Society.Data>>>>(Path.Combine(_path, "Society", $"chunk_{i}"));
            foreach(var kvp in chunk.value1)
            {
                // The indexer throws for an id that DeserializeId did not create, so this must run
                // after it.
                societyDict[kvp.key].Deserialize(kvp.value);
            }
        }

        int familyChunkCount = Mathf.CeilToInt(data.familyDict.Count / (float)CHUNK_SIZE_FAMILY);
        for(int i = 0; i < familyChunkCount; i++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, Family.Data>>>>(Path.Combine(_path, "Family", $"chunk_{i}"));
            foreach(var kvp in chunk.value1)
            {
                familyDict[kvp.key].Deserialize(kvp.value);
            }
        }

        // Rebuilds the lists from ids through the dictionaries, keeping the saved order.
        this.societies = data.societies.Select(a => IdToSociety(a)).ToList();
        this.families = data.families.Select(a => IdToFamily(a)).ToList();

        this.societyUpdateTicker = data.societyUpdateTicker;
        this.familyUpdateTicker = data.familyUpdateTicker;
        this.nonSocietyTicker = data.nonSocietyTicker;
        this.familyIdCounter = data.familyIdCounter;
        this.societyIdCounter = data.societyIdCounter;
        // Belief map keys are restored from grid positions through Map.I, so the map must already
        // exist.
        this.beliefMaps = data.beliefMaps.ToDictionary(a => Map.I.GetMapGridWithGridPos(a.key.Deserialize()), a => a.value);
    }

    /// <summary>
    /// Called after Deserialize. It walks the dictionary, so it reaches every registered family,
    /// not just those in the list.
    /// </summary>
    public void AfterDeserilize()
    {
        foreach(var family in familyDict.Values)
        {
            family.AfterDeserialize();
        }
    }
    #endregion
}

/// <summary>
/// Per-grid counts stored as values of beliefMaps.
/// </summary>
[ProtoBuf.ProtoContract]
public class FaithDistributed
{
    [ProtoBuf.ProtoMember(1)]
    public int olympianCount;
    [ProtoBuf.ProtoMember(2)]
    public int paganismCount;
}
