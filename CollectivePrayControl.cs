using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using System;

public class CollectivePrayControl
{
    public static CollectivePrayControl I { get; set; }
    public int collectivePrayCounter;
    public Ticker prayTicker;
    public Dictionary<Vector2Int,CollectivePrayData> prayDatas=new Dictionary<Vector2Int,CollectivePrayData>();
    public void Create()
    {
        I = this;
        prayTicker = new Ticker(Level.LogicHour);
    }
    public void LogicUpdate()
    {
        prayTicker.Tick(Config_Level.I.normalActionDuration, () =>
        {
            // The callback returns true for a group it has just started and false for any other
            // group.
            prayDatas.ForEach(_data => 
            {
                if(_data.Value.autoStart && _data.Value.IsAllReady)
                {
                    // One coin flip per group, so all members face the same side: left when true,
                    // right otherwise.
                    bool direction = RandomExtend.Random(Level.I.levelRandom,0.5f);

                    foreach(KeyValuePair<UnitBase,Vector2Int> u in _data.Value.unitDatas)
                    {
                        // Units without a society or a current faith get no prayer behaviour, but
                        // they are still ended from the group below.
                        if(u.Key.Society!=null)
                        {
                            if(u.Key.Society.currentFaith!=null)
                            {
                                u.Key.unitLinker.ExecutePersonalBehavior(new PersonalBehaviorData()
                                {
                                    pos = u.Value,
                                    facePos = u.Value + (direction ? Vector2Int.left : Vector2Int.right),
                                    behavior = Config_Level.I.prayBehavior,
                                    faith = u.Key.Society.currentFaith,
                                    personalBehaviorType = PersonalBehaviorType.CollectivePray,
                                    collectivePrayCount = _data.Value.unitDatas.Count
                                });
                            }
                        }
                        // Every member of a started group is ended from it, whether or not it
                        // began praying.
                        u.Key.unitLinker.EndCollectivePray(_data.Value);
                    }

                    return true;
                }
                return false;
            });
            
        });
    }
    public CollectivePrayData GetOrCreateCollectivePrayData(Vector2Int _pos,bool _autoStart)
    {
        // The key is snapped to the nearest standable ground tile, so two requests that snap to
        // the same tile share one group.
        Vector2Int nearestPos = Map.I.FindNearestStandablePos(TilemapLayer.Ground, _pos, Vector2Int.one);
        if (prayDatas.ContainsKey(nearestPos))
        {
            return prayDatas[nearestPos];
        }
        else
        {
            CollectivePrayData prayData = new CollectivePrayData()
            {
                id = collectivePrayCounter++,
                centerPos = nearestPos,
                startHour = Level.I.hourTime,

                autoStart = _autoStart
            };
            prayDatas.Add(nearestPos , prayData);
            return prayData;
        }
    }
    public CollectivePrayData StartPray(UnitBase _unit, float _minRange, CollectivePrayData _prayData)
    {
        CollectivePrayData prayData = _prayData;
        if (prayData == null)
        {
            // With no group given, the unit joins the first group it is not already in that has a
            // member within cross distance 15 of it. Otherwise a new auto-start group is made at
            // the unit's pivot.
            var pair = prayDatas.FirstOrDefault(a => !a.Value.unitDatas.ContainsKey(_unit) && a.Value.unitDatas.Any(_unitData => Vector2IntExtend.CrossDistance(_unitData.Key.PivotPos - _unit.PivotPos) < 15));
            if (pair.Value != null)
            {
                prayData = pair.Value;
            }
            else
            {
                prayData = GetOrCreateCollectivePrayData(_unit.PivotPos, true);
            }
        }
        Vector2Int newPos = GetNewPos(prayData.centerPos, _minRange);
        // Dictionary.Add throws ArgumentException if this unit is already in the group, for
        // example when it is passed a group it has already joined.
        prayData.unitDatas.Add(_unit, newPos);    

        return prayData;
    }

    public void StopPray(UnitBase _unit,CollectivePrayData _prayData=null)
    {
        // This local list hides the field of the same name; it holds the one group given, or every
        // group.
        List<CollectivePrayData> prayDatas=new List<CollectivePrayData>();
        if (_prayData != null)
            prayDatas.Add(_prayData);
        else
            prayDatas.AddRange(this.prayDatas.Values);

        foreach (CollectivePrayData c in prayDatas)
        {
            if(c.unitDatas.ContainsKey(_unit))
            {
                // The unit is ended from the group before it is removed from the group's member
                // list.
                _unit.unitLinker.EndCollectivePray(c);
                c.unitDatas.Remove(_unit);
            }
        }
    }

    public Vector2Int GetNewPos(Vector2Int _centerPos, float _minRange)
    {
        //找到身边的空格子
        HashSet<Vector2Int> oldPosHash = prayDatas[_centerPos].unitDatas.Select(a => a.Value).ToHashSet();
        List<Vector2Int> path= Map.I.FindPath(_centerPos, (_pos) =>
        {
            // A goal tile must be unblocked, free, and farther than _minRange from the centre.
            // With _minRange 1, orthogonal neighbours have distance exactly 1 and fail, while
            // diagonal ones at about 1.414 pass.
            return !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground) && !oldPosHash.Contains(_pos) && (_pos - _centerPos).magnitude > _minRange;
        }, (_pos) =>
        {
            return !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground);
        }, Map.EIGHT_DIRS, Vector2Int.one, 100);
        if(path!=null)
        {
            return path.Last();       
        }

        // If no free tile is found, a tile a member already holds is picked at random, so two
        // units can share a spot.
        return oldPosHash.Random(Level.I.levelRandom);
    }


    public CollectivePrayData IdToData(int _id)
    {
        // When no group has the id, FirstOrDefault returns a default pair whose Value is null.
        return prayDatas.FirstOrDefault(a => a.Value.id == _id).Value; 
    }

    public Data Serialize()
    {
        return new Data()
        {
            collectivePrayCounter=collectivePrayCounter,
            prayDatas=prayDatas.Select(a=>new SerializableKeyValue<Vector2IntExtend.Data, CollectivePrayData.Data>(a.Key.Serialize(),a.Value.Serialize())).ToList(),
            prayTicker=prayTicker
        };
    }

    public void DeserializeId(Data _data)
    {
        // This replaces the whole dictionary, dropping any existing groups, and gives each rebuilt
        // group only its id so that references by id can resolve before the full data is read.
        prayDatas = _data.prayDatas.ToDictionary(a => a.key.Deserialize(), a => new CollectivePrayData() { id=a.value.id });
    }
    public void Deserialize(Data _data)
    {
        collectivePrayCounter = _data.collectivePrayCounter;
        foreach (var c in _data.prayDatas)
        {
            // The indexer needs DeserializeId to have run on the same data first; a key it did not
            // create throws KeyNotFoundException.
            prayDatas[c.key.Deserialize()].Deserialize(c.value);
        }

        prayTicker = _data.prayTicker;
    }

    /// <summary>
    /// The ProtoMember numbers are the saved field tags; renumbering them would stop saves that
    /// already exist from loading correctly.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int collectivePrayCounter;
        [ProtoMember(2)]
        public List<SerializableKeyValue< Vector2IntExtend.Data,CollectivePrayData.Data>> prayDatas=new List<SerializableKeyValue<Vector2IntExtend.Data, CollectivePrayData.Data>>();
        [ProtoMember(3)]
        public Ticker prayTicker;
    }
}
