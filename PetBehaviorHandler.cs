/*
 * Drives a unit that follows and fights for an owner unit. SetOwner and CancelOwner form a pair:
 * they add or remove the pet in the owner's pet list, redistribute pet positions, set up or
 * release the pet ability handler, and subscribe or unsubscribe to the owner's exit, hurt and
 * damage events. Those hurt and damage events feed TryChangeAttackTarget. Execute then attacks
 * that target through the social behavior handler or follows followTarget. Without an owner,
 * Execute may search for one.
 */
using UnityEngine;
using ProtoBuf;
using System;
using System.Collections.Generic;

public class PetBehaviorHandler : IUnitBehaviorHandler
{
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int owner;
        [ProtoMember(2)]
        public PetAbilityHandler.Data petAbilityHandler;
        [ProtoMember(3)]
        public int attackTarget;
        [ProtoMember(4)]
        public float attackStartHourTime;
        [ProtoMember(10)]
        public IMoveTarget.Data followTarget;
    }

    public UnitBase holder;
    public UnitBase owner;
    public PetAbilityHandler petAbilityHandler;
    public MoveTargetWithOffset followTarget;
    public UnitBase attackTarget;
    public float attackStartHourTime;

    public PetBehaviorHandler(UnitBase _holder)
    {
        holder = _holder;
        // Only Derivant holders get a pet ability handler, built from their config; otherwise it
        // stays null, and each use checks for that.
        if (holder is Derivant)
        {
            var MonsterCell_Derivant = (Derivant)holder;
            petAbilityHandler = new PetAbilityHandler(holder, MonsterCell_Derivant.config.petAbilities);
        }
        holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            CancelOwner();
        });
        // While the pet has an owner, the pet's kills are re-raised as the owner's kills.
        holder.unitLinker.AddListener<UnitBase>(UnitEventType.Kill, _target =>
        {
            if (owner != null) owner.unitLinker.Invoke(UnitEventType.Kill, _target);
        });
    }
    public void SetOwner(UnitBase _owner)
    {
        owner = _owner;
        owner.unitLinker.pets.Add(holder);
        owner.unitLinker.DistributePetPoses();
        if (petAbilityHandler != null) petAbilityHandler.Setup(owner);
        owner.unitLinker.AddListener(UnitEventType.ExitMainWorld, OnOwnerExitMainWorld);
        owner.unitLinker.AddListener<(IDamageProvider damageProvider, int value, DamageSourceType hurtSourceType)>(UnitEventType.Hurt, OnOwnerHurt);
        owner.unitLinker.AddListener<(IDamageReceiver damageProvider, int value)>(UnitEventType.Damage, OnOwnerDamage);
    }
    public void CancelOwner()
    {
        if (owner == null) return;
        owner.unitLinker.pets.Remove(holder);
        owner.unitLinker.DistributePetPoses();
        if (petAbilityHandler != null) petAbilityHandler.Release();
        owner.unitLinker.RemoveListener(UnitEventType.ExitMainWorld, OnOwnerExitMainWorld);
        owner.unitLinker.RemoveListener<(IDamageProvider damageProvider, int value, DamageSourceType hurtSourceType)>(UnitEventType.Hurt, OnOwnerHurt);
        owner.unitLinker.RemoveListener<(IDamageReceiver damageProvider, int value)>(UnitEventType.Damage, OnOwnerDamage);
        owner = null;
        // Owner is cleared before the death call, so a CancelOwner reached again from it returns
        // at the null check. Death applies only to Derivants still in the main world whose config
        // sets deadWithOwner.
        if (holder is Derivant && holder.World == Config_Level.I.mainWorld && ((Derivant)holder).config.deadWithOwner)
        {
            holder.unitLinker.TryDead(DamageSourceType.Rule);
        } 
    }
    public void OnOwnerExitMainWorld()
    {
        CancelOwner();
    }
    public void OnOwnerHurt((IDamageProvider damageProvider, int value, DamageSourceType hurtSourceType) _param)
    {
        TryChangeAttackTarget(_param.damageProvider as UnitBase);
    }
    public void OnOwnerDamage((IDamageReceiver damageProvider, int value) _param)
    {
        TryChangeAttackTarget(_param.damageProvider as UnitBase);
    }
    public void TryChangeAttackTarget(UnitBase _target)
    {
        if (_target == null) return;
        // A current target is kept for 3 game hours. If the attack started at hour 10, an event at
        // hour 12 keeps it (13 < 12 fails) and one at hour 14 replaces it. The candidate must lie
        // within the holder's social distance of the owner by cross distance, and must be neither
        // the owner nor the pet.
        if(attackStartHourTime + 3 < Level.I.hourTime || attackTarget == null)
        {
            if (Vector2IntExtend.CrossDistance(_target.CenterPos - owner.PivotPos) < holder.unitLinker.GetSocialMaxDistance() && _target != owner && _target != holder)
            {
                attackTarget = _target;
                attackStartHourTime = Level.I.hourTime;
            }
        }
    }

    void IUnitBehaviorHandler.Update() { }
    /// <summary>
    /// High while attacking, Low without an owner, Middle while following.
    /// </summary>
    ExecutePriority IUnitBehaviorHandler.ExecutePriority => attackTarget != null ? ExecutePriority.High : owner == null ? ExecutePriority.Low : ExecutePriority.Middle;
    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        if(owner == null)
        {
            if(holder is Derivant)
            {
                var _petDerivant = (Derivant)holder;
                if (_petDerivant.config.autoFindOwner)
                {
                    //按规则查找距离内宠物不多于一只的物体随机返回
                    var _checkers = Map.I.GetCrossRangeUnits(_petDerivant.config.findOwnerChecker, holder.PivotPos, holder.unitLinker.GetSocialMaxDistance(), a => a.unitLinker.pets.Count <= 1);
                    if (_checkers.Count > 0) SetOwner(Level.I.RandomSelect(holder.PivotPos, _checkers));
                }
            }
            // Fails when no owner was found, which includes every non-Derivant holder without one.
            if (owner == null) return ExecuteStatus.Fail;
        }
        var text = holder.unitLinker.socialBehaviorHandler;
        // The range limit here is the level-wide socialMaxDistance, not the holder's
        // GetSocialMaxDistance used when choosing the target.
        if (attackTarget != null)
        {
            //判断是否目标无效及距离主宰计算
            if (attackTarget.LifeStatus != LifeStatus.Alive || Vector2IntExtend.CrossDistance(attackTarget.CenterPos - owner.PivotPos) > Config_Level.I.socialMaxDistance)
            {
                attackTarget = null;
            }
        }
        if (attackTarget != null)
            return text.TryHandleSocial(attackTarget, Config_Level.I.attackBehavior, null, () => attackTarget = null);
        holder.unitLinker.moveBehaviorHandler.FollowTarget(followTarget);
        return ExecuteStatus.Running;
    }

    /// <summary>
    /// A missing owner or target is saved as ID 0.
    /// </summary>
    public Data Serialize()
    {
        return new Data()
        {
            owner = owner == null ? 0 : owner.ID,
            followTarget = IMoveTarget.Serialize(followTarget),
            petAbilityHandler = petAbilityHandler == null ? null : petAbilityHandler.Serialize(),
            attackTarget = attackTarget == null ? 0 : attackTarget.ID,
            attackStartHourTime = attackStartHourTime
        };
    }
    public void Deserialize(Data data)
    {
        // SetOwner runs first and re-subscribes to the owner, so the ability handler is set up
        // with the owner before its saved state loads.
        var _owner = UnitControl.I.IdToUnit(data.owner);
        if (_owner != null) SetOwner(_owner);
        followTarget = IMoveTarget.Deserialize(data.followTarget) as MoveTargetWithOffset;

        petAbilityHandler?.Deserialize(data.petAbilityHandler);
    }
}
