/*
 * Gives one read-only view over selectable things for display: text, gender, icons and positions
 * in the world. Code that checks against the Family, Society and UnitBase types handles those
 * three kinds. IsValid tells whether the object still exists. Serialize turns a reference into
 * plain ids, filling only the field that matches the concrete type. Deserialize turns those ids
 * back into a live object through UnitControl or SocietyControl.
 */
using System;
using DG.Tweening;
using ProtoBuf;
using Sirenix.Utilities;
using TMPro;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public interface IReadable
{
    public Config_World World { get; }
    public string DisplayName { get; }
    public LocalizeText Description { get; }
    public Config_Gender Gender { get; }
    public LocalizeText AgeDescription { get; }
    public LocalizeText HealthDescription { get; }
    public Sprite UIIcon { get; }
    public Sprite SceneIcon { get; }
    public Vector3 ViewPos { get; }
    public Vector3 ViewTopPos { get; }
    public Vector3 ViewCenterPos { get; }
    public Vector3 RendererPos { get; }
    
    public bool IsValid()
    {
        // Inside the interface this comparison is plain reference equality.
        if (this == null)
        {
            return false;
        }
        // Comparing as UnitBase lets any == overload on that type apply, which the interface-typed
        // check above cannot do.
        if (this is UnitBase _unit)
        {
            if (_unit == null)
            {
                return false;
            }
        }
        if (this is Family _family)
        {
            // A family counts as valid only while SocietyControl still has its id registered.
            if (!SocietyControl.I.familyDict.ContainsKey(_family.id))
            {
                return false;
            }
        }
        if (this is Society _society)
        {
            if (!SocietyControl.I.societyDict.ContainsKey(_society.id))
            {
                return false;
            }
        }

        return true;
    }
    void SetSelectedStatus(bool _isSelected);

    /// <summary>
    /// Zero marks a field that does not apply; for example, a Family with id 7 gives unit 0, family
    /// 7, society 0.
    /// </summary>
    public static Data Serialize(IReadable _readable)
    {
        return new Data()
        {
            unit = _readable is UnitBase _unit ? _unit.ID : 0,
            family = _readable is Family _family ? _family.id : 0,
            society = _readable is Society _society ? _society.id : 0,
        };
    }

    /// <summary>
    /// Checks unit, then family, and falls back to society, so all-zero data ends in
    /// IdToSociety(0).
    /// </summary>
    public static IReadable Deserialize(Data data)
    {
        if (data.unit != 0)
        {
            return UnitControl.I.IdToUnit(data.unit);
        }
        if (data.family != 0)
        {
            return SocietyControl.IdToFamily(data.family);
        }
        return SocietyControl.IdToSociety(data.society);
    }

    #region Data

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int unit;
        [ProtoMember(2)]
        public int family;
        [ProtoMember(3)]
        public int society;
    }

    #endregion
}
