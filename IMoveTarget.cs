/*
 * Defines what a unit can walk toward: a grid position, a movement direction and an hourly speed,
 * plus a block size that only UnitBase implementers report. A target is saved as a Data record
 * that holds at most one of a unit id, a MoveTarget record or a MoveTargetWithOffset record, and
 * it is rebuilt from that record.
 */
#region

using ProtoBuf;
using UnityEngine;

#endregion

public interface IMoveTarget
{
    Vector2Int BlockSize
    {
        get
        {
            // Targets that are not units, such as fixed cells, have no footprint, so they report a
            // zero size.
            if (this is not UnitBase unitBase)
            {
                return Vector2Int.zero;
            }

            return unitBase.unitLinker.BlockSize;
        }
    }

    Vector2Int CurrentPos { get; }
    Vector2 MoveDir { get; }
    float HourSpeed { get; }

    public static Data Serialize(IMoveTarget _moveTarget)
    {
        var data = new IMoveTarget.Data();
        // UnitBase is tested first, so a unit is always saved by id. A null target or any other
        // implementer leaves every field empty, and Deserialize turns that record back into null.
        if (_moveTarget is UnitBase unitBase)
        {
            data.unit = unitBase.ID;
        }
        else if (_moveTarget is MoveTarget moveTarget)
        {
            data.moveTarget = moveTarget.Serialize();
        }
        else if (_moveTarget is MoveTargetWithOffset moveTargetWithOffset)
        {
            data.moveTargetWithOffset = moveTargetWithOffset.Serialize();
        }

        return data;
    }

    public static IMoveTarget Deserialize(Data data)
    {
        if (data == null)
        {
            return null;
        }

        // An id of 0 counts as no unit. The checks run in the same order that Serialize fills the
        // fields.
        if (data.unit != 0)
        {
            return UnitControl.I.IdToUnit(data.unit);
        }
        else if (data.moveTarget != null)
        {
            return MoveTarget.Deserialize(data.moveTarget);
        }
        else if (data.moveTargetWithOffset != null)
        {
            return MoveTargetWithOffset.Deserialize(data.moveTargetWithOffset);
        }

        return null;
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int unit;

        [ProtoMember(2)] public MoveTarget.Data moveTarget;

        [ProtoMember(3)] public MoveTargetWithOffset.Data moveTargetWithOffset;
    }
}
