/*
 * Turns the live state of a society into a `Society.Data` snapshot and rebuilds its identity part
 * from one. Serialize flattens links to other objects into plain values. Grids become their
 * `gridPos` data, and units and buildings become `unitHandler.id` or `ID` values. Dictionaries
 * become lists of key-value pairs, and the current research node becomes its index in `techNodes`.
 * DeserializeId is a first, shallow pass: it restores `id` and creates planning areas and road
 * edges in saved order, so that the saved entries can later be matched to objects by position. It
 * reads nothing else from the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class Society : IReadable, IAbilityEffector
{
	#region IRead
	/// <summary>
	/// Builds a new `Data` object on each call and copies each field in one object initializer.
	/// Only ids, grid positions, indices and value fields are written, never object references.
	/// Restoring the links therefore needs the referenced humans, buildings and grids to be found
	/// again by those values.
	/// </summary>
	public Society.Data Serialize()
	{
		// Optional values are saved as null: `centerGrid`, `cityStateName`, `currentFaith` and
		// `alreadyIssueTasks`. `curResearchTechNode` uses `IndexOf`, so it is -1 when no node is
		// being researched or the node is not in `techNodes`. For example, the third node saves as
		// 2. The guard unit, building and need-build lists drop null entries first, so a live list
		// of 5 with one null saves 4 ids.
		var data = new Society.Data
		{
			id = id,
			occupyGrids = occupyGrids.Select(a => a.gridPos.Serialize()).ToList(),
			buildableGrids = buildableGrids.Select(a => a.gridPos.Serialize()).ToList(),
			planningAreaGrids = planningAreaGrids.Select(a => a.gridPos.Serialize()).ToList(),
			wildGrids = wildGrids.Select(a => a.gridPos.Serialize()).ToList(),
			guardGrids = guardGrids.Select(a => a.gridPos.Serialize()).ToList(),
			planningAreas = planningAreas.Select(a => a.Serialize()).ToList(),
			idleResidenceBuildingAreas = idleResidenceBuildingAreas.Select(a => a.SerializeRef()).ToList(),
			cityDatas = cityDatas.Select(a => a.Serialize()).ToList(),
			techNodes = techNodes.Select(a => a.Serialize()).ToList(),
			curResearchTechNode = techNodes.IndexOf(curResearchTechNode),
			curSelectTechNodeIndex = curSelectTechNodeIndex,
			tempGrids = tempGrids.Select(a => a.gridPos.Serialize()).ToList(),
			centerGrid = centerGrid != null ? centerGrid.gridPos.Serialize() : null,
			age = age,
			eventLogs = eventLogs.Serialize(),
			cityStateName = cityStateName?.Serialize(),
			buildTicker = buildTicker,
			selectTechNodeTicker = selectTechNodeTicker,
			refreshTechNodeTicker = refreshTechNodeTicker,
			presetBuildings = presetBuildings.Select(a => a.unitHandler.id).ToList(),
			families = families.Select(a => a.id).ToList(),
			relationshipDict = relationshipDict.Select(a => new SerializableKeyValue<int, SocietyRelationship>(a.Key.id, a.Value)).ToList(),
			wallBuildings = wallBuildings.Select(a => new SerializableKeyValue<Vector2IntExtend.Data, int>(a.Key.Serialize(), a.Value.unitHandler.id)).ToList(),
			faithCountDict = faithCountDict.Select(a => new SerializableKeyValue<string, int>(a.Key?.Serialize(), a.Value)).ToList(),
			currentFaith = currentFaith?.Serialize(),
			priceUpdateTicker = priceUpdateTicker,
			lastTaskHourTime = lastTaskHourTime,
			isCanIssueTask = isCanIssueTask,
			issueTaskRefreshTimes = issueTaskRefreshTimes,
			alreadyIssueTasks = alreadyIssueTasks?.Select(a => a.Serialize()).ToList(),
			beastAttackCount = beastAttackCount,
			societyStates = societyStates.Select(a => a.Serialize()).ToList(),
			planPublicBuildings = planPublicBuildings.Select(a => new SerializableKeyValue<string, int>(a.Key.Serialize(), a.Value)).ToList(),
			deadHumanDict = deadHumanDict.Select(a => new SerializableKeyValue<DamageSourceType, int>(a.Key, a.Value)).ToList(),
			gridTurbulencetDict = gridTurbulencetDict.Select(a => new SerializableKeyValue<string, ListData<SerializableKeyValue<Vector2IntExtend.Data, float>>>(a.Key.Serialize(), a.Value.Select(b => new SerializableKeyValue<Vector2IntExtend.Data, float>(b.Key.gridPos.Serialize(), b.Value)).ToList())).ToList(),
			societyStyle = societyStyle.Serialize(),
			resourceMarkets = resourceMarkets.Select(a => a.Serialize()).ToArray(),
			roadEdgeCreateTicker = roadEdgeCreateTicker,
			roadEdgeUpdateTicker = roadEdgeUpdateTicker,
			roadEdges = roadEdges.Select(a => a.Serialize()).ToList(),
			isAlive = isAlive,
			isSettleDown = isSettleDown,
			cantSettleDown = cantSettleDown,
			isWar = isWar,
			isCanSelectTechNode = isCanSelectTechNode,
			isFirstSelectTechNode = isFirstSelectTechNode,
			curSelectTechNodeInterval = curSelectTechNodeInterval,
			isHighlight = isHighlight,
			isSelected = isSelected,
			humans = humans.Select(a => a.unitHandler.id).ToList(),
			adults = adults.Select(a => a.unitHandler.id).ToList(),
			occupationDatas = occupationDatas.Select(a => new SerializableData<string, List<int>>(a.Key.Serialize(), a.Value.Select(b => b.unitHandler.id).ToList())).ToList(),
			guardUnits = guardUnits.Where(a => a != null).Select(a => a.ID).ToList(),
			buildBuildings = buildBuildings.Where(a => a != null).Select(a => a.unitHandler.id).ToList(),
			occupyBuildings = occupyBuildings.Where(a => a != null).Select(a => a.unitHandler.id).ToList(),
			occupyBuildingDatas = occupyBuildingDatas.Select(a => new SerializableData<string, List<int>>(a.Key.Serialize(), a.Value.Where(b => b != null).Select(c => c.unitHandler.id).ToList())).ToList(),
			needBuildBuildings = needBuildBuildings.Where(a => a != null).Select(a => a.ID).ToList(),
			buildQueueBuildCountWall = buildQueueBuildCountWall,
			buildQueueBuildCountResidence = buildQueueBuildCountResidence,
			buildQueueBuildCountPublic = buildQueueBuildCountPublic,
			buildQueueNeedCountWall = buildQueueNeedCountWall,
			buildQueueNeedCountResidence = buildQueueNeedCountResidence,
			buildQueueNeedCountPublic = buildQueueNeedCountPublic,
			techValue = techValue,
			lifeTimePerHuman = lifeTimePerHuman,
			totalBattlePower = totalBattlePower,
			battlePowerPerHuman = battlePowerPerHuman,
			totalWealth = totalWealth,
			wealthPerHuman = wealthPerHuman,
			totalFood = totalFood,
			foodPerHuman = foodPerHuman,
			priceIndex = priceIndex,
			middleWealth = middleWealth,
			maxBuildingDict = maxBuildingDict.Select(a => new SerializableData<string, int>(a.Key.Serialize(), a.Value)).ToList(),
			maxOccupationDict = maxOccupationDict.Select(a => new SerializableData<string, int>(a.Key.Serialize(), a.Value)).ToList(),
			uiOccupations = uiOccupations.Select(a => a.Serialize()).ToList(),
			uiBuildings = uiBuildings.Select(a => a.Serialize()).ToList(),
		};
		// The returned object holds fresh lists made by `ToList`/`ToArray`, so changing those
		// lists later does not change the society's own collections.
		return data;
	}
	/// <summary>
	/// Only `id`, `planningAreas` and `roadEdges` are assigned here. Every other field keeps
	/// whatever value the object already had.
	/// </summary>
	public void DeserializeId(Society.Data data)
	{
		id = data.id;
		// This replaces any existing planning areas with one new area per saved entry, in the same
		// order.
		planningAreas = data.planningAreas.Select(a => 
		{
			// Each area is created with this society as its owner before its own ids are read.
			var temp = new SocietyPlanningArea(this);
			// Hands the saved entry to the area so that it restores its own ids.
			temp.DeserializeId(a);
			// Returns the filled area so that the list keeps the saved index order.
			return temp;
		}).ToList();
		// Creates one blank `RoadEdge` per saved entry and ignores the entry's contents. Three
		// saved edges give three empty edges at indices 0 to 2, ready to be filled later by
		// position.
		roadEdges = data.roadEdges.Select(_ => new RoadEdge()).ToList();
	}
	#endregion
}
