/*
 * Starting population settings for a new settlement: human counts, an optional city-born start, a
 * money range, a resource level, hours of simulated earlier faith, and faith samples stored as
 * entries of a float, a bool and an int.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_InitalHuman")]
public class Config_NodeSetting_InitalHuman : Config_Detail
{
    //新居所的开局人类
    public int initalHumanCount;
    
    //这个居所是否是城市发展而来——出生点周围全是城市建筑
    public bool isCityBorn;
    
    //城市建筑的个数（会在出生点周围随机分布）
    public int cityHumanCount;
    
    //人类的初始资金（随机范围）
    public Vector2Int humanInitalMoneyRange;
    
    //人类的资金等级
    public int resourceLevel;

    //用于模拟前面的信仰倾泻
    public float simulateHour;
    
    //这个居所在若信仰的倾泻下所需要完成的信仰奖励（开局给样本）
    //其中——true：responce;false：nonresponse
    public List<SerializableData<float, bool, int>> faithHumans;
}
