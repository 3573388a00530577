/*
 * Plays frame animations from a sprite-sheet config by picking a sprite index on each ViewUpdate
 * and passing that sprite to the MaterialHelper. A one-shot animation started by PlayAnim runs
 * once, then hands over to a looping default animation, which is Idle after SetConfig. Both
 * animations use one timer scaled by each animation's speed, and a sprite is applied only when the
 * index changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// 精灵表动画
/// 
/// </summary>
[ExecuteAlways]
public class SpriteSheet : MonoBehaviour
{
    

    public MaterialHelper materialHelper;

    [NonSerialized]
    public Config_SpriteSheetAnim config;
    [NonSerialized]
    public Dictionary<AnimName, AnimData> animDataDict;
    [NonSerialized]
    public AnimData currentAnimData;
    [NonSerialized]
    public AnimName defaultAnimName;
    [NonSerialized]
    public AnimData defaultAnimData;
    [NonSerialized]
    public float timer;
    [NonSerialized]
    public int currentSpriteIndex = -1;
    [NonSerialized]
    public int lastSpriteIndex = -1;

    private void Awake()
    {
        // Builds the lookup for a config that was assigned before Awake.
        if(config != null)
        {
            SetConfig(config);
        }
    }

    public void ClearCurrentAnim()
    {
        currentAnimData = null;
    }

    /// <summary>
    /// 刷新动画
    /// </summary>
    /// <param name="_deltaTime"></param>
    public void ViewUpdate(float _deltaTime, bool _isFar)
    {
        timer += _deltaTime;
        var newSpriteIndex = -1;

        if(currentAnimData != null)
        {
            var animData = currentAnimData;
            var animFrameIndexs = animData.animFrameIndexs;
            int count = animFrameIndexs.Count;
            // The frame position is elapsed time times speed, truncated: at speed 10 and 0.35
            // seconds it is 3, and with three frames the one-shot ends and the default takes over
            // in this same call.
            var deltaTimer = (int)(timer * animData.speed);
            if (deltaTimer >= count)
            {
                currentAnimData = null;
                ResetTimer();
            }
            else
            {
                newSpriteIndex = animFrameIndexs[deltaTimer];
            }
        }
        if(currentAnimData == null && defaultAnimData != null)
        {
            // The looping default advances only when near and visible, except right after a reset
            // (lastSpriteIndex -1), so a reset still shows its first frame.
            if ((!_isFar && materialHelper.renderer.isVisible) || lastSpriteIndex == -1)
            {
                var animData = defaultAnimData;
                var animFrameIndexs = animData.animFrameIndexs;
                int count = animFrameIndexs.Count;
                var deltaTimer = (int)(timer * animData.speed);
                // The modulo makes the default loop: position 7 of a 5-frame animation shows entry
                // 2.
                deltaTimer %= count;
                newSpriteIndex = animFrameIndexs[deltaTimer];
            }
        }

        if(newSpriteIndex != lastSpriteIndex && newSpriteIndex != -1)
        {
            lastSpriteIndex = newSpriteIndex;
            // The uint cast rejects negative indexes and indexes past the sprite list in one
            // comparison.
            if((uint)newSpriteIndex < config.sprites.Count)
            {
                materialHelper.SmartSetSprite(config.sprites[newSpriteIndex]);
            }
        }
    }

    public void SetConfig(Config_SpriteSheetAnim _config)
    {
        config = _config;
        try
        {
            // ToDictionary throws on a duplicate animName; the error is logged with the config as
            // context and rethrown.
            animDataDict = config.animDatas.ToDictionary(a => a.animName, a => a);
        }
        catch (Exception e)
        {
            Debug.LogError(e, _config);
            throw e;
        }
        materialHelper.sprite = null;
        // Reset to None so SetDefaultAnim(Idle) is not skipped by its equality check when Idle was
        // already the default.
        defaultAnimName = AnimName.None;
        SetDefaultAnim(AnimName.Idle);
        ResetTimer();
        // With lastSpriteIndex reset to -1, this shows the first default frame straight away.
        ViewUpdate(0f,false);
    }

    public void SetDefaultAnim(AnimName _animName)
    {
        if(defaultAnimName == _animName)
            return;
        defaultAnimName = _animName;
        // A missing name leaves defaultAnimData null, so nothing loops after a one-shot ends.
        defaultAnimData = animDataDict.GetValueOrDefault(_animName);
    }

    /// <summary>
    /// 播放动画, 返回(触发时间, 结束时间), 若无该动画, 返回(0, 0)
    /// </summary>
    /// <param name="_animName"></param>
    public (float triggerTime, float endTime) PlayAnim(AnimName _animName)
    {
        currentAnimData = animDataDict.GetValueOrDefault(_animName);
        if(currentAnimData != null)
        {
            ResetTimer();
            ViewUpdate(0, false);
            // Both values are frame counts divided by speed: the trigger frame index and the total
            // number of frames.
            return (currentAnimData.triggerIndex / currentAnimData.speed, currentAnimData.animFrameIndexs.Count / currentAnimData.speed);
        }
        return (0, 0);
    }

    public void StopAnim()
    {
        currentAnimData = null;
        ResetTimer();
    }

    public void ResetTimer()
    {
        // The value -1 forces the next chosen frame to be applied even if it matches the previous
        // one.
        lastSpriteIndex = -1;
        timer = 0f;
    }


}
