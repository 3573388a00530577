/*
 * Saves a planning area as its config, grid positions, per-plot data, abandon ticker and
 * livability. Loading runs in two steps. DeserializeId first creates one blank plot per saved
 * plot, so index-based plot references can resolve; Deserialize then fills the config, the grids
 * and each plot in order. The ticker is assigned by reference in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public partial class SocietyPlanningArea
{
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public string config;
        [ProtoMember(2)] public List<Vector2IntExtend.Data> mapGrids = new List<Vector2IntExtend.Data>();
        [ProtoMember(3)] public List<BuildingArea.Data> buildingAreas = new List<BuildingArea.Data>();
        [ProtoMember(4)] public Ticker abandonTicker;
        [ProtoMember(5)] public float livability;
    }
    #region 序列化方法
    public Data Serialize()
    {
        Data data = new Data();
        data.config = config.Serialize();
        data.mapGrids = mapGrids.Select(a => Vector2IntExtend.Serialize(a.gridPos)).ToList();
        data.buildingAreas = buildingAreas.Select(a => a.Serialize()).ToList();
        data.abandonTicker = abandonTicker;
        data.livability = livability;
        return data;
    }
    public void DeserializeId(Data data)
    {
        buildingAreas = data.buildingAreas.Select(_ => new BuildingArea(society, this)).ToList();
    }
    public void Deserialize(Data data)
    {
        config = ConfigExtend.Deserialize<Config_SocietyPlanningArea>(data.config);
        // Grid positions are turned back into live map grids through the map.
        mapGrids = data.mapGrids.Select(a => Map.I.GetMapGridWithGridPos(Vector2IntExtend.Deserialize(a))).ToList();
        // The loop runs over the plots that DeserializeId created, so it must run first on the
        // same data or no plot is filled.
        for (int i = 0; i < buildingAreas.Count; i++)
            buildingAreas[i].Deserialize(data.buildingAreas[i]);
        abandonTicker = data.abandonTicker;
        livability = data.livability;
    }
    #endregion
}
