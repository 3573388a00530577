using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Keeps one society's abilities in effect. Setup turns on every state effect and then builds a
/// listener or fires a one-shot effect for each trigger ability. Release undoes both, and it should
/// follow a matching Setup.
/// </summary>
public class SocietyAbilityHandler {
	public Society society;
	public IAbilityEffector effector;
	public List<SocietyAbility> societyAbilities;

	/// <summary>
	/// Keyed by the ability so that deactivating a Hold_SocietyUnit state effect can find and
	/// release the same listener its activation created.
	/// </summary>
	public Dictionary<SocietyAbility,AnyUnitCountListener> anyUnitCountListeners = new();
	public List<AnyUnitTriggerTimingListener> anyUnitTriggerTimingListeners = new();
	public SocietyAbilityHandler(Society _society,IAbilityEffector _effector, List<SocietyAbility> _societyAbilities) {
		society = _society;
		effector = _effector;
		societyAbilities = _societyAbilities;
	}

	/// <summary>
	/// State effects are applied before triggers are wired. With _isDeserialize set, Setup-type
	/// one-shot effects are skipped so a loaded game does not fire them again, while listeners are
	/// still rebuilt for Deserialize to fill.
	/// </summary>
	public void Setup(bool _isDeserialize) {
		ActiveState();

		for (int i = 0; i < societyAbilities.Count; i++) {
			int index = i;
			// ability and societyTriggerEntry are locals of each iteration, so each listener's
			// lambda fires the effects of its own ability.
			var ability = societyAbilities[index];
			if(!ability.triggerEffect) continue;

			var societyTriggerEntry = ability.triggerEntry.Entry;

			switch (societyTriggerEntry.Type) {
				case SocietyTriggerType.Setup: {
					// A failed chance roll uses continue, which skips to the next ability because
					// it sits inside the for loop.
					if (_isDeserialize || !Level.I.rogueRandom.Random(societyTriggerEntry.parameters[0].prob.GetProb())) continue;

					AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, society:society,effector:effector);
				}
					break;
				// The parameters are read by position: 0 is the unit selector, 1 the timing
				// entries, 2 the unit condition and 3 the chance. Only units whose Society is this
				// society are passed on to the callback.
				case SocietyTriggerType.UnitTriggerTiming_TriggerUnitSelf: {
					var listener = new AnyUnitTriggerTimingListener(societyTriggerEntry.parameters[0].unitSelector,
						societyTriggerEntry.parameters[1].UnitTriggerTimingEntries, _onTrigger: (_unit, _target) => {
							UnitCondition condition = societyTriggerEntry.parameters[2].unitCondition;

							// The condition is checked before the roll, so units that fail it do
							// not draw from rogueRandom. The effect receives the triggering unit,
							// and _target is not used.
							if(!_unit.CheckUnitCondition(condition.attributeRequestGroups,condition.biomeFlag)) return;

							if (!Level.I.rogueRandom.Random(societyTriggerEntry.parameters[3].prob.GetProb())) {
								return;
							}

							AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, _unit, society: society, effector: effector);
						},_checkUnit:_unit=>_unit.Society == society);
					listener.Init();
					// The list order follows the ability order. Serialize and Deserialize pair
					// entries by that position.
					anyUnitTriggerTimingListeners.Add(listener);
				}
					
					break;
			}
		}
	}

	/// <summary>
	/// DisActiveState already releases and removes the count listeners of Hold_SocietyUnit
	/// abilities. The loop that follows releases any entries still left before both collections are
	/// cleared.
	/// </summary>
	public void Release() {
		DisActiveState();

		foreach (var valuePair in anyUnitCountListeners) {
			valuePair.Value.Release();
		}

		anyUnitCountListeners.Clear();
		
		foreach (var anyUnitTriggerTimingListener in anyUnitTriggerTimingListeners) {
			anyUnitTriggerTimingListener.Release();
		}
		
		anyUnitTriggerTimingListeners.Clear();
	}
	
	public void ActiveState() {
		for (int i = 0; i < societyAbilities.Count; i++) {
			var ability = societyAbilities[i];
			if (ability.stateEffect) {
				StateEffect(ability, true);
			}
		}
	}

	/// <summary>
	/// Every Hold_SocietyUnit ability must have an active listener in the dictionary, or the
	/// indexer throws KeyNotFoundException. For that reason this call has to follow ActiveState.
	/// </summary>
	public void DisActiveState() {
		for (int i = 0; i < societyAbilities.Count; i++) {
			var ability = societyAbilities[i];
			if (ability.stateEffect) {
				StateEffect(ability, false);
			}
		}
	}

	/// <summary>
	/// The same entries are passed with sign 1 on activation and -1 on removal, so a Hold_Society
	/// effect is reversed with what applied it.
	/// </summary>
	public void StateEffect(SocietyAbility _ability, bool _active) {
		var stateSign= _active ? 1 : -1;
		var societyStateEntry = _ability.stateEffectEntry.Entry;

		switch (societyStateEntry.Type) {
			case SocietyStateType.Hold_Society:
				AbilityControl.I.EffectToSociety(societyStateEntry.parameters[0].EffectToSocietyEntries, society, stateSign,new EffectCallback(effector));
				break;
			case SocietyStateType.Hold_SocietyUnit:
				// Parameter 0 is the selector, 1 the unit count and 2 the unit effects.
				// Dictionary.Add throws on a duplicate key, so activating the same ability twice
				// without deactivating it in between fails.
				if (_active) {
					var countListener = new AnyUnitCountListener(societyStateEntry.parameters[0].unitSelector,societyStateEntry.parameters[1].unitCount, 
						_onCount: tuple => {
							AbilityControl.I.EffectToUnit(societyStateEntry.parameters[2].EffectToUnitEntries, tuple.Item1, tuple.Item2,new EffectCallback(effector));
						},_checkUnit:_unit=>_unit.Society == society);
					anyUnitCountListeners.Add(_ability,countListener);
				} else {
					anyUnitCountListeners[_ability].Release();
					anyUnitCountListeners.Remove(_ability);
				}
				break;
		}
	}

	#region SERIALIZE

	/// <summary>
	/// No ability keys are stored. Each list is written in its enumeration order and read back
	/// purely by position.
	/// </summary>
	public Data Serialize() {
		return new Data() {
			anyUnitCountListeners = anyUnitCountListeners.Select(_a => _a.Value.Serialize()).ToList(),
			anyUnitTriggerTimingListeners = anyUnitTriggerTimingListeners.Select(_a => _a.Serialize()).ToList(),
		};
	}

	/// <summary>
	/// Setup must have rebuilt the listeners, in the same ability order, before this runs. Entries
	/// are paired by index, and extras on either side are ignored.
	/// </summary>
	public void Deserialize(Data data) {
		var keys = anyUnitCountListeners.Keys.ToList();
		for (int i = 0; i < anyUnitCountListeners.Count && i < data.anyUnitCountListeners.Count; i++) {
			anyUnitCountListeners[keys[i]].Deserialize(data.anyUnitCountListeners[i]);
		}

		for (int i = 0; i < anyUnitTriggerTimingListeners.Count && i < data.anyUnitTriggerTimingListeners.Count; i++) {
			anyUnitTriggerTimingListeners[i].Deserialize(data.anyUnitTriggerTimingListeners[i]);
		}
	}
	
	[ProtoContract]
	public class Data {
		[ProtoMember(1)] public List<AnyUnitCountListener.Data> anyUnitCountListeners = new();
		[ProtoMember(2)] public List<AnyUnitTriggerTimingListener.Data> anyUnitTriggerTimingListeners = new();

	}

	#endregion
} 


/// <summary>
/// A container of per-society modifiers, unlock sets, event callbacks and counters. It has no logic
/// of its own.
/// </summary>
public class SocietyLinker {
	/// <summary>
	/// Keyed by a building and occupation pair, so one ValueModifier applies to that occupation
	/// within that building only.
	/// </summary>
	public Dictionary<(Config_Building, Config_Occupation), ValueModifier> buildingOccupationCountDict = new();
	public ValueModifier soldierCount = new ValueModifier();
	public HashSet<Config_Building> unlockBuildings = new HashSet<Config_Building>();
	public HashSet<Config_Occupation> unlockOccupations = new HashSet<Config_Occupation>();
	public HashSet<Config_Gathering> unlockGatherings = new HashSet<Config_Gathering>();
	public HashSet<Config_Recipe> unlockRecipes = new HashSet<Config_Recipe>();
	public HashSet<Config_Building> collectFaithPointBuildings = new HashSet<Config_Building>();
	public Dictionary<Config_BuildingArea,List<BiomeFlag>> buildingRemoveBuildFlagDict = new Dictionary<Config_BuildingArea,List<BiomeFlag>>();

	public Action OnDead { get; set; }
	public Action OnWar { get; set; }
	public Action OnSocietyChange { get; set; }
	public Action<UnitBase> OnUnitJoinSociety { get; set; }

	public ValueModifier godPowerHealSpeed = new ValueModifier();
	public ValueModifier godAbilityRange = new ValueModifier();
	public ValueModifier techResearchAroundSpeed = new ValueModifier();
	public ValueModifier techResearchSpeed = new ValueModifier();

	public List<SerializableData<string, ValueModifier, LocalizeText, bool>> getFaithPoint = new List<SerializableData<string, ValueModifier, LocalizeText, bool>>();
	public List<Building> getFaithPointBuildings = new List<Building>();

	public Dictionary<Config_Building, ValueModifier> buildingCountDict = new();
	public Dictionary<Config_Building, ValueModifier> buildingCraftSpeedDict = new();

	public Dictionary<Config_Occupation, ValueModifier> occupationCountDict = new();

	public int homosexCounter = 0;
	public Dictionary<Config_Gender, int> multiplyCoupleCounterDict = new();

	public ValueModifier buildingCraftSpeed = new ValueModifier();
	public ValueModifier buildingDensity = new ValueModifier();

	public ValueModifier presetBuildingCount = new ValueModifier();
	public ValueModifier resourceNodeGrowSpeed = new ValueModifier();
	public ValueModifier resourceNodeDensity = new ValueModifier();
	public ValueModifier buildingResourceCost = new ValueModifier();

	public ValueModifier holdGatheringInverval = new ValueModifier();
	public ValueModifier holdGatheringEffectRange = new ValueModifier();
}

/// <summary>
/// A city's territory as a set of map grids. Wall and door positions are derived again whenever
/// that set changes.
/// </summary>
public class CityData {
	public Society holder;

	public HashSet<MapGrid> mapGrids = new HashSet<MapGrid>();
	public HashSet<Vector2Int> wallPoses = new HashSet<Vector2Int>();
	public HashSet<Vector2Int> doorPoses = new HashSet<Vector2Int>();
	
	
	/// <summary>
	/// For example, 30 wall buildings over 40 wall positions gives 0.75, which is compared with the
	/// configured ratio. With no wall positions the float division gives NaN (false) or Infinity
	/// (true).
	/// </summary>
	public bool IsAlmostBuildComplete=> (float)holder.wallBuildings.Count / wallPoses.Count>Config_Level.I.cityWallBuildCompleteRatio;

	public int level;
	/// <summary>
	/// level is one-based, so level 1 reads cityConfigs[0] and level 0 would throw.
	/// </summary>
	public CityConfig CityConfig => Config_Level.I.cityConfigs[level - 1];

	/// <summary>
	/// The step between wall points in map points. All wall and door positions lie on this lattice,
	/// offset from grid pivots.
	/// </summary>
	public const int WALL_SIZE = 4;
	
	/// <summary>
	/// The passed set itself is stored, not a copy. Mutating it later changes mapGrids without
	/// recomputing the walls.
	/// </summary>
	public void SetNewMapGrid(HashSet<MapGrid> _newGrids) {
		//移除不再的
		foreach (var mapGrid in mapGrids) {
			if (!_newGrids.Contains(mapGrid)) {
				OnMapGridChange(mapGrid, false);
			}
		}
		//增加新的
		foreach (var mapGrid in _newGrids) {
			if (!mapGrids.Contains(mapGrid)) {
				OnMapGridChange(mapGrid, true);
			}
		}
		
		mapGrids = _newGrids;
		
		GenWallPoses();
	}
	
	private void OnMapGridChange(MapGrid _mapGrid,bool _isAdd) {
		
	}
	 
	 /// <summary>
	 /// Passing an empty set leaves both wallPoses and doorPoses empty.
	 /// </summary>
	 public void Clear() {
		 SetNewMapGrid(new HashSet<MapGrid>());
	 }

	 /// <summary>
	 /// First every grid's interior lattice is collected, plus one lattice row just beyond each
	 /// edge or corner that has no neighbouring city grid. The ring one step outside that set then
	 /// becomes the wall.
	 /// </summary>
	 void GenWallPoses() {
		 HashSet<Vector2Int> poses = new HashSet<Vector2Int>();

		 int gridSize = Config_Level.I.gridSize;

		 
		 //遍历自己的每个grid
		 foreach (var mapGrid in mapGrids) {
			 //遍历每个边缘
			 
			 //内圈的墙
			 for (int i = 0; i < gridSize; i+=WALL_SIZE) {
				 for (int j = 0; j < gridSize; j+=WALL_SIZE) {
					 // Offsets run 0, 4, 8 and up to below gridSize on both axes. A gridSize of 16
					 // gives 16 points per grid.
					 Vector2Int wallPos =mapGrid.PivotPointPos+ new Vector2Int(i,j);
					 poses.Add(wallPos);
				 }
			 }
			 
			 if (!mapGrids.Contains(Map.I.GetMapGridWithGridPos(mapGrid.gridPos+Vector2Int.right))) {
				 for (int j = 0; j < gridSize; j+=WALL_SIZE) {
					 // The interior stops at gridSize-4, so gridSize is one lattice step past the
					 // right edge, matching the -WALL_SIZE used on the left.
					 Vector2Int wallPos =mapGrid.PivotPointPos+Vector2Int.right*gridSize+Vector2Int.up*j ;
					 poses.Add(wallPos);
				 }
			 }
			 
			 if (!mapGrids.Contains(Map.I.GetMapGridWithGridPos(mapGrid.gridPos+Vector2Int.up))) {
				 for (int i = 0; i < gridSize; i+=WALL_SIZE) {
					 Vector2Int wallPos =mapGrid.PivotPointPos+Vector2Int.up*gridSize+Vector2Int.right*i ;
					 poses.Add(wallPos);
				 }
			 }
			 
			 if (!mapGrids.Contains(Map.I.GetMapGridWithGridPos(mapGrid.gridPos+Vector2Int.left))) {
				 for (int j = 0; j < gridSize; j+=WALL_SIZE) {
					 Vector2Int wallPos =mapGrid.PivotPointPos+Vector2Int.left*WALL_SIZE+Vector2Int.up*j ;
					 poses.Add(wallPos);
				 }
			 }
			 
			 if (!mapGrids.Contains(Map.I.GetMapGridWithGridPos(mapGrid.gridPos+Vector2Int.down))) {
				 for (int i = 0; i < gridSize; i+=WALL_SIZE) {
					 Vector2Int wallPos =mapGrid.PivotPointPos+Vector2Int.down*WALL_SIZE+Vector2Int.right*i ;
					 poses.Add(wallPos);
				 }
			 }
			 
			 // Corners are added only when the diagonal grid is absent, so a convex corner of the
			 // territory still gets its outer point.
			 if (!mapGrids.Contains(Map.I.GetMapGridWithGridPos(mapGrid.gridPos+Vector2Int.one))) {
				 Vector2Int wallPos =mapGrid.PivotPointPos+Vector2Int.one*gridSize;
				 poses.Add(wallPos);
			 }
			 
			 if (!mapGrids.Contains(Map.I.GetMapGridWithGridPos(mapGrid.gridPos+new Vector2Int(-1,1)))) {
				 Vector2Int wallPos =mapGrid.PivotPointPos+new Vector2Int(0,1)*gridSize+new Vector2Int(-1,0)*WALL_SIZE;
				 poses.Add(wallPos);
			 }
			 
			 if (!mapGrids.Contains(Map.I.GetMapGridWithGridPos(mapGrid.gridPos+new Vector2Int(-1,-1)))) {
				 Vector2Int wallPos =mapGrid.PivotPointPos+new Vector2Int(-1,-1)*WALL_SIZE;
				 poses.Add(wallPos);
			 }

			 if (!mapGrids.Contains(Map.I.GetMapGridWithGridPos(mapGrid.gridPos+new Vector2Int(1,-1)))) {
				 Vector2Int wallPos =mapGrid.PivotPointPos+new Vector2Int(1,0)*gridSize+new Vector2Int(0,-1)*WALL_SIZE;
				 poses.Add(wallPos);
			 }
		 }

		 //扩张几次
		 int tryExpandTimes = 1;
		 HashSet<Vector2Int> inner = null;
		 // Each pass sets inner to the previous set and grows a copy by one lattice step in all
		 // eight directions. With one pass, inner is the set from the loop above.
		 for (int i = 0; i < tryExpandTimes; i++) {
			 inner = poses;
			 poses = new HashSet<Vector2Int>(inner);
			 foreach (var baseWallPos in inner) {
				 foreach (var dir in Map.EIGHT_DIRS) {
					 var wallPos = baseWallPos + dir* WALL_SIZE;
					 if(!inner.Contains(wallPos))
					 	poses.Add(wallPos);
				 }
			 }
		 }
		 
		 // poses began as a copy of inner, so this removal leaves only the newly grown ring as the
		 // wall.
		 foreach (var innerPos in inner) {
			 poses.Remove(innerPos);
		 }
		 
		 wallPoses =poses;

		 doorPoses = GenerateDoorFromWalls(wallPoses);
	 }

		 // 根据城墙位置生成门的位置
	private HashSet<Vector2Int> GenerateDoorFromWalls(HashSet<Vector2Int> _wallPoses,int _minWallLength = 5, int _doorInterval = 8) {
		HashSet<Vector2Int> doors = new HashSet<Vector2Int>();
		HashSet<Vector2Int> checkedWalls = new HashSet<Vector2Int>();
		
		// checkedWalls is shared by both axes, so a point reached while walking either axis is not
		// used as a start later. The start itself is not marked, but rescanning a line repeats the
		// same door positions, which the set absorbs.
		foreach (var wallPos in _wallPoses) {
			// 只检查未访问过的城墙点
			if (checkedWalls.Contains(wallPos)) continue;
			
			// 检查两个轴向的延伸
			foreach (var dir in new Vector2Int[] { Vector2Int.right, Vector2Int.up }) {
				// 找这条城墙线的端点和长度
				Vector2Int current = wallPos;
				int forwardLength = 0;
				int backwardLength = 0;
				
				// 向正方向延伸计算长度
				while (true) {
					var nextPos = current + dir * (forwardLength + 1)*WALL_SIZE;
					if (!_wallPoses.Contains(nextPos)) break;
					forwardLength++;
					checkedWalls.Add(nextPos);
				}
				
				// 向负方向延伸计算长度
				while (true) {
					var prevPos = current - dir * (backwardLength + 1)*WALL_SIZE;
					if (!_wallPoses.Contains(prevPos)) break;
					backwardLength++;
					checkedWalls.Add(prevPos);
				}
				
				// 计算这条城墙线的总长度
				int totalLength = forwardLength + backwardLength + 1;
				
				// 如果这条线够长，在上面添加门
				if (totalLength >= _minWallLength) {
					// 计算应该添加多少个门
					int doorCount = Mathf.Max(1, totalLength / _doorInterval);
					float doorSpacing = (float)totalLength / (doorCount + 1);
					
					// 计算线段起点位置(最负方向的端点)
					Vector2Int lineStart = current - dir * backwardLength*WALL_SIZE;
					
					// 添加均匀分布的门
					for (int i = 1; i <= doorCount; i++) {
						Vector2Int doorPos = lineStart + Mathf.RoundToInt(i * doorSpacing)*WALL_SIZE * dir;
						doors.Add(doorPos);
					}
				}
			}
		}
		
		return doors;
	}

	#region SERIALIZE

	/// <summary>
	/// Grids are stored by their grid positions and the holder by id. Walls and doors are stored
	/// rather than recomputed on load.
	/// </summary>
	public Data Serialize() {
		return new Data() {
			holder = holder.id,
			level = level,
			mapGrids = mapGrids.Select(_a => _a.gridPos.Serialize()).ToList(),
			wallPoses = wallPoses.ToList().Serialize(),
			doorPoses = doorPoses.ToList().Serialize()
		};
	}

	/// <summary>
	/// Resolves references through IdToSociety and Map.I, so both must be able to answer when this
	/// runs.
	/// </summary>
	public void Deserialize(Data data) {
		holder = data.holder.IdToSociety();
		level = data.level;
		mapGrids = data.mapGrids.Select(_a=>Map.I.GetMapGridWithGridPos(Vector2IntExtend.Deserialize(_a))).ToHashSet();
		wallPoses = data.wallPoses.Deserialize().ToHashSet();
		doorPoses = data.doorPoses.Deserialize().ToHashSet();
	}


	[ProtoContract]
	public class Data {
		[ProtoMember(1)] public int holder;
		[ProtoMember(2)] public int level;

		[ProtoMember(3)] public List<Vector2IntExtend.Data> mapGrids = new List<Vector2IntExtend.Data>();
		[ProtoMember(4)] public List<Vector2IntExtend.Data> wallPoses = new List<Vector2IntExtend.Data>();
		[ProtoMember(5)] public List<Vector2IntExtend.Data> doorPoses = new List<Vector2IntExtend.Data>();
	}

	#endregion
}

/// <summary>
/// Plain saved values with no logic. totalIntimacy is stored on its own and not computed from the
/// other fields here.
/// </summary>
[ProtoContract]
public class SocietyRelationship {
	[ProtoMember(1)] public float mood;
	[ProtoMember(2)] public float cultivateIntimacy;
	[ProtoMember(3)] public float saveHourTime;
	[ProtoMember(4)] public float faithIntimacy;
	[ProtoMember(5)] public float cantSettleDownIntimacy;
	[ProtoMember(6)] public float expandIntimacy;
	[ProtoMember(7)] public float totalIntimacy;
	
}

public class ResourceMarketData {
	public Config_Resource resource;

	public bool isFound;

	public int productionQuantity;
	public int costQuantity;
	public int existingQuantity;
	
	public float priceRatio;
	
	/// <summary>
	/// For example, basePrice 10 at priceRatio 1.26 gives 12.6, which rounds to 13.
	/// </summary>
	public int SellPrice =>Mathf.RoundToInt(resource.basePrice*priceRatio);
	/// <summary>
	/// With discount 0.2 and tax 0.1, 10 × 1.26 × 0.8 × 1.1 = 11.088, which rounds to 11.
	/// </summary>
	public int GetBuyPrice(float _discount=0f) => Mathf.RoundToInt(
		resource.basePrice * priceRatio*(1-_discount)*(1+resource.commodityType.consumptionTax));

	/// <summary>
	/// Leaves resource null and priceRatio 0, for Deserialize to fill in.
	/// </summary>
	public ResourceMarketData() {
		
	}

	public ResourceMarketData(Config_Resource _resource) {
		resource = _resource;
		priceRatio = 1;
	}
	
	/// <summary>
	/// No range check is done here, so callers decide whether enough stock exists. Taking stock out
	/// does not set isFound.
	/// </summary>
	public void GetOut(int _count) {
		existingQuantity -= _count;
		costQuantity += _count;
	}

	/// <summary>
	/// A resource counts as found from its first put-in onward.
	/// </summary>
	public void PutIn(int _count) {
		isFound = true;
		existingQuantity += _count;
		productionQuantity += _count;
	}

	/// <summary>
	/// Each call moves priceRatio halfway to the target, so a target of 2 from 1 gives 1.5 and then
	/// 1.75. The forecasts treat the counts as covering priceUpdateHour hours. With 12 used,
	/// priceUpdateHour 6 and hourToDay 24 that is 48 per day, which moves a forecast of 20 to
	/// round(28.4) = 28.
	/// </summary>
	public void UpdatePrice(int _humanCount) {
		var totalResourceCount = existingQuantity - costQuantity+productionQuantity;
		priceRatio = Mathf.Lerp(priceRatio, resource.GetPriceRatio(_humanCount, totalResourceCount), 0.5f);
		
		costQuantityPredictValue = Mathf.RoundToInt(Mathf.Lerp(costQuantityPredictValue,
			(float)costQuantity / Config_Level.I.priceUpdateHour *Config_Level.I.hourToDay,0.3f));
		productionQuantityPredictValue= Mathf.RoundToInt(Mathf.Lerp(productionQuantityPredictValue, 
			(float)productionQuantity / Config_Level.I.priceUpdateHour*Config_Level.I.hourToDay,0.3f));
		
		// The counters are reset so that the next call sees only the interval since this one.
		costQuantity= productionQuantity=0;
	}
	
	public int costQuantityPredictValue;
	public int productionQuantityPredictValue;

	#region SERIALIZE

	public Data Serialize() {
		// The null check covers instances built with the parameterless constructor.
		return new Data() {
			resource = resource?.Serialize(), isFound = isFound, productionQuantity = productionQuantity,
			costQuantity = costQuantity, existingQuantity = existingQuantity, priceRatio = priceRatio,
			costQuantityPredictValue = costQuantityPredictValue, productionQuantityPredictValue = productionQuantityPredictValue
		};
	}

	public void Deserialize(Data data) {
		resource = ConfigExtend.Deserialize<Config_Resource>(data.resource);
		isFound = data.isFound;
		productionQuantity = data.productionQuantity;
		costQuantity = data.costQuantity;
		existingQuantity = data.existingQuantity;
		priceRatio = data.priceRatio;
		costQuantityPredictValue = data.costQuantityPredictValue;
		productionQuantityPredictValue = data.productionQuantityPredictValue;
	}
	
	[ProtoContract]
	public class Data {
		[ProtoMember(1)] public string resource;
		[ProtoMember(2)] public bool isFound;
		[ProtoMember(3)] public int productionQuantity;
		[ProtoMember(4)] public int costQuantity;
		[ProtoMember(5)] public int existingQuantity;
		[ProtoMember(6)] public float priceRatio;
		[ProtoMember(7)] public int costQuantityPredictValue;
		[ProtoMember(8)] public int productionQuantityPredictValue;
	}

	#endregion
}

/// <summary>
/// A weighted link between two buildings of a society, with the map points its road covers.
/// </summary>
public class RoadEdge {
	public Society society;
	public Building a;
	public Building b;
	public float w;
	public List<MapPoint> roadPoints = new List<MapPoint>();

	public RoadEdge() {
		
	}
	
	public RoadEdge(Society _society,Building a, Building b, float _w) {
		society = _society;
		this.a = a;
		this.b = b;
		w = _w;
	}

	#region SERIALIZE

	public Data Serialize() {
		// A missing building or linker is saved as id 0. On load, as Building then gives null when
		// the unit is not a building.
		return new Data() {
			society = society.id, a = a?.unitLinker?.GetID()??0, b = b?.unitLinker?.GetID()?? 0, w = w, roadPoints = roadPoints.Select(_c => _c.pos.Serialize()).ToList()
		};
	}

	public void Deserialize(Data data) {
		society = data.society.IdToSociety();
		a = UnitControl.I.IdToUnit(data.a) as Building;
		b = UnitControl.I.IdToUnit(data.b) as Building;
		w = data.w;
		roadPoints= data.roadPoints.Select(_c => Map.I.GetMapPoint(Vector2IntExtend.Deserialize(_c))).ToList();
	}
	
	[ProtoContract]
	public class Data {
		[ProtoMember(1)] public int society;
		[ProtoMember(2)] public int a;
		[ProtoMember(3)] public int b;
		[ProtoMember(4)] public float w;
		[ProtoMember(5)] public List<Vector2IntExtend.Data> roadPoints = new();

	}

	/// <summary>
	/// The reference is positional. society.roadEdges must hold the same order on load as it did on
	/// save.
	/// </summary>
	public RefData SerializeRef() {
		return new RefData() {
			society = society?.id ?? 0,roadEdge = society.roadEdges.IndexOf(this)
		};
	}

	public static RoadEdge DeserializeRef(RefData data) {
		// A null reference loads as no edge.
		if (data == null) return null;
		return data.society.IdToSociety().roadEdges[data.roadEdge];
	}

    [ProtoContract]
    public class RefData {
		[ProtoMember(1)] public int society;
		[ProtoMember(2)] public int roadEdge;
	}

	#endregion
}
