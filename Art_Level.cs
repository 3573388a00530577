using GameModules.SoundModule;
using GameModules.DtAnim;
using UnityEngine;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "Art/Level")]
public class Art_Level : ScriptableObject
{
    static Art_Level m_i;

    public static Art_Level I
    {
        get
        {
            // If the asset is missing, Resources.Load returns null and m_i stays null, so every
            // later access tries the load again and callers get null.
            if (m_i == null)
            {
                m_i= Resources.Load<Art_Level>("Art_Level");;
            }

            return m_i;
        }
    }
    public DtAnimPreset objShowDtAnim;
    public DtAnimPreset objTriggerDtAnim;
    public DtAnimPreset buildingHitedDtAnim;
    public DtAnimPreset animalAttackDtAnim;

    public GameObject deadAnimPrefab;
    public GameObject birthAnimPrefab;
    public GameObject damageNumAnimPrefab;
    public GameObject warConnectLinePrefab;
    public GameObject getResourceAnimPrefab;
    public GameObject lostResourceAnimPrefab;

    public GameObject faithPointPrefab;
    public GameObject crushUIPfx;
    public GameObject miraclePfx;
    
    public Config_SocietyStyle emptySocietyStyle;

    public GameObject treePrefab;
    public GameObject shrubsPrefab;
    public GameObject herbPrefab;
    public GameObject mineralPrefab;
    public GameObject mountainPrefab;
    public GameObject buildingWithoutLightPrefab;
    public GameObject buildingWithLightPrefab;
    public GameObject arrowPrefab;
    public GameObject bulletPrefab;

    public Sprite societyIcon;
    public Sprite societyUIIcon;
    public Sprite taskIcon;

    public Sprite olympionSceneIcon;
    public Sprite paganismSceneIcon;
    public Sprite collectSceneIcon;

    public Config_Detail olympionFaithPointDetail;
    public Config_Detail paganismFaithPointDetail;
    public Config_Detail societyDetail;
    public Config_Detail naturalAbilityDetail;

    public SoundEffectConfig humanSound;
    public SoundEffectConfig humanHitSound;
    public SoundEffectConfig energyBallSound;
    public SoundEffectConfig paganInvadeAttackSound;
    public SoundEffectConfig paganInvadeSettleSound;
    public SoundEffectConfig uiJumpTip;
    public SoundEffectConfig uiCompletedTip;
    public SoundEffectConfig uiFailTip;


    public GameObject unitDeadFX;
    public GameObject firework;
    public GameObject confettiRain;
    public GameObject buildingClickFX;


    public Color selectColor;
    public Color preHighlightColor;
    public Color highlightColor;
    public Color collectColor;

    /// <summary>
    /// The 4 is only the starting value for a newly created asset; the value saved in the asset
    /// wins after that.
    /// </summary>
    public float thumbY = 4;
}
