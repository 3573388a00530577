/*
 * A building area is one plot inside a society planning area. It tracks whether its biome allows
 * building, which family owns it and which building stands on it, and prices it from the area's
 * livability plus the value of the building's resources. Changes to owner or buildability add the
 * plot to, or remove it from, the society's idle residence list. The new-area constructor checks
 * buildability at once; the load constructor leaves the rest to Deserialize. References to a plot
 * are saved as a society id plus planning-area and plot indices, and resolved back through the
 * same lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public partial class BuildingArea
{
    public Society society;
    public SocietyPlanningArea planningArea;
    public Config_BuildingArea config;
    public Vector2 pos;
    public bool isBuildable;
    public Family familyOwner;
    public Building building;
    /// <summary>
    /// The base price comes from level config and drops to a tenth by integer division when the
    /// plot is unbuildable. It is then scaled by the planning area's livability and rounded.
    /// Example: base 1000 on an unbuildable plot gives 100, and livability 1.5 gives 150. A
    /// standing building adds the sum of each build resource's market sell price times its amount,
    /// times buildingPriceRatio, truncated to int.
    /// </summary>
    public int SellPrice
    {
        get
        {
            int value = 0;
            int buildingAreaPrice = Config_Level.I.residentAreaBasePrice;
            if (!isBuildable)
                buildingAreaPrice /= 10;
            value += Mathf.RoundToInt(planningArea.livability * buildingAreaPrice);
            if (building != null)
                value +=(int)( building.config.buildResources.Sum(_a=> society.resourceMarkets[_a.key.index].SellPrice*_a.value)* Config_Level.I.buildingPriceRatio);
            return value;
        }
    }
    /// <summary>
    /// Consumption tax goes on top of the sell price, so SellPrice 150 with tax 0.1 gives a
    /// BuyPrice of 165.
    /// </summary>
    public int BuyPrice => Mathf.RoundToInt(SellPrice * (1 + Config_Level.I.buildingConsumptionTax));
}
public partial class BuildingArea
{

    ///<summary>新建建築區</summary>
    public BuildingArea(Society _society, SocietyPlanningArea _planningArea, Config_BuildingArea _config, Vector2 _pos)
    {
        society = _society;
        planningArea = _planningArea;
        config = _config;
        pos = _pos;
        // isBuildable starts false, so a plot that is buildable here counts as a change; if it
        // uses the residence config it joins the idle residence list.
        UpdateBuildable();
    }
    ///<summary>Load建築區</summary>
    public BuildingArea(Society _society, SocietyPlanningArea _planningArea)
    {
        // Config, pos and the other fields stay unset until Deserialize fills them.
        society = _society;
        planningArea = _planningArea;
    }

    #region 執行方法
    /// <summary>
    /// Centres the building footprint on pos. Example: pos (10,10) with size (3,3) gives 10 - 1.5 +
    /// 0.5 = 9, so (9,9).
    /// </summary>
    private Vector2Int GetBuildPos(Config_Building _buildingConfig) => Vector2Int.RoundToInt(pos - (Vector2)_buildingConfig.Size / 2 + Vector2.one / 2);
    public bool CanBuild(Config_Building _buildingConfig) => Map.I.CanBuild(Config_Level.I.mainWorld, GetBuildPos(_buildingConfig), _buildingConfig);
    public Building SpawnNewBuilding(Config_Building _buildingConfig)
    {
        // The spawned unit is bound to this plot through SetBuildingArea, and the method returns
        // this plot's building field rather than the spawn result.
        UnitControl.I.SpawnNewBuilding(GetBuildPos(_buildingConfig), _buildingConfig).SetBuildingArea(this);
        return building;
    }
    public void Release()
    {
        // Dropping the owner may put a buildable plot back on the idle list; the Remove below then
        // takes it out again, so a released plot ends up off that list.
        CancelOwner();
        if (building != null)
            building.CancelBuildingArea();
        if (isBuildable)
            society.idleResidenceBuildingAreas.Remove(this);
    }
    public void SetOwner(Family _family)
    {
        // The plot's previous owner and the family's previous plot are cleared first, so each
        // family holds one plot and each plot one family; freed buildable plots return to the idle
        // list.
        CancelOwner();
        _family.buildingArea?.CancelOwner();
        familyOwner = _family;
        // Taking a plot also makes the family give up its wild house.
        if (familyOwner.wildHouse != null)
            familyOwner.wildHouse.CancelWildOwner();
        familyOwner.buildingArea = this;
        if (isBuildable)
            society.idleResidenceBuildingAreas.Remove(this);
    }
    public void CancelOwner()
    {
        // Nothing happens when the plot has no owner.
        if (familyOwner != null)
        {
            familyOwner.buildingArea = null;
            familyOwner = null;
            if (isBuildable)
                society.idleResidenceBuildingAreas.Add(this);
        }
    }
    public void UpdateBuildable()
    {
        // This local shadows the field, so only a real change triggers the updates below.
        bool isBuildable = config.CheckBiome(Vector2Int.RoundToInt(pos), society);
        if (isBuildable != this.isBuildable)
        {
            this.isBuildable = isBuildable;
            // The standing building is passed back to UnitControl whenever buildability flips.
            if (building != null)
                UnitControl.I.ActiveBuilding(building);
            if (config == ConfigTables.I.residenceBuildingArea)
            {
                if (isBuildable && familyOwner == null)
                    society.idleResidenceBuildingAreas.Add(this);
                if (!isBuildable && familyOwner == null)
                    society.idleResidenceBuildingAreas.Remove(this);
            }
        }
    }
    #endregion
}
public partial class BuildingArea
{
    [ProtoContract]
    public partial class Data
    {
        [ProtoMember(1)] public string config;
        [ProtoMember(2)] public Vector2Extend.Data pos;
        [ProtoMember(3)] public bool isBuildable;
        [ProtoMember(4)] public int familyOwner;
        [ProtoMember(5)] public int building;
    }
    #region 序列化方法
    /// <summary>
    /// Owner and building are stored as ids, with 0 when absent. Deserialize resolves them through
    /// SocietyControl and UnitControl lookups.
    /// </summary>
    public Data Serialize()
    {
        Data data = new Data();
        data.config = config.Serialize();
        data.pos = pos.Serialize();
        data.isBuildable = isBuildable;
        data.familyOwner = familyOwner?.id ?? 0;
        data.building = building?.unitHandler?.id ?? 0;
        return data;
    }
    public void Deserialize(Data data)
    {
        config = ConfigExtend.Deserialize<Config_BuildingArea>(data.config);
        pos = data.pos.Deserialize();
        isBuildable = data.isBuildable;
        familyOwner = SocietyControl.IdToFamily(data.familyOwner);
        // The cast gives null when the id resolves to a unit that is not a Building.
        building = UnitControl.I.IdToUnit(data.building) as Building;
    }

    //建築區參照序列化
    [ProtoContract]
    public class RefData
    {
        [ProtoMember(1)] public int society;
        [ProtoMember(2)] public int planningArea;
        [ProtoMember(3)] public int buildingArea;
    }
    /// <summary>
    /// The planning area and plot are saved as list positions, so they only resolve correctly when
    /// the loaded lists keep the same order.
    /// </summary>
    public RefData SerializeRef()
    {
        RefData data = new RefData();
        data.society = society?.id ?? 0;
        data.planningArea = society.planningAreas.IndexOf(planningArea);
        data.buildingArea = planningArea.buildingAreas.IndexOf(this);
        return data;
    }
    public static BuildingArea DeserializeRef(RefData data)
    {
        // A missing reference yields no plot.
        if (data == null)
            return null;
        return SocietyControl.IdToSociety(data.society).planningAreas[data.planningArea].buildingAreas[data.buildingArea];
    }
    #endregion
}
