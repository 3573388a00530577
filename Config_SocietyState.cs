/*
 * Detail config for one society condition, such as plague or famine, with an icon and a state
 * type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/SocietyState")]
public class Config_SocietyState : Config_Detail
{
    /// <summary>
    /// None is the default value for a new asset.
    /// </summary>
    public enum SocietyStateType
    {
        None,
        HouseLess,
        ManpowerLess,
        ManpowerMore,
        HappinessLess,
        Plague,
        Aging,
        BeastMore,
        Famine,
        WealthGap,
        TotalWar,
    }
    
    public Sprite icon;
    public SocietyStateType stateType;
}
