/*
 * Serializable animation data holding a name, a speed, a trigger index, a frame index list and
 * frame ranges that each carry a loop count.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AnimData
{
    public AnimName animName;
    public float speed = 5;
    public List<AnimFrameData> animFrameDatas;
    public int triggerIndex;
    public List<int> animFrameIndexs;
}

[System.Serializable]
public class AnimFrameData
{
    public Vector2Int animIndexRange;
    public int loopTimes = 1;
}
