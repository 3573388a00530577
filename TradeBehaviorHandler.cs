/*
 * Runs a unit through a round-trip trade: it takes a share of the family's money, buys goods in
 * its home society, travels to a target society, sells them there, buys there with the proceeds,
 * walks home and sells again. Each Execute call runs one step of the current TradeStage, and a
 * stage moves on when BuyResources or SellResources returns Fail or a move ends.
 * carryResourceDict, selfSocietyMoney and targetSocietyMoney carry the trade between stages.
 * ExitTrade hands goods and the home budget back to the family, clears the stage and starts the
 * cooldown. Data, Serialize and Deserialize save and restore the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using UnityEngine.Serialization;

public class TradeBehaviorHandler : IUnitBehaviorHandler
{
    /// <summary>
    /// True once the cooldown has passed: with lastTradeHour 10 and tradeCoolDownHour 24 it turns
    /// true only when hourTime exceeds 34.
    /// </summary>
    public bool IsTradeCoolDown => lastTradeHour + Config_Level.I.tradeCoolDownHour < Level.I.hourTime;

    /// <summary>
    /// The two buy stages share one status text, as do the two sell stages; a stage value not
    /// listed yields null.
    /// </summary>
    public LocalizeText StageName
    {
        get
        {
            switch (stage)
            {
                case TradeStage.None:
                    return Config_LocalizedText.I.uiEmpty.Text;
                case TradeStage.Ready:
                    return Config_LocalizedText.I.tradeStatus_Ready.Text;
                case TradeStage.Source_Buy:
                case TradeStage.Target_Buy:
                    return Config_LocalizedText.I.tradeStatus_Buy.Text;
                case TradeStage.Go:
                    return Config_LocalizedText.I.tradeStatus_Go.Text;
                case TradeStage.Target_Sell:
                case TradeStage.Source_Sell:
                    return Config_LocalizedText.I.tradeStatus_Sell.Text;
                case TradeStage.Back:
                    return Config_LocalizedText.I.tradeStatus_Back.Text;
            }

            return null;
        }
    }

    public UnitBase holder;

    /// <summary>
    /// The default value means idle: the priority getter and the occupation listener both test
    /// against it.
    /// </summary>
    public TradeStage stage;
    public Society sourceSociety;
    public Vector2Int sourcePos;

    public Society targetSociety;
    public Vector2Int targetPos;

    /// <summary>
    /// Goods bought but not yet sold. SellResources removes entries that reach zero, so Count &gt;
    /// 0 means goods remain.
    /// </summary>
    public Dictionary<Config_Resource, int> carryResourceDict = new Dictionary<Config_Resource, int>();

    /// <summary>
    /// Set by ExitTrade and read by IsTradeCoolDown.
    /// </summary>
    public float lastTradeHour = 0;
    /// <summary>
    /// Budget spent and earned in the home society. It is moved out of Family.money at Ready and
    /// credited back by RecycleResources.
    /// </summary>
    public int selfSocietyMoney = 0;
    /// <summary>
    /// Balance for the target society. It starts at zero, grows only through sales there and then
    /// pays for purchases there.
    /// </summary>
    public int targetSocietyMoney = 0;

    /// <summary>
    /// Paces buy and sell attempts so each happens through the ticker with normalActionDuration
    /// rather than on every Execute call.
    /// </summary>
    public Ticker actionTicker;


    public TradeBehaviorHandler(UnitBase _holder)
    {
        holder = _holder;
        // Registers itself on the unit's linker so other handlers can reach it.
        holder.unitLinker.tradeBehaviorHandler = this;
        actionTicker = new(holder.unitLinker.GetCycleHour());
        //监听职业切换，如果当前有相关的功能需求，则推出功能回家
        holder.unitLinker.AddListener(UnitEventType.OccupationChange, () =>
        {
            // Only an active trade is unwound, so goods and money go back to the family and the
            // cooldown restarts.
            if (stage != default)
            {
                ExitTrade();
            }
        });
    }

    /// <summary>
    /// Empty; all trade work happens in Execute.
    /// </summary>
    void IUnitBehaviorHandler.Update()
    {
    }

    ExecutePriority IUnitBehaviorHandler.ExecutePriority
    {
        get
        {
            // An idle handler asks for Low priority, an active trade for Middle.
            if (stage == default)
            {
                return ExecutePriority.Low;
            }

            return ExecutePriority.Middle;
        }
    }

    /// <summary>
    /// Every listed stage returns Running even when it ends the trade this step. Only an unlisted
    /// stage, such as the default, reports Fail.
    /// </summary>
    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        switch (stage)
        {
            default:
                return ExecuteStatus.Fail;
            case TradeStage.Ready:
                //按比例出钱
                selfSocietyMoney = Mathf.FloorToInt(holder.Family.money * Config_Level.I.tradeInvestmentRatio);
                holder.Family.CostMoney(selfSocietyMoney);
                SwitchStage(TradeStage.Source_Buy);

                break;

            //故乡买货-----------------------------------------------------------------------

            case TradeStage.Source_Buy:
                // Buys happen while wandering the home society's occupied area. A Fail from
                // BuyResources means nothing more qualifies, so the unit leaves with its goods or
                // ends the trade empty-handed.
                if (holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Occupied) == ExecuteStatus.Succuss)
                {
                    actionTicker.Tick(Config_Level.I.normalActionDuration, () =>
                    {
                        if (this.BuyResources(true) == ExecuteStatus.Fail)
                        {
                            if (carryResourceDict.Count > 0)
                            {
                                SwitchStage(TradeStage.Go);
                            }
                            else
                            {
                                ExitTrade();
                            }
                        }
                    });
                }

                break;

            //流浪去城市-----------------------------------------------------------------------

            case TradeStage.Go:
                // Any MoveTo result other than Succuss or Fail leaves the stage unchanged, so the
                // next Execute keeps moving.
                switch (holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(targetPos),
                            new Vector2Int(1, 1) * Config_Level.I.gridSize))
                {
                    case ExecuteStatus.Succuss:
                        // Reaching the position only counts if that grid still belongs to
                        // targetSociety, since ownership can change during the trip.
                        if (Map.I.GetMapGridWithPos(targetPos).society == targetSociety)
                        {
                            //如果到达了目标点，状态切换到卖掉背包中的东西，然后去买熟悉的东西

                            SwitchStage(TradeStage.Target_Sell);
                        }
                        else
                        {
                            //如果没有到达目标点也成功了则重新随机目标点
                            var targetGrids = targetSociety.occupyGrids;
                            // A target with no occupied grids left cannot be traded with, so the
                            // unit heads home.
                            if (targetGrids.Count > 0)
                            {
                                targetPos =
                                    targetGrids.Random(Level.I.levelRandom).PivotPointPos;
                            }
                            else
                            {
                                SwitchStage(TradeStage.Back);
                            }
                        }

                        break;
                    case ExecuteStatus.Fail:
                        SwitchStage(TradeStage.Back);
                        break;
                }

                break;

            //城市卖货-----------------------------------------------------------------------

            case TradeStage.Target_Sell:
                // SellResources fails only when carryResourceDict is empty, so buying in the
                // target starts after every good is sold.
                if (holder.unitLinker.moveBehaviorHandler.Wander(targetSociety, AreaType.Occupied) ==
                    ExecuteStatus.Succuss)
                {
                    actionTicker.Tick(Config_Level.I.normalActionDuration, () =>
                    {
                        if (SellResources(false) == ExecuteStatus.Fail)
                        {
                            SwitchStage(TradeStage.Target_Buy);
                        }
                    });
                }

                break;

            //城市买货-----------------------------------------------------------------------

            case TradeStage.Target_Buy:
                // Buying here spends targetSocietyMoney. When nothing is affordable or in stock,
                // the unit heads home.
                if (holder.unitLinker.moveBehaviorHandler.Wander(targetSociety, AreaType.Occupied) ==
                    ExecuteStatus.Succuss)
                {
                    actionTicker.Tick(Config_Level.I.normalActionDuration, () =>
                    {
                        if (BuyResources(false) == ExecuteStatus.Fail)
                        {
                            SwitchStage(TradeStage.Back);
                        }
                    });
                }

                break;

            //流浪回家-----------------------------------------------------------------------

            case TradeStage.Back:
                switch (holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(sourcePos),
                            new Vector2Int(1, 1) * Config_Level.I.gridSize))
                {
                    case ExecuteStatus.Succuss:
                        // Home arrival requires that the holder is still in sourceSociety and that
                        // the grid still belongs to it.
                        if (sourceSociety == holder.Society &&
                            Map.I.GetMapGridWithPos(sourcePos).society == sourceSociety)
                        {
                            SwitchStage(TradeStage.Source_Sell);
                        }
                        else
                        {
                            var sourceGrids = sourceSociety.occupyGrids;
                            // A new random home grid is tried only while the holder still belongs
                            // to sourceSociety; otherwise the trade ends where it is.
                            if (sourceSociety == holder.Society && sourceGrids.Count > 0)
                            {
                                sourcePos = sourceGrids.Random(Level.I.levelRandom)
                                    .PivotPointPos;
                            }
                            else
                            {
                                ExitTrade();
                            }
                        }

                        break;
                    case ExecuteStatus.Fail:
                        ExitTrade();
                        break;
                }

                break;

            //故乡卖货-----------------------------------------------------------------------

            case TradeStage.Source_Sell:
                // Remaining goods are sold into selfSocietyMoney; once carry is empty, ExitTrade
                // credits that money to the family.
                if (holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Occupied) == ExecuteStatus.Succuss)
                {
                    actionTicker.Tick(Config_Level.I.normalActionDuration, () =>
                    {
                        if (SellResources(true) == ExecuteStatus.Fail)
                        {
                            ExitTrade();
                        }
                    });
                }

                break;
        }

        return ExecuteStatus.Running;
    }

    public void SwitchStage(TradeStage _newStage)
    {
        stage = _newStage;
        // Wander data and the path are reset on every stage change so a stage never resumes the
        // wander target, or the path walked to it, of the previous stage.
        holder.unitLinker.moveBehaviorHandler.ResetWanderData();
        holder.unitLinker.moveBehaviorHandler.ResetMultiLandPath();
    }

    /// <summary>
    /// Makes at most one purchase per call and returns Running. It returns Fail when no market
    /// gives a positive quantity.
    /// </summary>
    public ExecuteStatus BuyResources(bool _isSelfSociety)
    {
        var buySociety = _isSelfSociety ? sourceSociety : targetSociety;
        var sellSociety = _isSelfSociety ? targetSociety : sourceSociety;

        // Each market is scored by the other society's priceRatio for the same resource divided by
        // this one's. For example, a home ratio of 2 and a target ratio of 6 give 3, and the best
        // score is tried first.
        var sortData = buySociety.resourceMarkets.Select(buyMarket =>
        {
            var sellMarket = sellSociety.resourceMarkets[buyMarket.resource.index];
            return (buyMarket, sellMarket.priceRatio / buyMarket.priceRatio);
        }).Where(a =>
        {
            // At home a resource must score at least tradePriceRatio to be bought; in the target
            // society every resource qualifies.
            return _isSelfSociety ? a.Item2 >= Config_Level.I.tradePriceRatio : true;
        }).OrderByDescending(a => a.Item2);

        foreach (var sortMarket in sortData)
        {
            // The carry cap is a share of current stock. For example, stock 100 with tradeMaxRatio
            // 0.5 gives a cap of 50.
            var maxBuyQuantity = sortMarket.buyMarket.existingQuantity * Config_Level.I.tradeMaxRatio;
            var minBuyQuantity = Mathf.Max(maxBuyQuantity * Config_Level.I.tradeSingleTimeMinRatio,
                Config_Level.I.tradeSingleTimeMinCount);
            var leftCapQuantity = maxBuyQuantity -
                                  carryResourceDict.GetValueOrDefault(sortMarket.buyMarket.resource, 0);
            // Takes the smallest of: affordable units, the per-step chunk, room left under the
            // cap, and stock. For example, money 300 at price 20 gives 15, the chunk is 10, the
            // carry is 45 of 50, and stock is 100, so 5 units are bought; the cast truncates
            // fractions.
            var buyQuantity = (int)Mathf.Min(new[]
            {
                (_isSelfSociety ? selfSocietyMoney : targetSocietyMoney) /
                sortMarket.buyMarket.GetBuyPrice(),
                minBuyQuantity, leftCapQuantity, sortMarket.buyMarket.existingQuantity,
            });
            if (buyQuantity > 0)
            {
                sortMarket.buyMarket.GetOut(buyQuantity);
                var buyPrice = buyQuantity * sortMarket.buyMarket.GetBuyPrice();
                if (_isSelfSociety)
                {
                    selfSocietyMoney -= buyPrice;
                }
                else
                {
                    targetSocietyMoney -= buyPrice;
                }

                // The key must exist before the += below.
                carryResourceDict.GetValueOrCreate(sortMarket.buyMarket.resource);
                carryResourceDict[sortMarket.buyMarket.resource] += buyQuantity;
                // The log placeholders are resource, quantity, total price and the society bought
                // from; animalHandler may be absent.
                var logData = Config_LocalizedText.I.logBuyGoods.Text;
                logData.AddSubText("0", sortMarket.buyMarket.resource.DisplayName);
                logData.AddSubText("1", new() { content = buyQuantity.ToString() });
                logData.AddSubText("2", new() { content = buyPrice.ToString() });
                logData.AddSubText("3", buySociety.DisplayName);
                holder.unitLinker.animalHandler?.LogEvent(logData);
                Level.I.SpawnGetResourceAnim(holder.unitLinker.GetViewPos(),
                    new(sortMarket.buyMarket.resource, buyQuantity));
                return ExecuteStatus.Running;
            }
        }

        return ExecuteStatus.Fail;
    }

    /// <summary>
    /// Sells one chunk of whichever carried resource the dictionary yields first. It returns Fail
    /// only when nothing is carried, which the stages treat as done selling.
    /// </summary>
    public ExecuteStatus SellResources(bool _isSelfSociety)
    {
        if (carryResourceDict.Count > 0)
        {
            var sellSociety = _isSelfSociety ? sourceSociety : targetSociety;
            var resource = carryResourceDict.First().Key;
            var sellMarket = sellSociety.resourceMarkets[resource.index];
            var carryQuantity = carryResourceDict[resource];
            // For example, carrying 40 with a ratio of 0.2 sells 8; carrying 12 gives max(2.4, 5)
            // = 5; carrying 3 sells all 3.
            var sellMinQuantity =
                (int)Mathf.Max(carryQuantity * Config_Level.I.tradeSingleTimeMinRatio, Config_Level.I.tradeSingleTimeMinCount);
            var sellQuantity = Mathf.Min(carryQuantity, sellMinQuantity);
            sellMarket.PutIn(sellQuantity);

            // The proceeds use SellPrice read after PutIn and go to the balance of the society
            // sold in.
            var sellPrice = sellMarket.SellPrice * sellQuantity;
            if (_isSelfSociety)
            {
                selfSocietyMoney += sellPrice;
            }
            else
            {
                targetSocietyMoney += sellPrice;
            }

            carryResourceDict[resource] -= sellQuantity;
            if (carryResourceDict[resource] <= default(int))
            {
                carryResourceDict.Remove(resource);
            }

            var logData = Config_LocalizedText.I.logSellGoods.Text;
            logData.AddSubText("0", resource.DisplayName);
            logData.AddSubText("1", new() { content = sellQuantity.ToString() });
            logData.AddSubText("2", new() { content = sellPrice.ToString() });
            logData.AddSubText("3", sellSociety.DisplayName);
            holder.unitLinker.animalHandler?.LogEvent(logData);
            return ExecuteStatus.Running;
        }

        return ExecuteStatus.Fail;
    }

    /// <summary>
    /// Only selfSocietyMoney is credited, and only while the holder still belongs to sourceSociety.
    /// Both balances are zeroed either way.
    /// </summary>
    public void RecycleResources()
    {
        if (holder.Society == sourceSociety)
        {
            holder.Family.money += selfSocietyMoney;
        }

        // Unsold goods go to the family's resources before the dictionary is cleared.
        holder.Family.GetResources(carryResourceDict.Select(a => new SerializableKeyValue<Config_Resource, int>(a.Key, a.Value)).ToList());
        carryResourceDict.Clear();
        selfSocietyMoney = default;
        targetSocietyMoney = default;
    }


    /// <summary>
    /// Recycling runs before the stage reset so goods and money are returned while trade state is
    /// still intact.
    /// </summary>
    private void ExitTrade()
    {
        RecycleResources();
        SwitchStage(TradeStage.None);
        // Starts the cooldown that IsTradeCoolDown measures from.
        lastTradeHour = Level.I.hourTime;
    }

    /// <summary>
    /// The protobuf member numbers identify fields in saved data, so an existing number must keep
    /// its field for older saves to load.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public TradeStage stage;
        [ProtoMember(2)]
        public int sourceSociety;
        [ProtoMember(3)]
        public int targetSociety;
        [ProtoMember(4)]
        public Vector2IntExtend.Data sourcePos;
        [ProtoMember(5)]
        public Vector2IntExtend.Data targetPos;
        /// <summary>
        /// Resources are stored by their serialized string key instead of the config object.
        /// </summary>
        [ProtoMember(6)]
        public List<SerializableKeyValue<string, int>> carryResourceDict = new();
        [ProtoMember(9)]
        public float lastTradeHour;
        [ProtoMember(10)]
        public int selfSocietyMoney;
        [ProtoMember(11)]
        public int targetSocietyMoney;
        [ProtoMember(12)]
        public Ticker actionTicker;
    }

    /// <summary>
    /// A null society is stored as the default id. Resources are written with their Serialize keys.
    /// </summary>
    public TradeBehaviorHandler.Data Serialize()
    {
        var data = new TradeBehaviorHandler.Data()
        {
            stage = stage,
            sourceSociety = sourceSociety?.id ?? default,
            targetSociety = targetSociety?.id ?? default,
            sourcePos = sourcePos.Serialize(),
            targetPos = targetPos.Serialize(),
            carryResourceDict = carryResourceDict
                .Select(a => new SerializableKeyValue<string, int>(a.Key.Serialize(), a.Value)).ToList(),
            lastTradeHour = lastTradeHour,
            selfSocietyMoney = selfSocietyMoney,
            targetSocietyMoney = targetSocietyMoney,
            actionTicker = actionTicker,
        };
        return data;
    }

    /// <summary>
    /// Societies are looked up again by id, and the carry dictionary is rebuilt. ToDictionary
    /// throws if the saved list holds the same key twice.
    /// </summary>
    public void Deserialize(TradeBehaviorHandler.Data data)
    {
        this.stage = data.stage;
        this.sourceSociety = data.sourceSociety.IdToSociety();
        this.targetSociety = data.targetSociety.IdToSociety();
        this.sourcePos = data.sourcePos.Deserialize();
        this.targetPos = data.targetPos.Deserialize();
        this.carryResourceDict = data.carryResourceDict.ToDictionary(a => a.key.Deserialize<Config_Resource>(), a => a.value);
        this.lastTradeHour = data.lastTradeHour;
        this.selfSocietyMoney = data.selfSocietyMoney;
        this.targetSocietyMoney = data.targetSocietyMoney;
        this.actionTicker = data.actionTicker;
    }
}
