/*
 * A fixed grid cell used as a move target. It never moves, so its direction and speed are zero,
 * and it saves only its position.
 */
#region

using ProtoBuf;
using UnityEngine;

#endregion

public struct MoveTarget : IMoveTarget
{
    public Vector2Int targetPos;

    public MoveTarget(Vector2Int _targetPos)
    {
        targetPos = _targetPos;
    }

    Vector2Int IMoveTarget.CurrentPos => targetPos;
    Vector2 IMoveTarget.MoveDir => Vector2.zero;
    float IMoveTarget.HourSpeed => 0;

    public Data Serialize()
    {
        return new Data { pos = targetPos.Serialize() };
    }

    public static IMoveTarget Deserialize(Data data)
    {
        if (data == null)
        {
            return null;
        }

        // Builds a new value from the saved cell. A null record gives null rather than a default
        // cell.
        return new MoveTarget(data.pos.Deserialize());
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public Vector2IntExtend.Data pos;
    }
}
