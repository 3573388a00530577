/// <summary>
/// Links a unit to its family, and through it to the family's society. It registers itself on the
/// unit's linker and tells the family when the unit exits the main world. The family is saved as
/// its id, with 0 for none, and resolved through SocietyControl.IdToFamily on load.
/// </summary>
public class SocietyHandler
{
    public UnitBase holder;
    public Family family;

    public Society Society => family?.society;

    public SocietyHandler(UnitBase _holder)
    {
        holder = _holder;
        holder.unitLinker.societyHandler = this;
        holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            family?.OnUnitExit(holder);
        });
    }

    #region 序列化
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)]
        public int family;
    }

    public SocietyHandler.Data Serialize()
    {
        return new SocietyHandler.Data()
        {
            family = family?.id ?? 0
        };
    }

    public void Deserialize(SocietyHandler.Data data)
    {
        family = SocietyControl.IdToFamily(data.family);
    }
    #endregion
}
