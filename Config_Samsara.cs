/*
 * Holds global settings for samsara mode in a singleton asset reached through the static I, which
 * this class never assigns itself. It stores view prefabs, god and supply point values, star and
 * reward sounds, and pools of rogue node settings. It also keeps ban and wishlist node lists, node
 * layout spacing, and lists of coin faith stages and upgrade costs.
 */
using GameModules.SoundModule;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Samsara")]
public class Config_Samsara : ScriptableObject
{
    private static Config_Samsara m_i;
    public static Config_Samsara I { get => m_i; set => m_i = value; }

    public GameObject samsaraViewPrefab;
    public GameObject samsaraNodeOutline;

    public int godPoint = 3;
    public int supplyPoint = 1;

    public int maxCompleteStar = 3;
    public SoundEffectConfig starShowSound;
    public SoundEffectConfig starCompleteSound;
    public SoundEffectConfig rateStarsSound;
    public SoundEffectConfig ratePlantSound;
    public SoundEffectConfig unknownShowSound;
    public SoundEffectConfig rewardShowSound;

    public List<Config_NodeSetting_Duration> rogueDurations;
    public List<Config_NodeSetting_PaganCount> roguePaganCounts;
    public List<Config_NodeSetting_InvadeIntensity> rogueInvadeIntensities;
    public List<Config_NodeSetting_Environment> rogueEnvironments;
    public List<Config_SamsaraNode> banNodes;
    public List<Config_SamsaraNode> wishlistNodes;

    public float nodeSize = 2.0f;
    public float nodeOffset = 1.0f;
    public float nodeFaithOffset = 1.0f;
    public List<int> getCoinFaithStages;
    public List<int> supplyAbilityUpgradeCosts;
    public List<int> supplyPassiveUpgradeCosts;
}
