/*
 * Runs timed invasion rounds and tracks pagan abilities and ships. Create registers the singleton
 * and ends the round on game over. LogicUpdate, run each logic tick, counts down the pagan-event
 * warning, fires the round's scheduled events in order as their hour offsets pass, and when the
 * round's duration has passed ends it and starts the next round index. RoundStart loads that
 * round's data and updates the active abilities, while PaganStart spawns pagan units into a
 * society and loads them onto transport ships. Serialize saves this state; DeserializeId must run
 * before Deserialize so saved ability ids resolve to objects.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;


public class PaganInvadeControl
{
    public static PaganInvadeControl I { get; set; }
    
    public int roundIndex;
    public float roundStartTime;
    public int eventIndex;
    public float eventTimer;
    public bool IsPaganEvent { get; set; }
    public PaganInvadeRuntimeData roundInvadeData;
    /// <summary>
    /// Hours since the round began divided by duration times hourToDay. Example: duration 2,
    /// hourToDay 24 and 12 hours passed give 0.25. Returns 0 when no round is active.
    /// </summary>
    public float PaganInvadeProgress => roundInvadeData == null ? 0 : (Level.I.hourTime - roundStartTime) / (roundInvadeData.duration * Config_Level.I.hourToDay);

    public List<Ship> paganShips = new List<Ship>();

    /// <summary>
    /// Starts at 1 and only increases, so ids of removed abilities are never reused. It is saved,
    /// so ids made after a load do not collide with restored ones.
    /// </summary>
    public int paganAbilityIdCounter = 1;
    /// <summary>
    /// Holds the same abilities as paganAbilities. Add and Remove keep the two collections in step.
    /// </summary>
    public Dictionary<int, PaganAbility> paganAbilitiesDict = new Dictionary<int, PaganAbility>();
    public List<PaganAbility> paganAbilities = new List<PaganAbility>();
    
    public void Create()
    {
        I = this;

        // Each call to Create adds another game-over subscription.
        Level.I.levelLinker.OnGameOver += () => { RoundEnd(); };
    }

    public void LogicUpdate()
    {
        if (Level.I.IsGameOver)
        {
            return;
        }

        // eventTimer drops by Level.LogicHour each tick and clears the warning flag when it
        // reaches zero. A timer already at zero leaves the flag unchanged.
        if (IsPaganEvent && eventTimer > 0)
        {
            eventTimer -= Level.LogicHour;

            if (eventTimer <= 0)
            {
                IsPaganEvent = false;
            }
        }

        // roundInvadeData is null between rounds, after RoundEnd, or when no data exists for the
        // round index. A zero-duration round neither fires events nor ends.
        if (roundInvadeData == null || roundInvadeData.duration == 0)
        {
            return;
        }

        float invadeStartTime = Level.I.hourTime - roundStartTime;

        // An exception from an event is logged, so the round-end check below still runs on this
        // tick.
        try
        {
            // At most one event fires per tick. Example: with events at offsets 1 and 1.5 both
            // already passed, the first fires on this tick and the second on the next.
            if (eventIndex < roundInvadeData.events.Count)
            {
                SerializableKeyValue<float, PaganEvent> ele = roundInvadeData.events[eventIndex];
                if (ele.key * Config_Level.I.hourToDay < invadeStartTime)
                {
                    ele.value.TriggerEvent();
                    eventIndex++;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
        

        // If RoundStart finds no data for the next index, roundInvadeData stays null and later
        // ticks return early at the check above.
        if (roundInvadeData.duration * Config_Level.I.hourToDay < invadeStartTime)
        {
            RoundEnd();

            roundIndex++;
            RoundStart();
        }
    }

    public void RoundStart()
    {
        // A null result leaves roundStartTime and eventIndex holding the previous round's values.
        roundInvadeData = Level.I.processNodeData.GetPaganInvadeData(roundIndex);
        if (roundInvadeData == null)
        {
            return;
        }

        roundStartTime = Level.I.hourTime;
        eventIndex = 0;

        // For each ability, abilities that conflict with it under the same faith are removed
        // first. It is then added only if not already active, so a repeated ability is not
        // duplicated across rounds.
        foreach (PaganAbility ele in roundInvadeData.abilities)
        {
            foreach (Config_PaganAbility config in ele.config.conflictAbilities)
            {
                RemovePaganAbility(config, ele.faith);
            }
            
            if (GetActivePaganAbility(ele.config, ele.faith) == null)
            {
                AddPaganAbility(ele.config, ele.faith);
            }
        }
        
        UIManager.Instance.GetView<UI_LevelHud>().UpdateRoundInvadeData();
    }

    public PaganAbility GetActivePaganAbility(Config_PaganAbility _config, Config_Faith _faith)
    {
        // Matches on the config and faith pair, so the same config under another faith counts as a
        // separate ability.
        return paganAbilities.Find((a) => a.config == _config && a.faith == _faith);
    }

    public void RoundEnd()
    {
        roundInvadeData = null;
        
        UIManager.Instance.GetView<UI_LevelHud>().UpdateRoundInvadeData();
    }

    public void TriggerEvent(Config_PaganEvent _event, int _effectIndex, UnitBase _unit, Vector2Int? _pos, Society _society, Config_Faith _faith)
    {
        PaganEventAbility paganEventAbility = _event.paganEventAbilities[_effectIndex];
        if (paganEventAbility.triggerDelayUnitFX)
        {
            ObjectPoolManager.Instance.Get<ManualFX>(paganEventAbility.triggerDelayUnitFX).OnEnable((a) =>
            {
                // The effect and sound below are placed at _unit.ViewPos, so both need a unit.
                a.transform.position = _unit.ViewPos;
            });
        }

        if (paganEventAbility.triggerDelaySound != null)
        {
            SoundManager.Instance.PlaySoundEffect(paganEventAbility.triggerDelaySound).OnEnable((a) =>
            {
                a.transform.position = _unit.ViewPos;
            });
        }
        
        // A null _pos is passed on as a null map point; otherwise the grid position is turned into
        // its map point.
        AbilityControl.I.TriggerEffect(paganEventAbility.effectEntries.Entries, _unit, _pos == null ? null : Map.I.GetMapPoint(_pos.Value), _society, _faith);
    }

    public PaganAbility IdToPaganAbility(int _id)
    {
        // Returns null for an unknown id.
        return paganAbilitiesDict.GetValueOrDefault(_id);
    }

    public void AddPaganAbility(Config_PaganAbility _config, Config_Faith _faith)
    {
        PaganAbility paganAbility = new PaganAbility()
        {
            config = _config,
            faith = _faith,
        };

        // The id is assigned before Init. The ability goes into the collections only after its
        // passive handler is set up.
        paganAbility.id = paganAbilityIdCounter++;
        paganAbility.Init();
        paganAbility.passiveAbilityHandler.Setup(false);
        paganAbilitiesDict.Add(paganAbility.id, paganAbility);
        paganAbilities.Add(paganAbility);
    }

    public void RemovePaganAbility(Config_PaganAbility _config, Config_Faith _faith)
    {
        // Only the first match is removed. It is released before being dropped from both
        // collections.
        PaganAbility paganAbility = paganAbilities.Find((a) => a.config == _config && a.faith == _faith);
        if (paganAbility != null)
        {
            paganAbility.Release();
            paganAbilitiesDict.Remove(paganAbility.id);
            paganAbilities.Remove(paganAbility);
        }
    }
    
    /// <summary>
    /// Recursive. A captain occupation spawns followers of leadOccupation, and a follower that is
    /// itself a captain spawns its own. _onSpawnUnit runs on every unit right after its occupation
    /// is set, before it is linked as a follower. Captain and follower each gain 20 cultivate
    /// intimacy toward the other.
    /// </summary>
    static UnitBase SpawnPagan(Config_Occupation _occupation, System.Action<UnitBase> _onSpawnUnit)
    {
        UnitBase captain = UnitControl.I.SpawnNewHuman();
        captain.unitLinker.occupationHandler.SetOccupation(_occupation);
        _onSpawnUnit?.Invoke(captain);

        WarBehaviorHandler captainWarData = captain.unitLinker.warBehaviorHandler;
        if (_occupation.IsCaptain)
        {
            _occupation.leadCount.ForEach(_ =>
            {
                UnitBase lead = SpawnPagan(_occupation.leadOccupation, _onSpawnUnit);
                captainWarData.AddFollower(lead);
                
                captain.unitLinker.socialBehaviorHandler.GetOrCreateRelationship(lead).ModifyCultivateIntimacy(20);
                lead.unitLinker.socialBehaviorHandler.GetOrCreateRelationship(captain).ModifyCultivateIntimacy(20);
            });
        }
        
        return captain;
    }

    public void PaganStart(List<SerializableKeyValue<Config_Occupation, int>> _paganOccupations, bool _isSameWithExistSociety, Config_Faith _faith)
    {
        Society selfSociety = null;
        if (_isSameWithExistSociety)
        {
            // When asked to join an existing society, a random society already holding this faith
            // is picked. If none exists, or joining was not requested, a new empty society is
            // created.
            var societies = SocietyControl.GetSocieties((a) => a.currentFaith == _faith);
            if (societies.Count > 0)
            {
                selfSociety = societies.Random(Level.I.levelRandom);
            }
        }
        
        if (selfSociety == null)
        {
            selfSociety = SocietyControl.CreateSociety(new List<Family>());
        }

        List<MapGrid> validGrids = null;
        // A settled society spawns on its occupied Ground grids, or on any occupied grid if none
        // is Ground. An unsettled one uses the most livable grid expanded three steps in eight
        // directions within the same land group.
        if (selfSociety.isSettleDown)
        {
            validGrids = selfSociety.occupyGrids.Where((a) => a.CenterLandGroup.layer == TilemapLayer.Ground).ToList();
            if (validGrids.Count == 0)
            {
                validGrids = selfSociety.occupyGrids.ToList();
            }
        }
        else
        {
            MapGrid currentGrid = Level.I.GetMostLivableGrid(Map.I.multiLandPath.LandGroups, selfSociety);
            MultiLandPath.LandGroup currentLandGroup = currentGrid.CenterLandGroup;
            validGrids = Map.I.GetExpandMapGrids(new List<MapGrid>(){currentGrid}, 3, Map.EIGHT_DIRS, (a) => a.CenterLandGroup == currentLandGroup).ToList();
        }

        bool isMultiLand = validGrids.Any((a) => a.CenterLandGroup.layer != TilemapLayer.Ground);

        Ship ship = null;
        int shipUnitCount = 0;
        Vector2Int spawnPos = (Vector2Int)Level.I.levelRandom.Range(Map.I.BoundsInt.min, Map.I.BoundsInt.max);
        for (int i = 0; i < _paganOccupations.Count; i++)
        {
            SerializableKeyValue<Config_Occupation, int> ele = _paganOccupations[i];

            for (int n = 0; n < ele.value; n++)
            {
                // A ship is created when none is open, each one on a random valid grid, and is
                // tracked until it leaves the main world.
                if (ship == null)
                {
                    spawnPos = validGrids.Random(Level.I.levelRandom).CenterPointPos;
                    ship = UnitControl.I.SpawnTransportShip(spawnPos);
                    paganShips.Add(ship);

                    RegisterPaganShip(ship);
                }

                void ArrangeUnitToShip(Ship _ship, Society _selfSociety, Config_Occupation _occupation, Config_Faith _faith)
                {
                    // Devotion starts from the lower bound of the configured range and is adjusted
                    // by the pagan invade ability modifier.
                    int devotion = AbilityControl.AbilityLinker.paganInvadeDevotion.Modify(Config_Level.I.paganInitalFaithDevotion.range.x);
                    SpawnPagan(_occupation, (_unit) =>
                    {
                        _unit.AttributeHandler.ModifyFaithDevotion(_faith, devotion, true);
                        // Every spawned unit, followers included, appears at the ship's pivot and
                        // is added to its itinerary.
                        _unit.unitLinker.SpawnInMainWorld(_ship.unitLinker.GetPivotPos(), true);

                        Family family = _unit.unitLinker.GetFamily();
                        if (_selfSociety != null)
                        {
                            _selfSociety.AddFamily(family);
                            _selfSociety.GetResources(Config_Level.I.paganInitalResources);
                            // The family's money is set to a random value in the configured range,
                            // replacing what it had.
                            family.money = Level.I.levelRandom.Range(Config_Level.I.paganInitalMoneyRange.x, Config_Level.I.paganInitalMoneyRange.y);
                        }
                        else
                        {
                            family.GetResources(Config_Level.I.paganInitalResources);
                        }
                        _unit.unitLinker.HealAllStatus();
                        
                        _ship.AddToItinerary(_unit);

                        // Counts every spawned unit, followers included, because the callback runs
                        // for each unit SpawnPagan creates.
                        shipUnitCount++;
                    });

                }
                
                ArrangeUnitToShip(ship, selfSociety, ele.key, _faith);

                // A ship closes once it holds more than 20 units. A captain's followers are
                // counted in the same call, so one ship can go well past 21. Example: a count of
                // 19 plus a captain with three followers reaches 23 before the next ship opens.
                if (shipUnitCount > 20)
                {
                    ship = null;
                    shipUnitCount = 0;
                }
            }
        }

        // Refreshed once after every family has joined, rather than per unit.
        selfSociety.UpdateRefs();
        selfSociety.UpdateFaith();
    }

    void RegisterPaganShip(Ship _ship)
    {
        // Keeps paganShips limited to ships still in the main world.
        _ship.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            paganShips.Remove(_ship);
        });
    }

    public Data Serialize()
    {
        // Ships and list abilities are saved by id. Ability data is saved keyed by id, so the load
        // can rebuild shared instances.
        return new Data()
        {
            roundIndex = roundIndex,
            eventIndex = eventIndex,
            roundStartTime = roundStartTime,
            isPaganEvent = IsPaganEvent,
            paganShips = paganShips.Select((a) => a.ID).ToList(),
            paganAbilityIdCounter = paganAbilityIdCounter,
            paganAbilitiesDict = paganAbilitiesDict.Select((a) => new SerializableKeyValue<int, PaganAbility.Data>(a.Key, a.Value.Serialize())).ToList(),
            paganAbilities = paganAbilities.Select((a) => a.id).ToList(),
            roundInvadeData = roundInvadeData?.Serialize()
        };
    }

    public void DeserializeId(Data data)
    {
        // Creates an empty PaganAbility for each saved id and replaces the whole dictionary.
        // Deserialize then fills these objects in place.
        paganAbilitiesDict =
            data.paganAbilitiesDict.ToDictionary((a) => a.key, (_) => new PaganAbility());
    }

    public void Deserialize(Data data)
    {
        // Abilities held before the load are released before the list is replaced.
        foreach (PaganAbility ele in paganAbilities)
        {
            ele.Release();
        }
        
        roundIndex = data.roundIndex;
        eventIndex = data.eventIndex;
        IsPaganEvent = data.isPaganEvent;
        // The timer is not saved, so a warning showing at save time runs for one pagan event's
        // span (2 hours) after loading instead of staying on.
        eventTimer = IsPaganEvent ? 2f : 0f;
        roundStartTime = data.roundStartTime;
        paganShips = data.paganShips.Select((a) => UnitControl.I.IdToUnit(a) as Ship).ToList();
        foreach (Ship ele in paganShips)
        {
            RegisterPaganShip(ele);
        }
        
        paganAbilityIdCounter = data.paganAbilityIdCounter;
        foreach (SerializableKeyValue<int,PaganAbility.Data> ele in data.paganAbilitiesDict)
        {
            paganAbilitiesDict.GetValueOrDefault(ele.key)?.Deserialize(ele.value);
        }
        // Rebuilt through the dictionary, so the list and the dictionary share the same instances.
        paganAbilities = data.paganAbilities.Select((a) => IdToPaganAbility(a)).ToList();
        
        if (data.roundInvadeData != null)
        {
            roundInvadeData = new PaganInvadeRuntimeData();
            roundInvadeData.Deserialize(data.roundInvadeData);
        }
        else
        {
            roundInvadeData = null;
        }
        
        UIManager.Instance.GetView<UI_LevelHud>().UpdateRoundInvadeData();
    }

    /// <summary>
    /// Protobuf field numbers identify the saved fields. Renumbering them stops existing saves from
    /// loading correctly.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int roundIndex;
        [ProtoMember(2)]
        public int eventIndex;
        [ProtoMember(3)]
        public float roundStartTime;
        [ProtoMember(4)]
        public List<int> paganShips = new List<int>();
        [ProtoMember(5)]
        public bool isPaganEvent;
        [ProtoMember(6)]
        public int paganAbilityIdCounter;
        [ProtoMember(7)]
        public List<SerializableKeyValue<int,PaganAbility.Data>> paganAbilitiesDict = new List<SerializableKeyValue<int, PaganAbility.Data>>();
        [ProtoMember(8)]
        public List<int> paganAbilities = new List<int>();
        [ProtoMember(9)]
        public PaganInvadeRuntimeData.Data roundInvadeData;
    }
}
