/*
 * Config asset describing a unit type: update cycles, basic type and flags, dying and death world
 * settings, icons, movement layer and graph, prefab, and wander idle and move hours, localized
 * under the Unit group.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(menuName = "Config/Unit")]
public class Config_Unit : Config_Detail
{
    public float updateCycleHour;
    public float activeUpdateCycleHour;
    public UnitBasicType basicType;
    public UnitFlag unitFlag;
    public UnitFlag_2 unitFlag_2;

    //濒死状态
    public bool haveDyingStatus;
    [ConfigEnum] public Config_World deadWorld;

    public Sprite uiIcon;
    public Sprite sceneIcon;

    public bool isMovable;
    public TilemapLayer moveTilemapLayer;
    public AstarGraphName moveGraphName;

    public GameObject prefab;

    public float wanderIdleHour = 3;
    public float wanderMoveHour = 2;


    protected override string I2GroupName => "Unit";
}
