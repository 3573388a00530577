/*
 * One replace level, holding a base weight and extra weights for other levels. Its display name is
 * plain text with no localization, and ToString returns it.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/SocietyPlanningAreaReplaceLevel")]
public class Config_SocietyPlanningAreaReplaceLevel : ScriptableObject
{
    public string displayName;
    public override string ToString()
    {
        return this.displayName;
    }

    public float basicWeight;
    /// <summary>
    /// Additions are keyed by another replace level.
    /// </summary>
    public List<SerializableKeyValue<Config_SocietyPlanningAreaReplaceLevel, float>> weightAdditions;
}
