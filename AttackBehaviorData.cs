using System;
using UnityEngine;

/// <summary>
/// Describes how an attack looks and hits.
/// </summary>
[Serializable]
public class AttackBehaviorData
{
    /// <summary>
    /// 攻击平均距离
    /// </summary>
    public int attackDistance = 0;

    /// <summary>
    /// 接触攻击还是飞行物
    /// </summary>
    public AttackBehaviorView view;

    /// <summary>
    /// 单体还是溅射攻击
    /// </summary>
    public bool aoe = false;

    /// <summary>
    /// 攻击动画播放时特效偏移
    /// </summary>
    public Vector2 fxOffset = default;

    /// <summary>
    /// 攻击特效
    /// </summary>
    public GameObject triggerFX;

    /// <summary>
    /// 攻击特效延时
    /// </summary>
    public float forceDelay = 0;

    /// <summary>
    /// 攻击伤害力度
    /// </summary>
    public float force;

    /// <summary>
    /// 攻击溅射伤害范围
    /// </summary>
    public float aoeRange = 0;

    /// <summary>
    /// 攻击溅射伤害目标选择
    /// </summary>
    public UnitSelector aoeUnitSelector;
}
