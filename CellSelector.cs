using System;


[Serializable]
public class CellSelector
{
    [UnityEngine.Header("要求")]
    public CellFlagType flagType;
    public Config_Building building;
    public Config_Ritual ritual;
    /// <summary>
    /// Society the building check is made for; unset, no society rule applies.
    /// </summary>
    [NonSerialized] public Society society;
}
