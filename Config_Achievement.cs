using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Achievement")]
public class Config_Achievement : ScriptableObject
{
    public static Config_Achievement I { get { return m_i; } set {  m_i = value; } }
    private static Config_Achievement m_i;

    public string killJudgmentRitualAchievementKey;
    public Config_Ritual judgmentRitual;

    public string jesusTurnOlympionAchievementKey;
    public Config_PresetHuman jesusPreset;
    public Config_Faith olympionFaith;

    public string ahPuchMummyAchievementKey;
    public Config_Derivant ahPuchDerivant;
    public Config_Derivant mummyDerivant;

    public string killAhPuchAchievementKey;
    public Config_Derivant killAhPuchDerivant;

    public string deityStageAchievementKey;
    public Config_Feature deityStageFeature;

    public string killValkyrieAchievementKey;
    public Config_Derivant killValkyrieDerivant;

    public string saveDataSizeAchievementKey;
    /// <summary>
    /// Int64 lets this threshold exceed the int limit of 2,147,483,647.
    /// </summary>
    public Int64 saveDataSizeRequest;

    public string saveDataDayAchievementKey;
    public int saveDataDayRequest;

    public string oldHumanAchievementKey;
    public int oldHumanAgeRequest;

    public string artifactUnlockAchievementKey;
    public int artifactUnlockCountRequest;

    public string rogueChallengeAchievementKey;
    /// <summary>
    /// The rogue challenge is described by three node settings together: duration, pagan count and
    /// invasion intensity.
    /// </summary>
    public Config_NodeSetting_Duration rogueChallengeDuration;
    public Config_NodeSetting_PaganCount rogueChallengePaganCount;
    public Config_NodeSetting_InvadeIntensity rogueChallengeInvadeIntensity;


    public string heraSuperHumanAchievementKey;
    /// <summary>
    /// A list, so this achievement can require several features at once.
    /// </summary>
    public List<Config_Feature> heraFeatureRequests;
}
