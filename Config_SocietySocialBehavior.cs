/*
 * Detail config for a society-wide social behavior, bounded by a start mood and a stop mood and
 * linked to a special function.
 */
using UnityEngine;

public class Config_SocietySocialBehavior : Config_Detail
{
    [ConfigEnum]
    public Config_Mood startMood;
    [ConfigEnum]
    public Config_Mood stopMood;

    public SocietySocialBehaviorSpecialFunc societySocialBehaviorSpecialFunc;
    protected override string I2GroupName { get => "SocietySocialBehavior"; }
}
