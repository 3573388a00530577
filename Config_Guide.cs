/*
 * Describes one guide step by its type and order, with its I2 terms in the Guide group.
 */
using I2.Loc;
using UnityEngine;

[System.Serializable]
public class Config_Guide : Config_Detail, II2DatasHolder
{
    public GuideType guideType;
    public int order;

    protected override string I2GroupName => "Guide";
}
