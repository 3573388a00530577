/*
 * Runs a beast's low-priority AI. Each Execute call feeds when the hunger score is at or below the
 * config's eat threshold, otherwise mates when allowed, and otherwise wanders in its guard area
 * while the sex cooldown counts toward re-enabling mating. Food and mate searches share
 * findTicker, scan nearby cells or beasts, pick a target at random and pass it to
 * socialBehaviorHandler.HandleSocial, whose callbacks clear the target. The Init listener resolves
 * foodData, which FindFood and the Kill listener read. Serialize and Deserialize turn unit
 * references into ids and foodData into a list index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using Random = UnityEngine.Random;

public class BeastBehaviorHandler : IUnitBehaviorHandler
{
    public Beast holder;
    public bool canSex;
    public Ticker hungryCdTicker, sexCdTicker, pregnancyTicker, eatTicker, findTicker, hungryLostHpTicker;
    public Beast sexTarget;
    public FoodData foodData;
    public MapPoint eatPointTarget;
    public UnitBase eatUnitTarget;
    /// <summary>
    /// Needs both the flag and room under the population cap for this config: with a cap of 10 and
    /// 10 such beasts counted, it is false even when canSex is true.
    /// </summary>
    public bool CanSex => canSex && UnitControl.I.GetBeastCount(holder.config) < UnitControl.I.beastMaxCountDict[holder.config];

    public BeastBehaviorHandler(Beast _holder)
    {
        holder = _holder;
        // All six tickers are built from the same GetCycleHour value of the unit.
        hungryCdTicker = new Ticker(holder.unitLinker.GetCycleHour());
        sexCdTicker = new Ticker(holder.unitLinker.GetCycleHour());
        pregnancyTicker = new Ticker(holder.unitLinker.GetCycleHour());
        eatTicker = new Ticker(holder.unitLinker.GetCycleHour());
        findTicker = new Ticker(holder.unitLinker.GetCycleHour());
        hungryLostHpTicker = new Ticker(holder.unitLinker.GetCycleHour());
            
        holder.unitLinker.AddListener<UnitBase>(UnitEventType.Kill, _target =>
        {
            // Only kills matching a hungryFoods selector feed the beast; entries found only in the
            // wider foods list give nothing here.
            if (foodData.hungryFoods.Any(_food => _target.SelectUnit(_food.unitSelector)))
            {
                var log = Config_LocalizedText.I.logEatSomeone.Text;
                log.AddSubText("0", _target.DisplayName);
                holder.unitLinker.animalHandler?.LogEvent(log);
                switch (_target)
                {
                    case ResourceNode _rNode:
                        // Gain is twice the nutrition of the node's food resources: 3 items of
                        // nutrition 5 plus any non-food items give 3*5*2 = 30, since non-food
                        // entries add 0.
                        holder.attributeHandler.RawAttributeModify(AttributeType.Hungry,
                            _rNode.config.resources.Sum(_a => _a.key.isFood ? (_a.key.foodNutrition * _a.value) : 0) * 2,
                            AttributeModifySourceType.None);
                        break;
                    case Beast _beast:
                        // A killed beast is valued by its recipe results, with the same doubling.
                        holder.attributeHandler.RawAttributeModify(AttributeType.Hungry,
                            _beast.config.recipe.results.Sum(_a => _a.key.isFood ? (_a.key.foodNutrition * _a.value) : 0) * 2,
                            AttributeModifySourceType.None);
                        break;
                }
            }
        });
            
        holder.unitLinker.AddListener<(UnitBase, UnitBase)>(UnitEventType.Init, (_) =>
        {
            // List.Find gives the first entry whose selector matches this beast, or null if none
            // does.
            foodData = Config_Level.I.foodDatas.Find((b) => holder.SelectUnit(b.unitSelector));
        });
    }

    /// <summary>
    /// Nothing runs per frame; all behavior lives in Execute.
    /// </summary>
    void IUnitBehaviorHandler.Update() {}
    
    ExecutePriority IUnitBehaviorHandler.ExecutePriority => ExecutePriority.Low;

    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        if (holder.attributeHandler.HungryConfig.score <= holder.config.eatHungry.score)
        {
            FindFood();
            return ExecuteStatus.Running;
        }
        
        if (CanSex)
        {
            FindSex();
            return ExecuteStatus.Running;
        }

        // The sex cooldown only advances on idle ticks, so ticks spent eating or courting do not
        // count toward it.
        holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
            
        if (holder.animalHandler.IsPregnancy == false)
        {
            // The wait is sexHour adjusted by the unit's sexCd modifier; when it elapses canSex
            // turns on and CanSex can route the next call to FindSex.
            sexCdTicker.Tick(holder.unitLinker.sexCd.Modify(holder.config.sexHour), () => { canSex = true; });    
        }

        return ExecuteStatus.Running;
    }

    private bool CanEat(UnitBase _unit)
    {
        // A target must be alive, not the beast itself, and reachable by the move handler.
        return _unit.LifeStatus == LifeStatus.Alive && _unit != holder &&
               !holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_unit);
    }

    public void FindFood()
    {
        if (PlayerControl.I.CurrentReadable == holder)
        {
            holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logSearchFood.Text);
        }
        // Below the stricter eatHungryFoodHungry score the search keeps only to hungryFoods;
        // otherwise the full foods list is used.
        var foods = holder.attributeHandler.HungryConfig.score <= holder.config.eatHungryFoodHungry.score
            ? foodData.hungryFoods
            : foodData.foods;
            
        if (eatUnitTarget != null)
        {
            // A dead or unreachable target is dropped so the search below can run in the same
            // call.
            if (!CanEat(eatUnitTarget))
            {
                eatUnitTarget = null;    
            }
        }
            
        if (eatUnitTarget == null)
        {
            // The search is throttled by findTicker, which FindSex also ticks, so food and mate
            // searches share one timer.
            findTicker.Tick(Config_Level.I.superLongActionDuration, () =>
            {
                // Radius 1 is tried before radius 2, and within a radius foods go in list order,
                // so the first food type with any match wins.
                for (int i = 1; i <= 2; i++)
                {
                    foreach (var _food in foods)
                    {
                        var targets = Map.I.GetGridUnits(holder.World, _food.unitSelector.basicType, holder.CenterPos, i)
                            .Where(a => CanEat(a) && a.SelectUnit(_food.unitSelector));

                        if (targets.Count() > 0)
                        {
                            // The lazy query is enumerated again here, so RandomSelect sees the
                            // same filtered candidates.
                            eatUnitTarget = Level.I.RandomSelect(holder.CenterPos, targets);
                            return;
                        }
                    }
                }
            });
        }
            
        if (eatUnitTarget != null)
        {
            // The last callback clears the target so the next call looks for food again.
            holder.socialBehaviorHandler.HandleSocial(eatUnitTarget, Config_Level.I.attackBehavior,
                null, () => { eatUnitTarget = null; });
        }
        else
        {
            // With no target, the beast keeps wandering while the search timer runs.
            holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
        }
    }

    private bool CanSexWith(Beast _beast)
    {
        // A partner must share this config, be alive, pass its own CanSex (flag and cap), be of
        // the other gender and be reachable.
        return _beast != holder && _beast.config == holder.config &&
               _beast.unitHandler.LifeStatus == LifeStatus.Alive &&
               _beast.beastBehaviorHandler.CanSex &&
               _beast.unitLinker.GetGender() != holder.unitLinker.GetGender() &&
               !holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_beast);
    }

    public void FindSex()
    {
        if (sexTarget != null && !CanSexWith(sexTarget))
        {
            sexTarget = null;
        }
        
        if (sexTarget == null)
        {
            if (PlayerControl.I.CurrentReadable == holder)
            {
                holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logSexTarget.Text);
            }
            findTicker.Tick(Config_Level.I.superLongActionDuration, () =>
            {
                var targets = new List<Beast>();
                // The callback returns true once five candidates are gathered, and the random pick
                // below uses at most those five.
                Map.I.ActionOnNearestBeasts(holder.CenterPos, 2, (_beast) =>
                {
                    if (CanSexWith(_beast))
                    {
                        targets.Add(_beast);
                        if (targets.Count >= 5)
                        {
                            return true;
                        }
                    }

                    return false;
                });
                
                if (targets.Count > 0)
                {
                    sexTarget = Level.I.RandomSelect(holder.CenterPos, targets);
                }
            });
        }

        if (sexTarget == null)
        {
            holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
            return;
        }
        // Wander data is reset before heading to the partner.
        holder.unitLinker.moveBehaviorHandler.ResetWanderData();
        holder.socialBehaviorHandler.HandleSocial(sexTarget, Config_Level.I.sexBehavior,
            () =>
            {
                // Clearing canSex makes Execute run the cooldown again before the next mating.
                canSex = false;
                sexTarget = null;
            },
            () => sexTarget = null);
    }

    /// <summary>
    /// Units are stored by id and foodData by list index; member numbers begin at 2.
    /// </summary>
    [ProtoContract()]
    public class Data
    {
        [ProtoMember(2)] public bool canSex;
        [ProtoMember(3)] public Ticker hungryCdTicker;
        [ProtoMember(4)] public Ticker sexCdTicker;
        [ProtoMember(5)] public Ticker pregnancyTicker;
        [ProtoMember(6)] public Ticker eatTicker;
        [ProtoMember(7)] public Ticker findTicker;
        [ProtoMember(8)] public Ticker hungryLostHpTicker;
        [ProtoMember(9)] public int sexTarget;
        [ProtoMember(10)] public int foodData;
        [ProtoMember(11)] public Vector2IntExtend.Data eatPointTarget;
        [ProtoMember(12)] public int eatUnitTarget;
    }

    public BeastBehaviorHandler.Data Serialize()
    {
        return new Data()
        {
            canSex = this.canSex,
            hungryCdTicker = this.hungryCdTicker,
            sexCdTicker = this.sexCdTicker,
            pregnancyTicker = this.pregnancyTicker,
            eatTicker = this.eatTicker,
            findTicker = this.findTicker,
            hungryLostHpTicker = this.hungryLostHpTicker,
            sexTarget = sexTarget?.unitHandler?.id ?? default,
            foodData = Config_Level.I.foodDatas.IndexOf(foodData),
            eatPointTarget = eatPointTarget != null ? Vector2IntExtend.Serialize(eatPointTarget.pos) : null,
            eatUnitTarget = eatUnitTarget?.ID ?? default,
        };
    }

    public void Deserialize(BeastBehaviorHandler.Data data)
    {
        canSex = data.canSex;
        hungryCdTicker = data.hungryCdTicker;
        sexCdTicker = data.sexCdTicker;
        pregnancyTicker = data.pregnancyTicker;
        eatTicker = data.eatTicker;
        findTicker = data.findTicker;
        hungryLostHpTicker = data.hungryLostHpTicker;
        // The as cast turns a unit that is not a Beast into null.
        sexTarget = UnitControl.I.IdToUnit(data.sexTarget) as Beast;
        // On -1 the foodData already held is left unchanged.
        if (data.foodData != -1)
        {
            foodData = Config_Level.I.foodDatas[data.foodData];
        }
        // The map point is looked up again from its stored position.
        eatPointTarget = data.eatPointTarget != null ? Map.I.GetMapPoint(Vector2IntExtend.Deserialize(data.eatPointTarget)) : null;
        eatUnitTarget = UnitControl.I.IdToUnit(data.eatUnitTarget);
    }
}
