/*
 * Mood asset with a range, a score and effect values. DisplayName is translated from the key
 * Mood/<asset name>_displayName on each read, and the II2DatasHolder side reports the raw
 * displayName as that key's source text.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Mood")]
public class Config_Mood : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public Vector2Int range;
    public int score;
    public int intimacyEffectToUnit;
    public SocietySocialBehaviorSpecialFunc societySocialBehaviorSpecialFunc;

    public string DisplayName => LocalizationManager.GetTermTranslation(I2FieldPrefix + nameof(displayName));
    public override string ToString() => DisplayName;

    protected virtual string I2GroupName => "Mood";
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;
    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            // A subclass can override I2GroupName to return null, and then no entries are
            // reported.
            if (I2GroupName == null) return null;
            var r = new List<I2Data>();
            r.Add(new I2Data(I2FieldPrefix + nameof(displayName), displayName));
            return r;
        }
    }
}
