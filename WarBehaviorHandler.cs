/*
 * Runs troop warfare for one unit. Handlers link into a tree: each has an optional captain and a
 * list of directly led units, and the root (no captain) is the commander. Every member reads
 * stage, task and target society from the commander through CommanderUnit. On each Execute, the
 * commander picks targets, gathers its troop, searches for and moves to a rest cell, recruits
 * nearby commanders and advances the stage through stageTicker. Followers attack nearby targets or
 * move to the offset slot that DistributeFollowerPoses gave them. Cancel and disband methods
 * detach links on both sides, and Serialize/Deserialize store those links as unit and society IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ProtoBuf;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.Utilities;

public class WarBehaviorHandler : IUnitBehaviorHandler
{
	/// <summary>
	/// Save snapshot of the handler. Unit and society references are stored as IDs, written as 0
	/// when the reference is null.
	/// </summary>
	[ProtoContract]
	public class Data
	{
		[ProtoMember(1)]
		public int captain;

		[ProtoMember(2)]
		public List<int> leadTroops = new List<int>();

		[ProtoMember(3)]
		public IMoveTarget.Data followTarget;

		[ProtoMember(4)]
		public WarBehaviorStage stage;

		[ProtoMember(5)]
		public WarTask task;

		[ProtoMember(6)]
		public int targetSociety;

		[ProtoMember(7)]
		public Vector2IntExtend.Data restPos;

		[ProtoMember(9)]
		public Ticker recruitTicker;

		[ProtoMember(10)]
		public Ticker findRestPosTicker;

		[ProtoMember(11)]
		public Ticker attackFailGiveUpWarTicker;

		[ProtoMember(12)]
		public Ticker followFailGiveUpWarTicker;

		[ProtoMember(13)]
		public Ticker stageTicker;

		[ProtoMember(14)]
		public Ticker salaryTicker;

		[ProtoMember(15)]
		public Ticker forgetAttackBlacklistTicker;

		[ProtoMember(16)]
		public List<int> attackBlacklist = new List<int>();

		[ProtoMember(17)]
		public int rangeAttackTarget;

		[ProtoMember(18)]
		public int searchAttackTarget;

		[ProtoMember(19)]
		public Ticker gatherTicker;

		[ProtoMember(20)]
		public bool isGathering;
	}

	/// <summary>
	/// Unit that owns this handler; the constructor registers the handler on holder.unitLinker.
	/// </summary>
	public UnitBase holder;

	/// <summary>
	/// Direct leader. Null means this unit commands its own troop, even when it leads nobody.
	/// </summary>
	public UnitBase captain;

	/// <summary>
	/// Direct followers only; deeper followers are reached by recursing through GetAllWarUnits.
	/// </summary>
	public List<UnitBase> leadUnits = new List<UnitBase>();

	/// <summary>
	/// Slot relative to the commander, set by DistributeFollowerPoses; the commander gets a zero
	/// offset on itself.
	/// </summary>
	public MoveTargetWithOffset followTarget;

	/// <summary>
	/// Only the commander's value drives the troop, through Stage; Execute changes it only when
	/// IsCommanding.
	/// </summary>
	public WarBehaviorStage stage;

	public WarTask task = WarTask.None;

	public Society selfSociety;

	public Society targetSociety;

	/// <summary>
	/// Rest cell chosen by the commander; followers check their captain's value before resting.
	/// </summary>
	public Vector2Int? restPos;

	public Ticker recruitTicker;

	public Ticker findRestPosTicker;

	public Ticker attackFailGiveUpWarTicker;

	public Ticker followFailGiveUpWarTicker;

	public Ticker stageTicker;

	public Ticker salaryTicker;

	public Ticker forgetAttackBlacklistTicker;

	/// <summary>
	/// Targets whose attack failed. CanAttack rejects them until forgetAttackBlacklistTicker clears
	/// the list.
	/// </summary>
	public List<UnitBase> attackBlacklist = new List<UnitBase>();

	/// <summary>
	/// Target picked from nearby grids. While it is set, holder is also listed in that target's
	/// attackSources.
	/// </summary>
	public UnitBase rangeAttackTarget;

	/// <summary>
	/// Target chosen by the commander across the enemy society; followers also attack the
	/// commander's value in AttackOrFollow.
	/// </summary>
	public UnitBase searchAttackTarget;

	public Ticker gatherTicker;

	/// <summary>
	/// Set by the gather tick when members are on average too far from their slots; the attacking
	/// commander waits while it is true.
	/// </summary>
	public bool isGathering;

	/// <summary>
	/// Humans depend on their current occupation, Derivants and Beasts are always captains, and any
	/// other unit type never is.
	/// </summary>
	public bool IsCaptain
	{
		get
		{
			return holder switch
			{
				Human human => human.unitLinker.occupationHandler.CurrentOccupation.IsCaptain, 
				Derivant => true, 
				Beast => true, 
				_ => false, 
			};
		}
	}

	/// <summary>
	/// Humans can lead a unit whose occupation equals their occupation's leadOccupation. Derivants
	/// need the same faith and either more battle power, or equal power and at least as many direct
	/// followers. Beasts need more power, or equal power and strictly more followers. So two equal
	/// Derivants with 2 followers each can lead each other, but two such Beasts cannot.
	/// </summary>
	public bool CanLead(UnitBase _target)
	{
		switch (holder)
		{
		case Human human:
			return holder.unitLinker.occupationHandler.CurrentOccupation.leadOccupation == _target.unitLinker.occupationHandler.CurrentOccupation;
		case Derivant derivant:
		{
			if (_target is Derivant targetDerivant && derivant.attributeHandler.currentFaith == targetDerivant.attributeHandler.currentFaith)
			{
				float ownBattlePower = derivant.unitLinker.BattlePower;
				float targetBattlePower = targetDerivant.unitLinker.BattlePower;
				if (ownBattlePower > targetBattlePower)
				{
					return true;
				}
				if (ownBattlePower == targetBattlePower && derivant.unitLinker.warBehaviorHandler.leadUnits.Count >= targetDerivant.unitLinker.warBehaviorHandler.leadUnits.Count)
				{
					return true;
				}
			}
			break;
		}
		case Beast beast:
			if (_target is Beast targetBeast)
			{
				float ownBattlePower = beast.unitLinker.BattlePower;
				float targetBattlePower = targetBeast.unitLinker.BattlePower;
				if (ownBattlePower > targetBattlePower)
				{
					return true;
				}
				if (ownBattlePower == targetBattlePower && beast.unitLinker.warBehaviorHandler.leadUnits.Count > targetBeast.unitLinker.warBehaviorHandler.leadUnits.Count)
				{
					return true;
				}
			}
			break;
		}
		return false;
	}

	/// <summary>
	/// For Humans, leadCount is scaled by wisdomScoreEffectToTroopRecruitCount raised to the wisdom
	/// score, then rounded. For example, leadCount 4, factor 1.5 and score 2 gives 4 × 2.25 = 9.
	/// Every case then passes through the troopLeadUnitCount modifier and is rounded again; unknown
	/// unit types start from 0.
	/// </summary>
	public int MaxLeadCount
	{
		get
		{
			int num = 0;
			switch (holder)
			{
			case Human human:
				num = holder.unitLinker.occupationHandler.CurrentOccupation.leadCount;
				num = Mathf.RoundToInt((float)num * Mathf.Pow(Config_Level.I.wisdomScoreEffectToTroopRecruitCount, holder.AttributeHandler.WisdomConfig.score));
				break;
			case Derivant derivant:
				num = derivant.config.maxLeadCount;
				break;
			case Beast beast:
				num = beast.config.maxLeadCount;
				break;
			}
			return Mathf.RoundToInt(holder.unitLinker.troopLeadUnitCount.Modify(num));
		}
	}

	public LocalizeText WarDisplayName => holder switch
	{
		Human human => holder.unitLinker.occupationHandler.CurrentOccupation.DisplayName, 
		Derivant derivant => derivant.config.DisplayName, 
		Beast beast => beast.config.DisplayName, 
		_ => null, 
	};

	public bool IsCommanding => captain == null;

	/// <summary>
	/// Follows the captain chain recursively up to the root, so captain links must not form a loop.
	/// </summary>
	public UnitBase CommanderUnit
	{
		get
		{
			if (!IsCommanding)
			{
				return captain.unitLinker.warBehaviorHandler.CommanderUnit;
			}
			return holder;
		}
	}

	/// <summary>
	/// Read from the commander so the whole troop shares one stage.
	/// </summary>
	public WarBehaviorStage Stage => CommanderUnit.unitLinker.warBehaviorHandler.stage;

	public LocalizeText StageName => Stage switch
	{
		WarBehaviorStage.AttackBattle => Config_LocalizedText.I.armyStatus_AttackBattle.Text, 
		WarBehaviorStage.DefenseBattle => Config_LocalizedText.I.armyStatus_DefenseBattle.Text, 
		WarBehaviorStage.Rest => Config_LocalizedText.I.armyStatus_Rest.Text, 
		_ => null, 
	};

	public Society CommanderTargetSociety => CommanderUnit.unitLinker.warBehaviorHandler.targetSociety;

	public WarTask Task => CommanderUnit.unitLinker.warBehaviorHandler.task;

	/// <summary>
	/// With no slot assigned, the unit's own pivot is returned, which makes distance checks against
	/// it zero.
	/// </summary>
	public Vector2Int FollowPos
	{
		get
		{
			if (followTarget != null)
			{
				return followTarget.CurrentPos;
			}
			return holder.PivotPos;
		}
	}

	/// <summary>
	/// Averages HealthPercent over the troop with integer division and looks the result up in
	/// healthDict. For example, members at 80 and 41 give 121 / 2 = 60. The troop should rest when
	/// that entry's score is at or below troopRestHealth's score.
	/// </summary>
	public bool ShouldRest
	{
		get
		{
			List<UnitBase> allWarUnits = GetAllWarUnits();
			int num = allWarUnits.Sum((UnitBase a) => a.AttributeHandler.HealthPercent);
			num /= allWarUnits.Count;
			return ConfigTables.I.healthDict[num].score <= Config_Level.I.troopRestHealth.score;
		}
	}

	/// <summary>
	/// Non-captains never count as insufficient. A captain does only when both checks hold: units /
	/// (MaxLeadCount + 1) is at most troopDisbandRatio, and the unit count is at most
	/// troopDisbandCount. For example, 3 units with 9 slots gives a ratio of 0.3.
	/// </summary>
	public bool UnitInsufficient
	{
		get
		{
			if (!IsCaptain)
			{
				return false;
			}
			List<UnitBase> allWarUnits = GetAllWarUnits();
			int maxUnitCount = GetMaxUnitCount();
			float num = (float)allWarUnits.Count / (float)maxUnitCount;
			if (num > Config_Level.I.troopDisbandRatio)
			{
				return false;
			}
			if (allWarUnits.Count > Config_Level.I.troopDisbandCount)
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// All tickers use the holder's cycle hour except attackFailGiveUpWarTicker, which uses 1.
	/// Dying, leaving the main world or leaving the society each cancel the task, which also
	/// detaches the unit from its captain and followers.
	/// </summary>
	public WarBehaviorHandler(UnitBase _holder)
	{
		holder = _holder;
		holder.unitLinker.warBehaviorHandler = this;
		recruitTicker = new Ticker(holder.unitLinker.GetCycleHour());
		stageTicker = new Ticker(holder.unitLinker.GetCycleHour());
		findRestPosTicker = new Ticker(holder.unitLinker.GetCycleHour());
		gatherTicker = new Ticker(holder.unitLinker.GetCycleHour());
		salaryTicker = new Ticker(holder.unitLinker.GetCycleHour());
		followFailGiveUpWarTicker = new Ticker(holder.unitLinker.GetCycleHour());
		attackFailGiveUpWarTicker = new Ticker(1f);
		forgetAttackBlacklistTicker = new Ticker(holder.unitLinker.GetCycleHour());
		holder.unitLinker.AddListener(UnitEventType.Dying, delegate(DamageSourceType _)
		{
			CancelTask();
		});
		holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, delegate
		{
			CancelTask();
		});
		holder.unitLinker.AddListener(UnitEventType.LeaveSociety, delegate(Society _)
		{
			CancelTask();
		});
	}

	/// <summary>
	/// An idle Derivant whose config has withWarTarget starts an attack on a random society
	/// matching its selector. If none matches, it stays idle and tries again on the next Update.
	/// </summary>
	void IUnitBehaviorHandler.Update()
	{
		if (task == WarTask.None && holder is Derivant derivant && derivant.config.withWarTarget)
		{
			List<Society> societies = SocietyControl.GetSocieties((Society a) => a.SelectSociety(derivant.config.warTargetSelector));
			if (societies.Count > 0)
			{
				SetTask(WarTask.WarAttack, societies.Random(Level.I.levelRandom));
			}
		}
	}

	/// <summary>
	/// Task is read from the commander. A follower outside its slot range, or any unit holding a
	/// nearby target, asks for High priority.
	/// </summary>
	ExecutePriority IUnitBehaviorHandler.ExecutePriority
	{
		get
		{
			if (Task == WarTask.None)
			{
				return ExecutePriority.Low;
			}
			if (!IsCommanding && IsFarFromCommander)
			{
				return ExecutePriority.High;
			}
			if (rangeAttackTarget != null)
			{
				return ExecutePriority.High;
			}
			return ExecutePriority.Middle;
		}
	}

	/// <summary>
	/// First performs the stage action for this unit, then, for commanders only, runs recruitment
	/// and stage transitions. It returns Fail only when the troop has no task.
	/// </summary>
	ExecuteStatus IUnitBehaviorHandler.Execute()
	{
		if (Task == WarTask.None)
		{
			return ExecuteStatus.Fail;
		}
		holder.unitLinker.workHandler?.EffectWork();
		// The blacklist is wiped every warForgetAttackBlacklistHour, so blacklisted targets become
		// valid again.
		forgetAttackBlacklistTicker.Tick(Config_Level.I.warForgetAttackBlacklistHour, delegate
		{
			attackBlacklist.Clear();
		});
		switch (Stage)
		{
		case WarBehaviorStage.AttackBattle:
			if (PlayerControl.I.CurrentReadable == holder)
			{
				holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logWarAttackStatus.Text);
			}
			if (IsCommanding)
			{
				// Nearby targets take precedence over gathering and over the society-wide search.
				if (TryAttackRangeTarget() == ExecuteStatus.Fail)
				{
					// Averages each member's cross distance to its slot. For example, distances 0,
					// 4 and 8 average to 4, and the troop gathers if 4 exceeds
					// troopForceFollowLeaderRange.
					gatherTicker.Tick(1f, delegate
					{
						int num = GetAllWarUnits().Sum((UnitBase _unit) => (_unit.PivotPos - _unit.unitLinker.warBehaviorHandler.FollowPos).CrossDistance());
						num /= GetAllWarUnits().Count;
						isGathering = num > Config_Level.I.troopForceFollowLeaderRange;
					});
					if (isGathering)
					{
						if (PlayerControl.I.CurrentReadable == holder)
						{
							holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logWaitingCollection.Text);
						}
					}
					else
					{
						// Takes the first human of the target society that passes CanAttack; the
						// onFail callback clears it so the next search picks another.
						if (searchAttackTarget == null)
						{
							foreach (Human human in CommanderTargetSociety.humans)
							{
								if (CanAttack(human))
								{
									searchAttackTarget = human;
									break;
								}
							}
						}
						if (searchAttackTarget != null)
						{
							Attack(searchAttackTarget, delegate
							{
								searchAttackTarget = null;
							});
						}
						else
						{
							holder.unitLinker.Invoke(UnitEventType.LeadTroopWin);
							CancelAllTask();
						}
					}
				}
			}
			else
			{
				AttackOrFollow();
			}
			break;
		case WarBehaviorStage.DefenseBattle:
			if (PlayerControl.I.CurrentReadable == holder)
			{
				holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logWarDefentStatus.Text);
			}
			if (IsCommanding)
			{
				if (TryAttackRangeTarget() == ExecuteStatus.Fail)
				{
					if (searchAttackTarget == null)
					{
						// In defense, the search target is a random enemy from the holder
						// society's list of enemies to defend against.
						List<UnitBase> needDefenseEnemies = holder.Society.GetNeedDefenseEnemies();
						if (needDefenseEnemies.Count > 0)
						{
							searchAttackTarget = needDefenseEnemies.Random(Level.I.levelRandom);
						}
					}
					if (searchAttackTarget != null)
					{
						Attack(searchAttackTarget, delegate
						{
							searchAttackTarget = null;
						});
					}
					else
					{
						holder.unitLinker.Invoke(UnitEventType.LeadTroopWin);
						CancelAllTask();
					}
				}
			}
			else
			{
				AttackOrFollow();
			}
			break;
		case WarBehaviorStage.Rest:
			if (PlayerControl.I.CurrentReadable == holder)
			{
				holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logWarRestStatus.Text);
			}
			if (IsCommanding)
			{
				if (!restPos.HasValue)
				{
					// Searches a path from the holder's center, up to 10000 steps in four
					// directions, until a cell lies outside every other society's guard grids. The
					// last cell of that path becomes the rest cell.
					findRestPosTicker.TickOnce(Config_Level.I.longActionDuration, delegate
					{
						_ = CommanderTargetSociety;
						List<Society> otherSocieties = SocietyControl.GetSocieties((Society a) => a != holder.unitLinker.GetSociety());
						List<Vector2Int> list = Map.I.FindPath(holder.CenterPos, (Vector2Int _pos) => otherSocieties.All((Society _society) => !_society.guardGrids.Contains(Map.I.GetMapGridWithPos(_pos))), (Vector2Int _pos) => !Map.I.IsMoveHardBlock(_pos), Map.FOUR_DIRS, Vector2Int.one, 10000);
						if (list != null)
						{
							restPos = list.LastOrDefault();
						}
					});
				}
				if (restPos.HasValue)
				{
					// Reaching the cell starts resting; a failed move clears restPos so the search
					// runs again.
					switch (holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(restPos.Value), Vector2Int.zero))
					{
					case ExecuteStatus.Succuss:
						Rest();
						break;
					case ExecuteStatus.Fail:
						restPos = null;
						break;
					}
				}
			}
			else
			{
				// A follower within range first attacks nearby targets. It rests only when
				// following did not fail and its captain's rest cell is within
				// troopFreeActionRange. Out of range, it just follows.
				if ((holder.CenterPos - FollowPos).CrossDistance() <= Config_Level.I.troopForceFollowLeaderRange)
				{
					if (TryAttackRangeTarget() == ExecuteStatus.Fail && FollowLeader() != ExecuteStatus.Fail && captain.unitLinker.warBehaviorHandler.restPos.HasValue && (captain.unitLinker.warBehaviorHandler.restPos.Value - holder.CenterPos).CrossDistance() <= Config_Level.I.troopFreeActionRange)
					{
						Rest();
					}
				}
				else
				{
					FollowLeader();
				}
			}
			break;
		}
		if (IsCommanding && Task != WarTask.None)
		{
			if (IsCaptain)
			{
				// Recruitment happens only on recruitTicker's interval, and only for commanders
				// that are captains.
				recruitTicker.Tick(Config_Level.I.shortActionDuration, delegate
				{
					Society society = holder.unitLinker.GetSociety();
					UnitBase commanderUnit = CommanderUnit;
					// Candidates are units within grid radius 2 of the same basic type that holder
					// can lead. Each must command its own troop, not be this commander, be alive
					// and not busy, be able to reach holder, belong to the same society, and have
					// either no target society or the same one.
					IEnumerable<UnitBase> enumerable = from _target in Map.I.GetGridUnits(holder.World, holder.unitLinker.GetUnitBasicType(), holder.CenterPos, 2)
						where CanLead(_target)
						where _target.unitLinker.warBehaviorHandler.IsCommanding
						where commanderUnit != _target
						where _target.LifeStatus == LifeStatus.Alive
						where !_target.unitLinker.moveBehaviorHandler.IsBusy
						where !_target.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(holder)
						where _target.unitLinker.GetSociety() == society
						where _target.unitLinker.warBehaviorHandler.CommanderTargetSociety == null || _target.unitLinker.warBehaviorHandler.CommanderTargetSociety == CommanderTargetSociety
						select _target;
					_ = holder.unitLinker.socialBehaviorHandler;
					// Counts free slots. Each recruited candidate's whole troop is disbanded and
					// its members, candidate first, become direct followers until the slots run
					// out. Members beyond that point stay disbanded and independent.
					int num = GetRemainUnitCount();
					if (num > 0)
					{
						foreach (UnitBase item in enumerable)
						{
							if (holder.unitLinker.TrySocial(item, Config_Level.I.troopRecruitBehavior))
							{
								List<UnitBase> allWarUnits = item.unitLinker.warBehaviorHandler.GetAllWarUnits();
								item.unitLinker.warBehaviorHandler.DisbandAllTroop();
								foreach (UnitBase warUnit in allWarUnits)
								{
									AddFollower(warUnit);
									num--;
									if (num <= 0)
									{
										break;
									}
								}
							}
							if (num <= 0)
							{
								break;
							}
						}
					}
				});
			}
			// Uses the holder's own stage field, which is the troop's stage because this block
			// runs only for commanders.
			switch (stage)
			{
			case WarBehaviorStage.AttackBattle:
				// An attack without a target society ends at once for the whole troop.
				if (targetSociety == null)
				{
					CancelAllTask();
					return ExecuteStatus.Succuss;
				}
				stageTicker.TickOnce(Config_Level.I.troopBattleHour, delegate
				{
					// After troopBattleHour, the attack is abandoned if the battle power of
					// enemies needing defense exceeds that of the society's soldiers from both
					// GetSoilders calls. Otherwise the troop switches to Rest when ShouldRest is
					// true. A holder with no society skips straight to the rest check.
					if (holder.Society != null && holder.Society.GetNeedDefenseEnemies().Sum((UnitBase a) => a.unitLinker.BattlePower) > (from a in holder.Society.GetSoilders(needOnCurrentWorld: false, WarTask.WarDefense).AppendWith(holder.Society.GetSoilders(needOnCurrentWorld: false)) select a.unitLinker.BattlePower).Sum())
					{
						CancelAllTask();
					}
					else if (ShouldRest)
					{
						stage = WarBehaviorStage.Rest;
					}
				});
				break;
			case WarBehaviorStage.DefenseBattle:
				stageTicker.TickOnce(Config_Level.I.troopBattleHour, delegate
				{
					// Defense ends once the society has no enemies to defend against.
					if (holder.Society.GetNeedDefenseEnemies().Count <= 0)
					{
						CancelAllTask();
					}
				});
				break;
			case WarBehaviorStage.Rest:
				// After troopRestHour, the troop returns to the battle stage that matches its
				// task.
				stageTicker.TickOnce(Config_Level.I.troopRestHour, delegate
				{
					switch (Task)
					{
					case WarTask.WarAttack:
						stage = WarBehaviorStage.AttackBattle;
						break;
					case WarTask.WarDefense:
						stage = WarBehaviorStage.DefenseBattle;
						break;
					}
				});
				break;
			}
		}
		return ExecuteStatus.Running;
	}

	/// <summary>
	/// Makes holder the follower's captain and then reassigns slots.
	/// </summary>
	public void AddFollower(UnitBase _follower)
	{
		leadUnits.Add(_follower);
		_follower.unitLinker.warBehaviorHandler.SetOwner(holder);
		DistributeFollowerPoses();
	}

	/// <summary>
	/// Clears the follower's captain. If the follower has no task of its own, CancelTask also
	/// releases that follower's own followers.
	/// </summary>
	public void RemoveFollower(UnitBase _follower)
	{
		leadUnits.Remove(_follower);
		WarBehaviorHandler warBehaviorHandler = _follower.unitLinker.warBehaviorHandler;
		warBehaviorHandler.SetOwner(null);
		if (warBehaviorHandler.task == WarTask.None)
		{
			warBehaviorHandler.CancelTask();
		}
		DistributeFollowerPoses();
	}

	/// <summary>
	/// Reassigning slots here matters when the owner becomes null: the unit is then a commander and
	/// gives its own subtree fresh slots.
	/// </summary>
	public void SetOwner(UnitBase _owner)
	{
		captain = _owner;
		DistributeFollowerPoses();
		RefreshConnectView();
	}

	public WarConnectLine connectOwnerLine;

	/// <summary>
	/// Returns any existing line to the pool, then, if a captain exists, takes a new line from the
	/// pool. The field is set in the enable callback and cleared in the disable callback.
	/// </summary>
	private void RefreshConnectView()
	{
		if (connectOwnerLine != null)
		{
			ObjectPoolManager.Instance.Release<Transform>(connectOwnerLine.transform);
		}
		if (captain != null)
		{
			ObjectPoolManager.Instance.Get<Transform>(Art_Level.I.warConnectLinePrefab).OnEnable(delegate(Transform a)
			{
				connectOwnerLine = a.GetComponent<WarConnectLine>();
				connectOwnerLine.ConnectUnits(captain, holder);
			}).OnDisable(delegate
			{
				connectOwnerLine = null;
			})
				.StartUpImmediately();
		}
	}

	/// <summary>
	/// Attack and defense set the starting stage and register holder in UnitControl.warUnits; None
	/// unregisters it and leaves stage unchanged.
	/// </summary>
	public void SetTask(WarTask _task, Society _targetSociety)
	{
		task = _task;
		targetSociety = _targetSociety;
		switch (task)
		{
		case WarTask.WarAttack:
			stage = WarBehaviorStage.AttackBattle;
			UnitControl.I.warUnits.Add(holder);
			break;
		case WarTask.WarDefense:
			stage = WarBehaviorStage.DefenseBattle;
			UnitControl.I.warUnits.Add(holder);
			break;
		case WarTask.None:
			UnitControl.I.warUnits.Remove(holder);
			break;
		}
	}

	/// <summary>
	/// Works only on a commander. GetAllWarUnits lists holder first, so the commander takes offset
	/// zero. The next units fill the four cells 2 steps away from it. When a ring is used up, the
	/// next ring is built from unused cells 2 steps beyond the previous ring.
	/// </summary>
	private void DistributeFollowerPoses()
	{
		if (IsCommanding)
		{
			HashSet<Vector2Int> usedPosHash = new HashSet<Vector2Int> { Vector2Int.zero };
			int num = 0;
			List<Vector2Int> list = new List<Vector2Int> { Vector2Int.zero };
			foreach (UnitBase item in GetAllWarUnits())
			{
				item.unitLinker.warBehaviorHandler.followTarget = new MoveTargetWithOffset(holder, list[num]);
				usedPosHash.Add(list[num]);
				num++;
				if (num >= list.Count)
				{
					list = (from _pos in list
						from a in Map.FOUR_DIRS.Select((Vector2Int _dir) => _dir * 2 + _pos)
						where !usedPosHash.Contains(a)
						select a).ToList();
					usedPosHash.AddRange(list);
					num = 0;
				}
			}
		}
	}

	/// <summary>
	/// Depth-first: holder first, then each direct follower's whole subtree.
	/// </summary>
	public List<UnitBase> GetAllWarUnits()
	{
		List<UnitBase> list = new List<UnitBase> { holder };
		leadUnits.ForEach(delegate(UnitBase a)
		{
			list.AddRange(a.unitLinker.warBehaviorHandler.GetAllWarUnits());
		});
		return list;
	}

	/// <summary>
	/// Chain from holder up through its captains to the commander.
	/// </summary>
	public List<UnitBase> GetAllCaptainUnits()
	{
		List<UnitBase> list = new List<UnitBase> { holder };
		if (captain != null)
		{
			list.AddRange(captain.unitLinker.warBehaviorHandler.GetAllCaptainUnits());
		}
		return list;
	}

	/// <summary>
	/// The extra slot is holder itself.
	/// </summary>
	public int GetMaxUnitCount()
	{
		return MaxLeadCount + 1;
	}

	/// <summary>
	/// Counts direct followers only, and can go negative if the lead-count modifier lowers the
	/// maximum below that count.
	/// </summary>
	public int GetRemainUnitCount()
	{
		return MaxLeadCount - leadUnits.Count;
	}

	/// <summary>
	/// The follower list is copied because DisbandTroop removes entries from it. Each direct
	/// follower breaks its own links, and then holder breaks its own.
	/// </summary>
	public void DisbandAllTroop()
	{
		UnitBase[] array = leadUnits.ToArray();
		foreach (UnitBase unitBase in array)
		{
			unitBase.unitLinker.warBehaviorHandler.DisbandTroop();
		}
		DisbandTroop();
	}

	public void DisbandTroop()
	{
		if (captain != null)
		{
			captain.unitLinker.warBehaviorHandler.RemoveFollower(holder);
		}
		UnitBase[] array = leadUnits.ToArray();
		foreach (UnitBase follower in array)
		{
			RemoveFollower(follower);
		}
	}

	/// <summary>
	/// Recurses children first, so every unit in the subtree ends its task before holder does.
	/// </summary>
	public void CancelAllTask()
	{
		UnitBase[] array = leadUnits.ToArray();
		foreach (UnitBase unitBase in array)
		{
			unitBase.unitLinker.warBehaviorHandler.CancelAllTask();
		}
		CancelTask();
	}

	/// <summary>
	/// Detaching uses copies of the follower list because RemoveFollower edits leadUnits during the
	/// loop.
	/// </summary>
	public void CancelTask()
	{
		SetTask(WarTask.None, null);
		restPos = null;
		if (captain != null)
		{
			captain.unitLinker.warBehaviorHandler.RemoveFollower(holder);
		}
		UnitBase[] array = leadUnits.ToArray();
		foreach (UnitBase follower in array)
		{
			RemoveFollower(follower);
		}
		stageTicker.Clear();
		isGathering = false;
		searchAttackTarget = null;
		ReleaseAttackTarget();
	}

	/// <summary>
	/// Tries, in order, a nearby target, the commander's search target, the commander's nearby
	/// target, and finally following the leader. It follows directly when the unit is out of slot
	/// range.
	/// </summary>
	private void AttackOrFollow()
	{
		if ((holder.CenterPos - FollowPos).CrossDistance() <= Config_Level.I.troopForceFollowLeaderRange)
		{
			if (TryAttackRangeTarget() == ExecuteStatus.Fail)
			{
				WarBehaviorHandler warBehaviorHandler = CommanderUnit.unitLinker.warBehaviorHandler;
				if (warBehaviorHandler.searchAttackTarget != null)
				{
					ExecuteStatus executeStatus = Attack(warBehaviorHandler.searchAttackTarget);
					if (executeStatus != ExecuteStatus.Fail)
					{
						return;
					}
				}
				if (warBehaviorHandler.rangeAttackTarget != null)
				{
					ExecuteStatus executeStatus = Attack(warBehaviorHandler.rangeAttackTarget);
					if (executeStatus != ExecuteStatus.Fail)
					{
						return;
					}
				}
				FollowLeader();
			}
		}
		else
		{
			FollowLeader();
		}
	}

	/// <summary>
	/// Humans attack anything except buildings whose config says they are not targets. Derivants
	/// use their config's selector. Any other unit type attacks anything.
	/// </summary>
	public bool IsAttackTarget(UnitBase _target)
	{
		if (!(holder is Human))
		{
			if (holder is Derivant derivant)
			{
				return _target.SelectUnit(derivant.config.warAttackTargetSelector);
			}
			return true;
		}
		if (_target is Building building)
		{
			return building.config.isAttackTarget;
		}
		return true;
	}

	private bool CanAttack(UnitBase _target)
	{
		if (attackBlacklist.Contains(_target))
		{
			return false;
		}
		switch (Stage)
		{
		case WarBehaviorStage.AttackBattle:
			// In an attack battle, only units of the commander's target society qualify.
			if (_target.unitLinker.GetSociety() != CommanderTargetSociety)
			{
				return false;
			}
			break;
		case WarBehaviorStage.DefenseBattle:
		{
			WarBehaviorHandler warBehaviorHandler = _target.unitLinker.warBehaviorHandler;
			// In defense, the target must itself be attacking a society allied with holder's
			// society, judged through its commander's task and target.
			if (warBehaviorHandler == null || warBehaviorHandler.Task != WarTask.WarAttack || warBehaviorHandler.CommanderTargetSociety == null || !holder.Society.IsAlliance(warBehaviorHandler.CommanderTargetSociety))
			{
				return false;
			}
			break;
		}
		}
		if (_target.LifeStatus != LifeStatus.Alive)
		{
			return false;
		}
		if (!IsAttackTarget(_target))
		{
			return false;
		}
		if (_target.unitLinker.CantNotBeDamaged())
		{
			return false;
		}
		// Followers ignore targets that lie beyond troopForceFollowLeaderRange from their slot,
		// which keeps them near the troop.
		if (!IsCommanding && (FollowPos - _target.CenterPos).CrossDistance() > Config_Level.I.troopForceFollowLeaderRange)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Keeps each target's attackSources in step with whichever unit currently aims at it.
	/// </summary>
	private void SetRangeAttackTarget(UnitBase _newTarget)
	{
		if (rangeAttackTarget != null)
		{
			rangeAttackTarget.unitLinker.attackSources.Remove(holder);
		}
		rangeAttackTarget = _newTarget;
		if (rangeAttackTarget != null)
		{
			rangeAttackTarget.unitLinker.attackSources.Add(holder);
		}
	}

	/// <summary>
	/// Returns Fail only when no target was found. Once a target is held it returns Running, even
	/// if this attack failed and cleared the target.
	/// </summary>
	private ExecuteStatus TryAttackRangeTarget()
	{
		if (rangeAttackTarget == null)
		{
			IEnumerable<UnitBase> enumerable = from a in Map.I.GetGridUnits(holder.World, UnitBasicType.Human | UnitBasicType.Beast | UnitBasicType.Building | UnitBasicType.Derivant | UnitBasicType.Backup_Animal_0 | UnitBasicType.Backup_Animal_1 | UnitBasicType.Backup_Animal_2, holder.CenterPos)
				where CanAttack(a)
				select a;
			if (enumerable.Count() > 0)
			{
				SetRangeAttackTarget(Level.I.RandomSelectWithAttackSourceCount(holder.CenterPos, enumerable));
			}
		}
		if (rangeAttackTarget != null)
		{
			Attack(rangeAttackTarget, delegate
			{
				SetRangeAttackTarget(null);
			});
			return ExecuteStatus.Running;
		}
		return ExecuteStatus.Fail;
	}

	private void ReleaseAttackTarget()
	{
		if (rangeAttackTarget != null)
		{
			rangeAttackTarget.unitLinker.attackSources.Remove(holder);
			rangeAttackTarget = null;
		}
	}

	/// <summary>
	/// Attacks through the social behavior system. A success clears the give-up ticker. A failure
	/// ticks it toward troopAttackGiveUpWarTimes, then cancels the task when it fires, blacklists
	/// the target and runs onFail. Because success clears it, only consecutive failures build up.
	/// </summary>
	private ExecuteStatus Attack(UnitBase _target, Action _onFail = null)
	{
		if (!CanAttack(_target))
		{
			_onFail?.Invoke();
			return ExecuteStatus.Fail;
		}
		return holder.unitLinker.socialBehaviorHandler.TryHandleSocial(_target, Config_Level.I.attackBehavior, delegate
		{
			attackFailGiveUpWarTicker.Clear();
		}, delegate
		{
			attackFailGiveUpWarTicker.Tick(Config_Level.I.troopAttackGiveUpWarTimes, delegate
			{
				CancelTask();
			});
			attackBlacklist.Add(_target);
			_onFail?.Invoke();
		});
	}

	/// <summary>
	/// Measured from the unit's slot rather than from the commander's own position.
	/// </summary>
	public bool IsFarFromCommander => (FollowPos - holder.PivotPos).CrossDistance() > Config_Level.I.troopForceFollowLeaderRange;

	/// <summary>
	/// While the unit is out of slot range, the ticker counts toward troopFollowGiveUpWarHour,
	/// after which the captain drops the unit; coming back in range resets it. A commander returns
	/// Fail, which the rest branch relies on.
	/// </summary>
	private ExecuteStatus FollowLeader()
	{
		if (IsFarFromCommander)
		{
			followFailGiveUpWarTicker.Tick(Config_Level.I.troopFollowGiveUpWarHour, delegate
			{
				captain.unitLinker.warBehaviorHandler.RemoveFollower(holder);
			});
		}
		else
		{
			followFailGiveUpWarTicker.Clear();
		}
		if (captain == null)
		{
			return ExecuteStatus.Fail;
		}
		holder.unitLinker.moveBehaviorHandler.FollowTarget(followTarget);
		return ExecuteStatus.Running;
	}

	/// <summary>
	/// On each recruitTicker interval of 1, heals HealthMax times restHealHealthRatioEachHour,
	/// passed through the healHealth modifier twice and rounded. For example, max 200 and ratio
	/// 0.05 with an identity modifier gives 10. This shares recruitTicker with recruitment.
	/// </summary>
	private void Rest()
	{
		if (PlayerControl.I.CurrentReadable == holder)
		{
			holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logRest.Text);
		}
		recruitTicker.Tick(1f, delegate
		{
			float baseHeal = holder.unitLinker.healHealth.Modify(holder.AttributeHandler.HealthMax * Config_Level.I.restHealHealthRatioEachHour);
			int healAmount = Mathf.RoundToInt(holder.unitLinker.healHealth.Modify(baseHeal));
			holder.AttributeHandler.RawAttributeModify(AttributeType.Health, healAmount, AttributeModifySourceType.None);
		});
	}

	/// <summary>
	/// Null references become ID 0 and null blacklist entries are dropped; ticker objects are put
	/// into the snapshot as they are.
	/// </summary>
	public Data Serialize()
	{
		return new Data
		{
			captain = captain?.ID ?? 0,
			leadTroops = leadUnits.Select((UnitBase a) => a.ID).ToList(),
			followTarget = IMoveTarget.Serialize(followTarget),
			stage = stage,
			task = task,
			targetSociety = targetSociety?.id ?? 0,
			restPos = (restPos.HasValue ? restPos.Value.Serialize() : null),
			recruitTicker = recruitTicker,
			findRestPosTicker = findRestPosTicker,
			attackFailGiveUpWarTicker = attackFailGiveUpWarTicker,
			followFailGiveUpWarTicker = followFailGiveUpWarTicker,
			stageTicker = stageTicker,
			salaryTicker = salaryTicker,
			forgetAttackBlacklistTicker = forgetAttackBlacklistTicker,
			attackBlacklist = (from a in attackBlacklist
				where a != null
				select a.ID).ToList(),
			rangeAttackTarget = rangeAttackTarget?.ID ?? 0,
			searchAttackTarget = searchAttackTarget?.ID ?? 0,
			gatherTicker = gatherTicker,
			isGathering = isGathering
		};
	}

	/// <summary>
	/// IDs are resolved through UnitControl and SocietyControl. Holder is added back to the
	/// target's attackSources because that registration is not saved, and the connect line is
	/// rebuilt.
	/// </summary>
	public void Deserialize(Data data)
	{
		captain = UnitControl.I.IdToUnit(data.captain);
		leadUnits = data.leadTroops.Select((int a) => UnitControl.I.IdToUnit(a)).ToList();
		followTarget = IMoveTarget.Deserialize(data.followTarget) as MoveTargetWithOffset;
		stage = data.stage;
		task = data.task;
		targetSociety = SocietyControl.IdToSociety(data.targetSociety);
		restPos = ((data.restPos == null) ? ((Vector2Int?)null) : data.restPos.Deserialize());
		recruitTicker = data.recruitTicker;
		findRestPosTicker = data.findRestPosTicker;
		attackFailGiveUpWarTicker = data.attackFailGiveUpWarTicker;
		followFailGiveUpWarTicker = data.followFailGiveUpWarTicker;
		stageTicker = data.stageTicker;
		salaryTicker = data.salaryTicker;
		forgetAttackBlacklistTicker = data.forgetAttackBlacklistTicker;
		attackBlacklist = data.attackBlacklist.Select((int a) => UnitControl.I.IdToUnit(a)).ToList();
		rangeAttackTarget = UnitControl.I.IdToUnit(data.rangeAttackTarget);
		if (rangeAttackTarget != null)
		{
			rangeAttackTarget.unitLinker.attackSources.Add(holder);
		}
		searchAttackTarget = UnitControl.I.IdToUnit(data.searchAttackTarget);
		gatherTicker = data.gatherTicker;
		isGathering = data.isGathering;
		RefreshConnectView();
	}
}
