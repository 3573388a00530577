/*
 * Wraps another move target and shifts its position by a fixed cell offset, passing the inner
 * target's direction and speed through unchanged. Saving recurses through IMoveTarget.Serialize,
 * so the wrapped target may be a unit, a fixed cell or another offset wrapper.
 */
#region

using ProtoBuf;
using UnityEngine;

#endregion

public class MoveTargetWithOffset : IMoveTarget
{
    public Vector2Int offset;
    public IMoveTarget moveTarget;

    public MoveTargetWithOffset(IMoveTarget _moveTarget, Vector2Int _offset)
    {
        moveTarget = _moveTarget;
        offset = _offset;
    }

    /// <summary>
    /// Recomputed on every read, so it follows a moving target: an inner position of (3,4) with an
    /// offset of (1,-1) gives (4,3).
    /// </summary>
    public Vector2Int CurrentPos => moveTarget.CurrentPos + offset;
    Vector2 IMoveTarget.MoveDir => moveTarget.MoveDir;
    float IMoveTarget.HourSpeed => moveTarget.HourSpeed;

    public Data Serialize()
    {
        return new Data { moveTarget = IMoveTarget.Serialize(moveTarget), offset = offset.Serialize() };
    }

    public static IMoveTarget Deserialize(Data data)
    {
        if (data == null)
        {
            return null;
        }

        return new MoveTargetWithOffset(IMoveTarget.Deserialize(data.moveTarget), data.offset.Deserialize());
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public IMoveTarget.Data moveTarget;
        [ProtoMember(2)] public Vector2IntExtend.Data offset;
    }
}
