/*
 * Sprite-sheet animation for one kind of unit: frames, dead and ascend sprites, and the filters
 * that choose the set (basic type, gender, child, occupations). OnValidate expands each
 * animation's frame ranges into flat frame index lists, which IdleSprite then reads.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[CreateAssetMenu(menuName = "Config/SpriteSheetAnim")]
public class Config_SpriteSheetAnim : ScriptableObject
{
    public string displayName;

    public Texture2D texture;

    public List<Sprite> sprites;

    public Sprite deadSprite;

    public Sprite ascendSprite;

    /// <summary>
    /// 单位大类
    /// </summary>
    public UnitBasicType unitBasicType;

    /// <summary>
    /// 性别
    /// </summary>
    [ConfigEnum]
    public Config_Gender gender;

    /// <summary>
    /// 是否儿童
    /// </summary>
    public bool isChild;

    /// <summary>
    /// 是否是职业
    /// </summary>
    public bool isOccupation;

    /// <summary>
    /// 职业
    /// </summary>
    [ConfigEnum]
    public List<Config_Occupation> occupations;

    public List<AnimData> animDatas;

    /// <summary>
    /// Takes the first frame index of the Idle animation and looks it up in sprites, so an Idle
    /// entry with at least one frame must exist.
    /// </summary>
    public Sprite IdleSprite => this.sprites[this.animDatas.FirstOrDefault(a => a.animName == AnimName.Idle).animFrameIndexs[0]];

    /// <summary>
    /// Occupations matter only for humans whose isOccupation flag is set.
    /// </summary>
    public bool NeedOccupations => unitBasicType == UnitBasicType.Human && isOccupation;

    public Rect idleTextureRect;

    public float groundClearance;

    public void RefreshSprites()
    {
    }

    private void FixName()
    {
    }

    /// <summary>
    /// Runs in the editor whenever the asset changes and rebuilds every animFrameIndexs list from
    /// scratch.
    /// </summary>
    private void OnValidate()
    {
        foreach (var animData in this.animDatas)
        {
            animData.animFrameIndexs = new List<int>();
            foreach (var animFrameData in animData.animFrameDatas)
            {
                // Each repeat walks the range one step at a time, including both ends. Range (2,
                // 5) looped twice gives 2,3,4,5,2,3,4,5, and a descending range (5, 2) gives
                // 5,4,3,2.
                for (int i = 0; i < animFrameData.loopTimes; i++)
                {
                    int start = animFrameData.animIndexRange.x;
                    animData.animFrameIndexs.Add(start);
                    while (start != animFrameData.animIndexRange.y)
                    {
                        start = Mathf.RoundToInt(Mathf.MoveTowards(start, animFrameData.animIndexRange.y, 1));
                        animData.animFrameIndexs.Add(start);
                    }
                }
            }
        }
    }

    public void GetTexture()
    {
    }

}
