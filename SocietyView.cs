/*
 * Shows a society's territory on the map as pooled sign objects, one per grid cell, kept in
 * currentSigns by grid position. Setup binds a society and subscribes UpdateView to its
 * onViewGridChange event. Release unsubscribes and hands every sign back to the pool. UpdateView
 * compares the wanted cells with the shown signs: it takes signs for new cells, releases signs
 * whose cells are gone, then recolors each sign and tells it which of its four neighbours belong
 * to the same territory. Settled societies use occupyGrids and unsettled ones use tempGrids, and
 * signs exist only while the level's map view type is Society.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;

public class SocietyView : MonoBehaviour, IPoolObjectHandler
{
    public GameObject signPrefab;

    /// <summary>
    /// Maps each displayed grid position to its sign; UpdateView checks these keys so no cell gets
    /// a second sign.
    /// </summary>
    public Dictionary<Vector2Int, MapSign> currentSigns = new Dictionary<Vector2Int, MapSign>();

    public Society society;

    /// <summary>
    /// Editor debug switch read by OnDrawGizmosSelected to outline guard, buildable and occupied
    /// cells.
    /// </summary>
    [NonSerialized]
    public bool drawOccupyGrid;

    /// <summary>
    /// Editor debug switch that makes OnDrawGizmosSelected draw each planning area's footprint.
    /// </summary>
    [NonSerialized]
    public bool drawPlanningAreas;


    /// <summary>
    /// Subscribes before the first UpdateView so later grid changes keep the signs in step; pair
    /// each call with Release, since each call adds another subscription.
    /// </summary>
    public void Setup(Society _society)
    {
        society = _society;
        society.onViewGridChange += UpdateView;
        UpdateView();
    }

    public void Release()
    {
        if (society != null)
        {
            society.onViewGridChange -= UpdateView;
        }
        society = null;
        Clear();
    }

    public void Clear()
    {
        foreach (var signData in currentSigns)
        {
            ObjectPoolManager.Instance.Release<Transform>(signData.Value.transform);
        }
        currentSigns.Clear();
    }

    /// <summary>
    /// Polled every frame, so leaving the society map view removes all signs; UpdateView rebuilds
    /// them the next time it runs in that view.
    /// </summary>
    private void Update()
    {
        if (Level.I.CurMapViewType != MapViewType.Society)
        {
            Clear();
        }
    }

    /// <summary>
    /// Early return when the view type is not Society, so nothing is drawn that Update would clear
    /// straight away.
    /// </summary>
    public void UpdateView()
    {
        if (Level.I.CurMapViewType != MapViewType.Society)
        {
            return;
        }

        // Settled societies show their occupied cells; the else branch shows the temporary cells
        // of a society that has not settled yet.
        if (society.isSettleDown)
        {
            foreach (var grid in society.occupyGrids)
            {
                if (!currentSigns.ContainsKey(grid.gridPos))
                {
                    // The pooled sign is placed at the cell centre at the thumbnail height, sized
                    // to one grid cell, and recorded in currentSigns inside this callback.
                    ObjectPoolManager.Instance.Get<Transform>(signPrefab).OnEnable(_obj =>
                    {
                        var signView = _obj.GetComponent<MapSign>();
                        _obj.position = new Vector3(grid.CenterPointViewPos.x, Art_Level.I.thumbY, grid.CenterPointPos.y);
                        var spriteRenderer = _obj.GetComponent<SpriteRenderer>(); 
                        signView.SetSize(Vector2.one * Config_Level.I.gridSize);
                        currentSigns.Add(grid.gridPos, signView);
                    }).StartUpImmediately();
                }
            }
            // Second pass: a sign whose cell is no longer in occupyGrids goes back to the pool,
            // and the callback returns true for exactly those entries and false for the signs that
            // stay.
            currentSigns.ForEach(_signData =>
            {
                MapGrid grid = Map.I.GetMapGridWithGridPosWithoutCheck(_signData.Key);
                if (!society.occupyGrids.Contains(grid))
                {
                    ObjectPoolManager.Instance.Release<Transform>(_signData.Value.transform);
                    return true;
                }
                return false;
            });

            foreach (var signData in currentSigns)
            {
                var color = society.societyStyle.color;
                // Alpha starts at 0.3 and gains 0.2 for every almost-built city that covers this
                // cell, so a cell inside two such cities ends at 0.7.
                color.a = 0.3f;
                var grid = Map.I.GetMapGridWithGridPosWithoutCheck(signData.Key);
                foreach (var cityData in society.cityDatas)
                {
                    if(cityData.IsAlmostBuildComplete)
                    {
                        if(cityData.mapGrids.Contains(grid))
                        {
                            color.a += 0.2f;
                        }
                    }
                }
                signData.Value.SetColor(color, society.isSelected, society.isHighlight);
                // A flag is true when the neighbouring cell exists on the map and belongs to this
                // society; the four flags go to the sign with the selection and highlight state.
                bool n = Map.I.GetMapGridWithGridPos(signData.Key + Vector2Int.up) is { } tempGridN && tempGridN.society == society;
                bool s = Map.I.GetMapGridWithGridPos(signData.Key + Vector2Int.down) is { } tempGridS && tempGridS.society == society;
                bool w = Map.I.GetMapGridWithGridPos(signData.Key + Vector2Int.left) is { } tempGridW && tempGridW.society == society;
                bool e = Map.I.GetMapGridWithGridPos(signData.Key + Vector2Int.right) is { } tempGridE && tempGridE.society == society;
                signData.Value.UpdateView(society.isSelected, society.isHighlight, n, s, w, e);
            }
        }
        else
        {
            // The same three passes as the settled branch, driven by tempGrids instead of
            // occupyGrids.
            foreach (var grid in society.tempGrids)
            {
                if (!currentSigns.ContainsKey(grid.gridPos))
                {
                    ObjectPoolManager.Instance.Get<Transform>(signPrefab).OnEnable(_obj =>
                    {
                        var signView = _obj.GetComponent<MapSign>();
                        _obj.position = new Vector3(grid.CenterPointViewPos.x, Art_Level.I.thumbY, grid.CenterPointPos.y);
                        var spriteRenderer = _obj.GetComponent<SpriteRenderer>();
                        signView.SetSize(Vector2.one * Config_Level.I.gridSize);
                        currentSigns.Add(grid.gridPos, signView);
                    }).StartUpImmediately();
                }
            }
            currentSigns.ForEach(_signData =>
            {
                MapGrid grid = Map.I.GetMapGridWithGridPosWithoutCheck(_signData.Key);
                if (!society.tempGrids.Contains(grid))
                {
                    ObjectPoolManager.Instance.Release<Transform>(_signData.Value.transform);
                    return true;
                }
                return false;
            });

            foreach(var signData in currentSigns)
            {
                MapGrid grid = Map.I.GetMapGridWithGridPosWithoutCheck(signData.Key);

                var color = society.societyStyle.color;
                color.a = 0.3f;
                foreach (var cityData in society.cityDatas)
                {
                    if (cityData.IsAlmostBuildComplete)
                    {
                        if (cityData.mapGrids.Contains(grid))
                        {
                            color.a += 0.2f;
                        }
                    }
                }

               
                signData.Value.SetColor(color, society.isSelected, society.isHighlight);

                // Here a neighbour counts only when it is in tempGrids, not when the grid's
                // society matches as in the settled branch.
                bool n = society.tempGrids.Contains(Map.I.GetMapGridWithGridPos(signData.Key + Vector2Int.up));
                bool s = society.tempGrids.Contains(Map.I.GetMapGridWithGridPos(signData.Key + Vector2Int.down));
                bool w = society.tempGrids.Contains(Map.I.GetMapGridWithGridPos(signData.Key + Vector2Int.left));
                bool e = society.tempGrids.Contains(Map.I.GetMapGridWithGridPos(signData.Key + Vector2Int.right));
                signData.Value.UpdateView(society.isSelected, society.isHighlight, n, s, w, e);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Gizmos need a bound society, so before Setup or after Release nothing is drawn.
        if(society == null)
        {
            return;
        }
        if(drawOccupyGrid)
        {
            // Guard cells are green, buildable cells yellow and occupied cells white, each drawn
            // as a wire cube one grid cell wide on the ground plane.
            Gizmos.color = Color.green;
            foreach (var grid in society.guardGrids)
            {
                Gizmos.DrawWireCube(new Vector3(grid.CenterPointViewPos.x, 0, grid.CenterPointViewPos.y),Vector3.one * Config_Level.I.gridSize);
            }
            Gizmos.color = Color.yellow;
            foreach (var grid in society.buildableGrids)
            {
                Gizmos.DrawWireCube(new Vector3(grid.CenterPointViewPos.x, 0, grid.CenterPointViewPos.y), Vector3.one * Config_Level.I.gridSize);
            }
            Gizmos.color = Color.white;
            foreach(var grid in society.occupyGrids)
            {
                Gizmos.DrawWireCube(new Vector3(grid.CenterPointViewPos.x, 0, grid.CenterPointViewPos.y), Vector3.one * Config_Level.I.gridSize);
            }

            // Only while a test building is set through Test_ActiveBuild: its footprint under the
            // mouse is green where CanWildBuild allows it and red otherwise.
            if (m_testBuildingConfig != null)
            {

                Vector2 mousePos = UnityEngine.Event.current.mousePosition;
                // 把鼠标位置从 GUI 坐标转换成世界坐标
                Ray ray = Camera.current.ScreenPointToRay(new Vector3(mousePos.x, -mousePos.y + Camera.current.pixelHeight));
                // The ray origin's x and y are floored to pick the cell, so an origin of 3.7, 5.2
                // selects cell (3, 5).
                Vector2Int gridPos = Vector2Int.FloorToInt(ray.origin);

                Gizmos.color = Map.I.CanWildBuild(gridPos, m_testBuildingConfig, society) ? Color.green : Color.red;

                var poses = m_testBuildingConfig.GetAllPoses(gridPos, 1);
                foreach (var pos in poses)
                {
                    Gizmos.DrawWireCube((Vector2)pos, Vector3.one); 
                }

            }
        }
        if(drawPlanningAreas)
        {
            foreach(var planningArea in society.planningAreas)
            {
                // The colour comes from the config's hash code, so areas that share a config share
                // a colour.
                Gizmos.color = planningArea.config.GetHashCode().GetColorFromHashCode();


                // The box centre is the first grid's pivot, moved back half a unit, plus half the
                // area's size in world units: pivot (10, 4), size (2, 3) and grid size 1 give a
                // centre of (10.5, 0, 5) and a 2 by 3 box.
                Gizmos.DrawWireCube(new Vector3(planningArea.mapGrids.First().PivotPointPos.x - 0.5f +  (planningArea.config.size.x *  Config_Level.I.gridSize / 2f), 0, planningArea.mapGrids.First().PivotPointPos.y - 0.5f + (planningArea.config.size.y * Config_Level.I.gridSize / 2f)),
                 new Vector3(planningArea.config.size.x,0,planningArea.config.size.y) * Config_Level.I.gridSize);
            }
        }
    }

    void IPoolObjectHandler.OnTakeOut()
    {

    }

    void IPoolObjectHandler.OnPutBack()
    {
        // When this view goes back to the pool, every sign it holds is released as well.
        currentSigns.ForEach(_signData =>
        {
            ObjectPoolManager.Instance.Release<Transform>(_signData.Value.transform);
            return true;
        });
    }



    /// <summary>
    /// Test-only building config read by the gizmo preview and cleared by Test_DisactvieBuild.
    /// </summary>
    private Config_Building m_testBuildingConfig;
    public void Test_ActiveBuild(Config_Building _buildingConfig)
    {
        m_testBuildingConfig = _buildingConfig;
    }

    public void Test_DisactvieBuild()
    {
        m_testBuildingConfig = null;
    }

    public void Test_BuildAllRoads()
    {
        society.BuildRoads();
    }

    public void Test_BuildBuildings()
    {
        // Loops over an array copy of needBuildBuildings, so the loop is unaffected if building
        // changes that collection; each building is given its full build time cost in one call.
        foreach (var _b in society.needBuildBuildings.ToArray())
        {
            _b.Build(_b.config.buildTimeCost);
        }
    }
}
