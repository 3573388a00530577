/*
 * Config_God is a god asset that extends the detail config with a mortal appearance text,
 * ordering, player and birth flags, icons, images and script lines. Its localization keys use the
 * "God" group.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Config/God")]
public class Config_God : Config_Detail
{
    public CombinedText mortalAppearanceText;

    public int order = 0;

    public bool isPlayerGod = false;
    public bool isBornGod = false;
    public bool isHide = false;

    public Sprite iconNormal; // 非神选界面上的匿名神icon
    public Sprite iconGray;
    public Sprite iconLock;
    public Sprite abilityIcon; // 任命军官用的能力icon

    public Sprite head; // 具身化相关的exposeImage
    public Sprite bodyRender; // 全身像PNG图片
    public string godAchievenmentKey;

    public List<Config_ScriptLine> scriptLines;

    protected override string I2GroupName => "God";

    public override List<I2Data> I2Datas
    {
        get
        {
            // The base returns null only when the group name is null. Because the group here is
            // "God", the base always returns a list that can be extended.
            List<I2Data> i2Datas = base.I2Datas;
            i2Datas.AddRange(mortalAppearanceText.GetI2Datas(this));
            return i2Datas;
        }
    }
}
