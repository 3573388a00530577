/*
 * Config asset that only holds a list of work behaviors.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/WorkBehavior")]
public class Config_WorkBehavior : ScriptableObject
{
    public List<WorkBehavior> workBehaviors;
}
