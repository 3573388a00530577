/*
 * Pairs a society with a building config in one settable holder.
 */
using UnityEngine;

public class EnviornmentData
{
    public Society Society { get; set; }
    public Config_Building BuildingConfig { get; set; }
}
