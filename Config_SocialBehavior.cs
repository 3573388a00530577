/*
 * Social behavior configuration: time limit, random weight, unit selectors for both sides,
 * correction multipliers, and the intimacy and mood effects applied when it ends. It also sets
 * optional intimacy and mood requirements, each compared with a CompareType, plus an animation and
 * a sound.
 */
using UnityEngine;
using GameModules.SoundModule;

[CreateAssetMenu(menuName = "Config/SocialBehavior")]
public class Config_SocialBehavior : Config_Detail
{

    /// <summary>
    /// 限制执行时间
    /// </summary>
    public int limitHour = 4;

    /// <summary>
    /// 上限之后随机权重
    /// </summary>
    public float weight = 1.0f;

    /// <summary>
    /// 是否双向行为
    /// </summary>
    public bool isTwoWay = false;

    /// <summary>
    /// Selectors for the unit starting the behavior and for its partner.
    /// </summary>
    public UnitSelector selfSelector;
    public UnitSelector targetSelector;

    /// <summary>
    /// 是否执行修正
    /// </summary>
    public bool withSelfCorrect = false;

    /// <summary>
    /// These multipliers apply only while withSelfCorrect is true, and the target set only while
    /// withTargetCorrect is true.
    /// </summary>
    public SocialBehaviorCorrectMultiply selfSocialBehaviorCorrectMultiply;

    /// <summary>
    /// 是否执行修正
    /// </summary>
    public bool withTargetCorrect = false;

    public SocialBehaviorCorrectMultiply targetSocialBehaviorCorrectMultiply;

    /// <summary>
    /// 结束后改变关系亲密度
    /// </summary>
    public int intimacyModifyValue;
    /// <summary>
    /// 结束后改变心情
    /// </summary>
    public int moodModifyValue;

    /// <summary>
    /// 是评级心情，否对双方
    /// </summary>
    public bool isMoodEffectRange;

    /// <summary>
    /// 对对方的快乐影响
    /// </summary>
    public int happinessEffectToTarget = 0;

    /// <summary>
    /// 继承概率值
    /// </summary>
    public float devotionTransmitProb;

    public SocialBehaviorSpecialFunc specialFunc;

    public GameObject animPrefab;
    public AnimEventType animEvent;

    public bool isLimitTime = false;

    /// <summary>
    /// The intimacy requirement applies to daily and moody behaviors alike, so both flags lead to
    /// the same check.
    /// </summary>
    public bool NeedIntimacyRequest { get => isDaily || isMoody; }

    /// <summary>
    /// Compares the pair's intimacy with requestIntimacy.
    /// </summary>
    public CompareType requestIntimacyCompareType;

    [ConfigEnum]
    public Config_Intimacy requestIntimacy;

    public bool isDaily;

    public bool isMoody = false;

    /// <summary>
    /// Compares mood with requestMood; the shown code does not tie this to isMoody.
    /// </summary>
    public CompareType requestMoodCompareType;

    [ConfigEnum]
    public Config_Mood requestMood;

    /// <summary>
    /// 结束后增加自身心情
    /// </summary>
    public int moodRecoverValue;

    public SoundEffectConfig sound;

    public void Upgrade()
    {
        Debug.Log("Upgrade");
    }

    protected override string I2GroupName { get => "SocialBehavior"; }

}
