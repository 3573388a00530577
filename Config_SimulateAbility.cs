/*
 * Detail config holding a list of passive abilities; it returns null as its localization group
 * name.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/SimulateAbility")]
public class Config_SimulateAbility : Config_Detail
{
    public List<PassiveAbility> passiveAbilities;


    protected override string I2GroupName { get => null; }
}
