/*
 * Runs a unit's hourly life cycle and its behavior each cycle. The constructor subscribes to the
 * unit's PassHour event, which handles old age, the dying countdown, pregnancy and birth, and
 * hunger. It also subscribes to ExitMainWorld, which clears the status log and leaves any
 * container. In each alive cycle, CycleUpdate_Alive runs every unconditional handler, then tries
 * the priority-sorted ordered handlers until one does not fail, and falls back to wandering.
 * TryPregnant creates the children at conception through SpawnChild and keeps them in an embryo,
 * which the PassHour listener delivers when the pregnancy ticker fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using ProtoBuf;

public class AnimalHandler
{
    public UnitBase holder;
    [TextArea(2, 10)]
    public List<LocalizeText> statusLog;
    public EventLogs eventLogs;

    /// <summary>
    /// Non-null exactly while pregnant: set by TryPregnant, cleared after birth or when the mother
    /// is no longer alive.
    /// </summary>
    public UnitEmbryo embryo;
    public Ticker dyingTicker;
    public Ticker pregnancyTicker;
    public Ticker starveTicker;
    public Ticker hungryCostTicker;

    /// <summary>
    /// Every handler here runs each cycle, in the order given to the constructor; serialized
    /// handler order is stored as indices into this list.
    /// </summary>
    public List<IUnitBehaviorHandler> handlers;
    public Ticker orderBehaviorTicker;
    /// <summary>
    /// A separate copy of the same handlers, so sorting by priority never reorders handlers and the
    /// saved indices stay valid.
    /// </summary>
    public List<IUnitBehaviorHandler> orderHandlers;

    public UnitBase container;

    /// <summary>
    /// Sorts by descending ExecutePriority, e.g. priorities 1, 5, 3 become 5, 3, 1, so the highest
    /// priority is tried first.
    /// </summary>
    private static readonly Comparison<IUnitBehaviorHandler> ORDER_HANDLER_COMPARISON = (_a, _b) =>
    {
        return _b.ExecutePriority.CompareTo(_a.ExecutePriority);
    };

    private bool m_isWander;
    private bool m_isAnimal;

    public bool IsPregnancy => embryo != null;

    public AnimalHandler(UnitBase _holder, List<IUnitBehaviorHandler> _handlers)
    {
        statusLog = new List<LocalizeText>();
        eventLogs = new EventLogs();
        holder = _holder;
        holder.unitLinker.animalHandler = this;
        // HasFlag is true when every bit of the unit's basic type is also set in Animal; only such
        // units get dying, pregnancy and hunger processing below.
        m_isAnimal = UnitBasicType.Animal.HasFlag(holder.unitLinker.GetUnitBasicType());

        // The lambda reads the ticker fields each time it runs, so the tickers assigned further
        // down, or replaced by Deserialize, are the ones it uses.
        holder.unitLinker.AddListener(UnitEventType.PassHour, () =>
        {
            if (holder.LifeStatus == LifeStatus.Alive)
            {
                // Old age only starts dying; in the same hour the dying countdown below can
                // already tick because LifeStatus is read again.
                if (holder.unitLinker.attributeHandler.Age >= holder.unitLinker.attributeHandler.Lifetime)
                {
                    holder.unitLinker.Dying(DamageSourceType.Natural);
                }

                // Re-sorts orderHandlers once per long-action interval, so priority changes take
                // effect on that schedule rather than every cycle.
                orderBehaviorTicker.TickOnce(Config_Level.I.longActionDuration, () =>
                {
                    OrderUnitBehaviorHandlerList();
                });
            }

            if (m_isAnimal)
            {
                if (holder.LifeStatus == LifeStatus.Dying)
                {
                    dyingTicker.Tick(Config_Level.I.dyingHour, () =>
                    {
                        holder.unitLinker.TryDead(holder.unitLinker.unitHandler.damageSourceType);
                    });
                }
                else
                {
                    // Clearing while not dying means a unit that recovers starts the countdown
                    // over if it begins dying again.
                    dyingTicker.Clear();
                }

                if (embryo != null)
                {
                    if (holder.LifeStatus == LifeStatus.Alive)
                    {
                        // Children already exist from conception; here they are linked to both
                        // parents, placed in the world at the mother's position and moved into her
                        // container.
                        pregnancyTicker.TickOnce(embryo.PregnentHour, () =>
                        {
                            var logComp = Config_LocalizedText.I.logChildBorn.Text;
                            logComp.AddSubText("0", new LocalizeText() { content = embryo.children.Count.ToString() });
                            holder.unitLinker.animalHandler?.LogEvent(logComp);

                            var father = embryo.father;
                            var mother = embryo.mother;
                            var children = embryo.children;
                            // Read once before the loop so every child of the litter goes into the
                            // same container.
                            var babyContainer = mother.unitLinker.Container;

                            foreach (var child in children)
                            {
                                child.unitLinker.AddSpecialRelationship(father, SpecialRelationship.Parent);
                                child.unitLinker.AddSpecialRelationship(mother, SpecialRelationship.Parent);
                                father.unitLinker.AddSpecialRelationship(child, SpecialRelationship.Child);
                                mother.unitLinker.AddSpecialRelationship(child, SpecialRelationship.Child);
                                mother.unitLinker.GetFamily()?.JoinChild(child);

                                child.unitLinker.SpawnInMainWorld(mother.CenterPos);
                                child.unitLinker.Invoke(UnitEventType.Born);
                                child.unitLinker.HealAllStatus();
                                child.unitLinker.animalHandler.SetContainer(babyContainer);

                                if (holder?.Family?.House != null)
                                {
                                    holder.Family.House.unitLinker.Invoke<UnitBase>(UnitEventType.LivingUnitBirth, child);
                                }

                                if (holder.unitLinker.Container != null)
                                {
                                    holder.unitLinker.Container.unitLinker.Invoke<UnitBase>(UnitEventType.BornInThis, child);
                                }
                            }

                            // Cleared before GiveBirth fires, so listeners already see IsPregnancy
                            // as false.
                            embryo = null;
                            holder.unitLinker.Invoke<List<UnitBase>>(UnitEventType.GiveBirth, children);
                            holder.unitLinker.UnitChange();
                            Level.I.SpawnAnim(Art_Level.I.birthAnimPrefab, mother.ViewCenterPos);
                        });
                    }
                    else
                    {
                        // A mother that is not alive loses the pregnancy: the pregnancy buff is
                        // removed and the unborn children are dropped without ever being spawned.
                        holder.unitLinker.buffHandler?.RemoveBuffs((a) => { return a.config == Config_Level.I.pregnancyBuff; });
                        embryo = null;
                    }
                }
                else
                {
                    pregnancyTicker.Clear();
                }

                //饥饿时长处理
                starveTicker.Tick(Config_Level.I.hungryEffectHour, () =>
                {
                    // At or below the starve threshold the starvation effects fire, otherwise the
                    // satiety effects; both run on the hungryEffectHour interval.
                    if (holder.AttributeHandler.HungryConfig.score <= Config_Level.I.starveHungry.score)
                    {
                        AbilityControl.I.TriggerEffect(Config_Level.I.starveEffectEntries.Entries, holder, null, null, holder);
                    }
                    else
                    {
                        AbilityControl.I.TriggerEffect(Config_Level.I.satietyEffectEntries.Entries, holder, null, null, holder);
                    }
                });

                // The interval is the reciprocal of the hourly cost: a cost of 0.25 gives 4 and a
                // cost of 2 gives 0.5, each firing removing one hunger point; zero or negative
                // cost skips the reciprocal entirely.
                var hourCost = holder.unitLinker.hungryCost.Modify(Config_Level.I.hungryCostEachHour);
                if (hourCost > 0)
                {
                    hungryCostTicker.Tick(1 / hourCost, () =>
                    {
                        holder.AttributeHandler.RawAttributeModify(AttributeType.Hungry, -1, AttributeModifySourceType.None);
                    });
                }
            }
        });

        holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            statusLog.Clear();
            SetContainer(null);
        });

        // Tickers are created after the listeners are registered, which is enough because the
        // listeners only read them when an event fires.
        dyingTicker = new Ticker(1);
        pregnancyTicker = new Ticker(1);
        starveTicker = new Ticker(1);
        hungryCostTicker = new Ticker(1);

        handlers = _handlers;
        // ToList copies the list so orderHandlers can be sorted independently of handlers.
        orderHandlers = _handlers.ToList();
        orderBehaviorTicker = new Ticker(1);
        OrderUnitBehaviorHandlerList();

        m_isWander = false;
        // Derivants wander only when their config allows it; every other unit type wanders.
        if (holder is Derivant derivant)
        {
            if (derivant.config.isWander)
            {
                m_isWander = true;
            }
        }
        else
        {
            m_isWander = true;
        }
    }

    public void SetContainer(UnitBase _newContainer)
    {
        // Passing the current container does nothing; null on either side just skips the exit or
        // enter step.
        if (_newContainer != container)
        {
            if (container != null)
            {
                //退出旧的容器
                if (container is Ship container_ship)
                {
                    container_ship.RemoveFromItinerary(holder);
                }
                else
                {
                    container.unitLinker.unitContainerHandler.Exit(holder);
                }
            }

            if (_newContainer != null)
            {
                //进入新的容器
                if (_newContainer is Ship container_Ship)
                {
                    container_Ship.AddToItinerary(holder);
                }
                else
                {
                    _newContainer.unitLinker.unitContainerHandler.Enter(holder);
                }
            }
        }
    }

    public void CycleUpdate_Alive()
    {
        statusLog.Clear();

        //执行无条件行为
        for (int i = 0; i < handlers.Count; i++)
        {
            // Unconditional handlers run even when movement is busy, before the early return
            // below.
            handlers[i].Update();
        }

        // While a move is in progress, no ordered handler is tried and no wandering starts.
        if (holder.unitLinker.moveBehaviorHandler.IsBusy)
        {
            return;
        }

        for (int i = 0; i < orderHandlers.Count; i++)
        {
            // The first handler whose result is anything but Fail ends the cycle, so
            // lower-priority handlers only run when all higher ones fail.
            if (orderHandlers[i].Execute() != ExecuteStatus.Fail)
            {
                return;
            }
        }

        if (m_isWander)
        {
            // Reached only when every ordered handler failed, or there are none.
            holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
        }
    }

    private void OrderUnitBehaviorHandlerList()
    {
        orderHandlers.Sort(ORDER_HANDLER_COMPARISON);
    }

    public string GetStatusLog()
    {
        // Capacity assumes about 16 characters per entry; an empty log gives an empty string, and
        // every entry, including the last, ends with a newline.
        var text = new StringBuilder(statusLog.Count * 16);
        foreach (var log in statusLog)
        {
            text.Append(log.Text);
            text.Append('\n');
        }
        return text.ToString();
    }

    public void LogEvent(LocalizeText _log)
    {
        eventLogs.LogEvent(_log);
    }

    public void LogStatus(LocalizeText _log)
    {
        statusLog.Add(_log);
    }

    public void TryPregnant(UnitBase _father)
    {
        // Either parent's stop counter above zero blocks conception outright.
        if (holder.unitLinker.stopPregnantCounter > 0 || _father.unitLinker.stopPregnantCounter > 0)
        {
            return;
        }

        // Probability and litter range are the averages of both parents, e.g. 0.4 and 0.6 give a
        // 0.5 chance.
        var pregentProb = (_father.unitLinker.GetPregnentProb() + holder.unitLinker.GetPregnentProb()) / 2;
        var birthCountRange = (_father.unitLinker.GetBirthCountRange() + holder.unitLinker.GetBirthCountRange()) / 2;
        if (Level.I.levelRandom.Random(pregentProb))
        {
            var children = new List<UnitBase>();
            // With both ranges (2,4) the draw is Range(2, 5); Max keeps at least one child even if
            // the averaged range is zero or negative.
            var count = Mathf.Max(1, Level.I.levelRandom.Range(birthCountRange.x, birthCountRange.y + 1));
            for (int i = 0; i < count; i++)
            {
                var child = SpawnChild(_father, holder);
                if (child != null)
                {
                    children.Add(child);
                }
            }

            // If SpawnChild returned null for every child, for example for an unsupported pair of
            // unit types, no pregnancy starts.
            if (children.Count > 0)
            {
                embryo = new UnitEmbryo()
                {
                    mother = holder,
                    father = _father,
                    children = children,
                };

                // The buff lasts embryo.PregnentHour, the same value the pregnancy ticker waits
                // for before birth.
                var buff = new Buff(Config_Level.I.pregnancyBuff, embryo.PregnentHour);
                holder.unitLinker.buffHandler.AttachBuff(buff);

                holder.unitLinker.Invoke(UnitEventType.Pregnant);
                holder.unitLinker.UnitChange();
                holder.unitLinker.animalHandler?.LogEvent(Config_LocalizedText.I.logPregnant.Text);
            }
        }
    }

    public UnitBase SpawnChild(UnitBase _father, UnitBase _mother)
    {
        // The child takes the father's or the mother's gender with equal chance.
        var gender = Level.I.levelRandom.Random(0.5f) ? _father.Gender : _mother.Gender;

        if (_father is Human father_Human && _mother is Human mother_Human)
        {
            var child = new Human();
            child.Create();
            child.attributeHandler.healthMax = 100;
            // Each trait moves from the parents' average toward a random 0 to 100 value by
            // geneticRandomProp: parents 60 and 80 average 70, random 20, prop 0.2 gives 70 + (20
            // − 70) × 0.2 = 60.
            child.attributeHandler.charm = (int)Mathf.Lerp((float)((father_Human.attributeHandler.charm + mother_Human.attributeHandler.charm) / 2),
                                                            (float)Level.I.levelRandom.Range(0, 100 + 1),
                                                            Config_Level.I.geneticRandomProp);
            child.attributeHandler.strength = (int)Mathf.Lerp((float)((father_Human.attributeHandler.strength + mother_Human.attributeHandler.strength) / 2),
                                                            (float)Level.I.levelRandom.Range(0, 100 + 1),
                                                            Config_Level.I.geneticRandomProp);
            child.attributeHandler.wisdom = (int)Mathf.Lerp((float)((father_Human.attributeHandler.wisdom + mother_Human.attributeHandler.wisdom) / 2),
                                                            (float)Level.I.levelRandom.Range(0, 100 + 1),
                                                            Config_Level.I.geneticRandomProp);
            child.attributeHandler.happiness = (int)Mathf.Lerp((float)((father_Human.attributeHandler.happiness + mother_Human.attributeHandler.happiness) / 2),
                                                            (float)Level.I.levelRandom.Range(0, 100 + 1),
                                                            Config_Level.I.geneticRandomProp);
            // Lifetime is pulled toward the configured human lifetime instead of a random value.
            child.attributeHandler.lifetime = (int)Mathf.Lerp((float)((father_Human.attributeHandler.lifetime + mother_Human.attributeHandler.lifetime) / 2),
                                                             Config_Level.I.humanLifetime,
                                                             Config_Level.I.geneticRandomProp);
            child.attributeHandler.hungry = mother_Human.attributeHandler.hungry;
            child.unitHandler.id = UnitControl.I.humanIdCounter++;

            // The father's surname is used only if the mother has a couple relationship with him;
            // otherwise the configured bastard name is used.
            var marryStatus = _mother.unitLinker.socialBehaviorHandler.coupleRelationships.Exists((a) => a.target == _father);

            child.unitLinker.unitHandler.gender = gender;
            child.lastName = marryStatus ? father_Human.lastName : Config_Level.I.bastardName;
            // Picks an in-pool first name matching the child's gender, falling back to any in-pool
            // name when none match; each candidate is weighted 1.
            var firstNames = ConfigTables.I.firstNames.Where(a => (!a.isOutPool) && a.gender == child.unitHandler.gender).ToList();
            if (firstNames.Count == 0)
            {
                firstNames = ConfigTables.I.firstNames.Where(a => (!a.isOutPool)).ToList();
            }
            child.firstName = firstNames.Choose((_) => { return 1; }, Level.I.levelRandom);
            child.unitLinker.Init(_father, _mother);
            return child;
        }
        else if (Level.I.levelRandom.Random(Mathf.Max(_father.unitLinker.bornHumanChildProb, _mother.unitLinker.bornHumanChildProb)))
        {
            // Parents that are not both human may still produce a new human with the higher of
            // their two probabilities; this child is not initialised with the parents.
            return UnitControl.I.SpawnNewHuman();
        }
        else if (_father is Beast && _mother is Beast mother_Glub)
        {
            // A beast child copies the mother's config and current hunger, like the human branch
            // does with hunger.
            var child = new Beast()
            {
                config = mother_Glub.config
            };
            child.Create();
            child.unitLinker.unitHandler.gender = gender;
            child.attributeHandler.hungry = mother_Glub.attributeHandler.hungry;
            child.unitHandler.id = UnitControl.I.beastIdCounter++;
            child.unitLinker.Init(_father, _mother);
            return child;
        }

        // Any other pair of unit types produces no child, which TryPregnant skips.
        return null;
    }

    public Data Serialize()
    {
        var data = new Data();
        data.eventLogs = eventLogs.Serialize();
        data.embryo = embryo?.Serialize();
        data.pregnancyTicker = pregnancyTicker;
        data.starveTicker = starveTicker;
        data.hungryCostTicker = hungryCostTicker;
        data.dyingTicker = dyingTicker;
        data.orderBehaviorTicker = orderBehaviorTicker;
        // Sort order is stored as indices into handlers, so loading needs the same handlers in the
        // same order.
        data.orderUnitBehaviorHandlerList = orderHandlers.Select(a => handlers.IndexOf(a)).ToList();
        // Zero stands for no container.
        data.container = container?.ID ?? 0;
        return data;
    }

    public void Deserialize(Data data)
    {
        // Tickers and the embryo are replaced from the data; orderHandlers is rebuilt by index, so
        // each saved index must be valid for handlers.
        statusLog = data.statusLog.Select(a => new LocalizeText(a)).ToList();
        eventLogs.Deserialize(data.eventLogs);
        embryo = UnitEmbryo.Deserialize(data.embryo);
        pregnancyTicker = data.pregnancyTicker;
        starveTicker = data.starveTicker;
        hungryCostTicker = data.hungryCostTicker;
        dyingTicker = data.dyingTicker;
        orderBehaviorTicker = data.orderBehaviorTicker;
        orderHandlers = data.orderUnitBehaviorHandlerList.Select(a => handlers[a]).ToList();
        // Assigns the field directly rather than through SetContainer, so no Enter or itinerary
        // call is made on load.
        container = UnitControl.I.IdToUnit(data.container);
    }

    /// <summary>
    /// Protobuf-net save format for AnimalHandler; the ProtoMember numbers identify fields in saved
    /// data, so an existing number must not be reused for another field.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public LifeStatus lifeStatus;
        [ProtoMember(2)]
        public List<LocalizeText.Data> statusLog = new List<LocalizeText.Data>();
        [ProtoMember(3)]
        public EventLogs.Data eventLogs;

        [ProtoMember(4)]
        public UnitEmbryo.Data embryo;
        [ProtoMember(5)]
        public Ticker pregnancyTicker;
        [ProtoMember(6)]
        public Ticker starveTicker;
        [ProtoMember(7)]
        public Ticker hungryCostTicker;
        [ProtoMember(8)]
        public Ticker dyingTicker;
        [ProtoMember(10)]
        public Ticker orderBehaviorTicker;
        [ProtoMember(11)]
        public List<int> orderUnitBehaviorHandlerList = new List<int>();
        [ProtoMember(12)]
        public int container;
    }
}
