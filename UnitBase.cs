/*
 * Exposes a unit through several game interfaces (move target, readable info, damage giver and
 * receiver, ability effector) by forwarding nearly every member to one UnitLinker and its
 * handlers. The linker owns the unit's position, attributes, view and events, while callers see
 * only the interfaces. Damage comes in through OnHurt and Dying and goes out through OnDamage and
 * OnKill, which raise unit events on the linker. Equality treats a destroyed unit as equal to
 * null, so a plain null check also catches destroyed units.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitBase : IMoveTarget, IReadable, IDamageReceiver, IDamageProvider, IAbilityEffector
{
    /// <summary>
    /// Must be assigned before any member is used, because each member reads through it.
    /// </summary>
    public UnitLinker unitLinker;

    public bool SelectUnit(UnitSelector _unitSelector)
    {
        return unitLinker.SelectUnit(_unitSelector);
    }

    public bool CheckUnitCondition(List<AttributeRequestGroup> _attributeRequestGroups, BiomeFlag _biomeFlag)
    {
        return unitLinker.CheckUnitCondition(_attributeRequestGroups, _biomeFlag);
    }

    public int ID => unitLinker.unitHandler.id;
    public Vector2Int CenterPos => unitLinker.GetCenterPos();
    public Vector2Int PivotPos => unitLinker.GetPivotPos();

    public LifeStatus LifeStatus => unitLinker.unitHandler.LifeStatus;

    public AttributeHandler AttributeHandler => unitLinker.attributeHandler;
    public Family Family => unitLinker.GetFamily();
    public Society Society => unitLinker.GetSociety();
    public Vector2Int BlockSize => unitLinker.BlockSize;
    /// <summary>
    /// Defaults to BlockSize; virtual so subclasses can report a different logical footprint.
    /// </summary>
    public virtual Vector2Int LogicSize => BlockSize;

    #region IDamageProvider Implementation

    LocalizeText IDamageProvider.DisplayName => new() { content = unitLinker.GetFullName() };

    float IDamageReceiver.GetArmor()
    {
        return unitLinker.GetArmor().finial;
    }

    void IDamageReceiver.OnHurt(IDamageProvider _damageProvider, int _damage, DamageSourceType _damageSourceType,
        bool _withoutFX)
    {
        unitLinker.OnHurt(_damageProvider, _damage, _damageSourceType, _withoutFX);
    }

    #endregion

    #region IDamager Implementation

    void IDamageProvider.OnDamage(IDamageReceiver _receiver, int _damage)
    {
        // Heals the attacker by a fraction of the damage dealt. For example, a ratio of 0.25 and
        // damage of 10 gives 2.5, which Mathf.RoundToInt rounds to the even 2. A zero or negative
        // ratio yields no heal.
        int heal = Mathf.RoundToInt(unitLinker.damageHealRatio * _damage);
        if (heal > 0)
        {
            AttributeHandler.RawAttributeModify(AttributeType.Health, heal, AttributeModifySourceType.None);
        }

        // Raised whether or not a heal happened; the payload is a (receiver, damage) tuple.
        unitLinker.Invoke(UnitEventType.Damage, (_receiver, _damage));
    }

    void IDamageProvider.OnKill(IDamageReceiver _damageReceiver)
    {
        // Only unit victims raise events. The killer gets Kill with the victim, and the victim
        // gets DeadByUnit with the killer.
        if (_damageReceiver is UnitBase unit)
        {
            unitLinker.Invoke(UnitEventType.Kill, unit);
            unit.unitLinker.Invoke(UnitEventType.DeadByUnit, this);
        }
    }

    #endregion

    #region MoveBehavior Implementation

    void IDamageReceiver.AddForce(Vector2 _force)
    {
        // Units without a move behavior handler ignore the force.
        unitLinker.moveBehaviorHandler?.AddForce(_force);
    }

    #endregion

    #region IMoveTarget Implementation

    /// <summary>
    /// Buildings and rituals are targeted at their center cell; every other unit at its pivot cell.
    /// </summary>
    public Vector2Int CurrentPos => this is Building or Ritual ? CenterPos : PivotPos;
    public Vector2 MoveDir => unitLinker.GetMoveDir();
    public float HourSpeed=>unitLinker.GetHourSpeed();

    public Config_World World => unitLinker.GetWorld();

    #endregion

    #region IReadable Implementation

    public string DisplayName => unitLinker.GetFullName();

    public LocalizeText Description => unitLinker.GetDescription();

    public Config_Gender Gender => unitLinker.GetGender();

    public Sprite UIIcon => unitLinker.GetUIIcon();

    public Sprite SceneIcon => unitLinker.GetSceneIcon();

    public Vector3 ViewPos => unitLinker.GetViewPos();
    public Vector3 ViewTopPos => unitLinker.GetTopViewPos();

    public Vector3 ViewCenterPos => unitLinker.GetCenterViewPos();

    public Vector3 RendererPos => unitLinker.GetRendererPos();

    public void SetSelectedStatus(bool _isSelected)
    {
        unitLinker.unitViewHandler.SetSelectedStatus(_isSelected);
    }

    public LocalizeText HealthDescription => unitLinker.HealthDescription;

    public LocalizeText AgeDescription => unitLinker.AgeDescription;

    #endregion

    #region IAbilityEffector

    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail)
    {
        return new LocalizeText() { content = DisplayName };
    }

    LocalizeText IAbilityEffector.GetLogName()
    {
        // Patterns are tried in order: humans log their full name, the listed config-backed types
        // log their config name, and any other unit falls back to its full name.
        return this switch
        {
            Human => new LocalizeText() { content = DisplayName },
            Building building => building.config.DisplayName,
            Ritual ritual => ritual.config.DisplayName,
            Derivant derivant => derivant.config.DisplayName,
            ResourceNode resourceNode => resourceNode.config.DisplayName,
            Beast beast => beast.config.DisplayName,
            _ => new LocalizeText() { content = DisplayName }
        };
    }

    string IAbilityEffector.GetKey()
    {
        // For example, ID 42 gives "Unit_42".
        return $"Unit_{ID}";
    }

    Vector2Int? IAbilityEffector.Pos => CurrentPos;

    Config_Faith IAbilityEffector.GetFaith()
    {
        return unitLinker.attributeHandler.currentFaith;
    }

    #endregion

    #region Object Override

    /// <summary>
    /// A destroyed left operand compares equal only to null. Otherwise units compare by reference.
    /// Only the left operand's destroyed state is checked.
    /// </summary>
    public static bool operator ==(UnitBase _a, UnitBase _b)
    {
        if (_a is null) return _b is null;
        if (_a.unitLinker.unitHandler.IsDestroy) return _b is null;

        return ReferenceEquals(_a, _b);
    }

    public static bool operator !=(UnitBase a, UnitBase b)
    {
        return !(a == b);
    }

    /// <summary>
    /// The reference check comes first, so a destroyed unit still equals itself. Distinct live
    /// objects are equal when their IDs match.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj)) return true;
        if (obj is not UnitBase unit) return false;
        if (unitLinker.unitHandler.IsDestroy || unit.unitLinker.unitHandler.IsDestroy) return false;

        return ID == unit.ID;
    }

    /// <summary>
    /// Hashes the ID so hash codes agree with the ID comparison in Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return ID.GetHashCode();
    }

    #endregion

    int IDamageReceiver.Hp => unitLinker.attributeHandler.Health;

    void IDamageReceiver.Dying(DamageSourceType _damageSourceType, bool _withoutView)
    {
        unitLinker.Dying(_damageSourceType, _withoutView);
    }
}
