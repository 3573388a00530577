/*
 * Social state that picks a nearby human to interact with, on entry and then on findTicker
 * whenever it has no target. It gathers up to 16 reachable candidates, scores a random sample of
 * up to 5 and chooses a daily social behavior for the winner. Each update then passes the pair to
 * socialBehaviorHandler.HandleSocial, whose two callbacks both clear the target so that a new
 * search follows. With no target the unit wanders in the Guard area. socialHistory counts how
 * often each human was picked during this stay; higher counts lower the score, and the history is
 * cleared on exit and on leaving the main world.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class HumanCycleBehavior_Social : IState
{
    public HumanBehaviorHandler handler;
    public Human socialTarget;
    public Config_SocialBehavior socialBehavior;
    public Ticker socialTicker;
    public Ticker findTicker;
    /// <summary>
    /// Times each human has been picked during the current stay in this state.
    /// </summary>
    public Dictionary<Human, int> socialHistory = new();

    /// <summary>
    /// Reused candidate buffer; its capacity matches the cap of 16 applied during collection.
    /// </summary>
    private readonly List<Human> m_socialCandidates = new List<Human>(16);

    public HumanCycleBehavior_Social(HumanBehaviorHandler _human)
    {
        handler = _human;
        socialTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
        findTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
        handler.holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            socialTarget = null;
            socialBehavior = null;
            socialHistory.Clear();
        });
    }

    void IState.OnEnter()
    {
        socialTicker.Clear();
        FindSocialTarget();
    }

    private void FindSocialTarget()
    {
        var self = handler.holder;
        var selfPos = self.PivotPos;
        var moveHandler = self.unitLinker.moveBehaviorHandler;
        var socialHandler = self.unitLinker.socialBehaviorHandler;

        var centerPos = self.unitLinker.GetCenterPos();

        // 收集候选人
        m_socialCandidates.Clear();
        // The callback returns true once 16 candidates are held, which is the value used to end
        // collection early.
        Map.I.ActionOnNearestHumans(centerPos, 2, _human =>
        {
            if (_human == self) return false;
            if (moveHandler.CanNotMoveToTarget(_human)) return false;
            // The distance must be strictly below maxBehaviorDistance.
            if ((_human.PivotPos - selfPos).CrossDistance() >= handler.maxBehaviorDistance)
                return false;

            m_socialCandidates.Add(_human);
            return m_socialCandidates.Count >= 16;
        });

        if (m_socialCandidates.Count == 0)
        {
            return;
        }

        // 打乱候选顺序
        int sampleCount = Mathf.Min(5, m_socialCandidates.Count);
        // Partial shuffle from the end: each index from the last down to sampleCount swaps with a
        // random index bounded by i + 1, leaving a random subset in the first sampleCount slots.
        // With 8 candidates and a sample of 5 this makes three swaps; with 5 or fewer, none happen
        // and every candidate is scored.
        for (int i = m_socialCandidates.Count - 1; i >= sampleCount; i--)
        {
            int swapIndex = RandomExtend.Range(Level.I.levelRandom, 0, i + 1);
            var tmp = m_socialCandidates[swapIndex];
            m_socialCandidates[swapIndex] = m_socialCandidates[i];
            m_socialCandidates[i] = tmp;
        }

        float bestScore = float.MinValue;
        Human bestHuman = null;


        for (int i = 0; i < sampleCount; i++)
        {
            var human = m_socialCandidates[i];
            var relationship = socialHandler.GetRelationship(human);

            bool isPotentialPartner = socialHandler.IsPotentialSexTarget(human);

            int baseScore = 10;
            // The absolute value of intimacy + 20: no relationship gives 20, intimacy -30 gives
            // 10, and intimacy -60 gives 40 again.
            int relationshipScore = Mathf.Abs((relationship?.cultivateIntimacy ?? 0) + 20);

            // 历史惩罚
            int historyPenalty = socialHistory.GetValueOrDefault(human) * -5;

            // Example: base 10, intimacy 0 gives 20, two earlier picks give -10, for 20; a
            // potential partner triples it to 60, and the random factor moves it to between 48 and
            // 72.
            float finalScore =
                (baseScore + relationshipScore + historyPenalty)
                * (isPotentialPartner ? 3f : 1f);

            // 随机扰动
            finalScore *= RandomExtend.Range(Level.I.levelRandom, 0.8f, 1.2f);

            // bestScore starts at float.MinValue, so the first sampled human wins even with a
            // negative score; ties keep the earlier one.
            if (finalScore > bestScore)
            {
                bestScore = finalScore;
                bestHuman = human;
            }
        }

        // 确定目标
        if (bestHuman != null)
        {
            socialTarget = bestHuman;
            socialBehavior = socialHandler.GetRandomDailyPassSocialBehavior(bestHuman, 12);
            // Logs the pick so that this human scores 5 lower the next time.
            socialHistory.Modify(bestHuman, 1);
        }
    }

    void IState.OnExit()
    {
        socialTarget = null;
        socialBehavior = null;
        // Penalties last only for one stay in the state.
        socialHistory.Clear();
    }

    void IState.OnUpdate()
    {
        if (PlayerControl.I.CurrentReadable == handler.holder)
        {
            handler.holder.unitLinker.animalHandler.LogStatus(Config_LocalizedText.I.logSocialStatus.Text);
        }

        // A target that is now in another world is dropped.
        if (socialTarget != null && socialBehavior != null && socialTarget.World != handler.holder.World)
        {
            socialTarget = null;
            socialBehavior = null;
        }

        // The search repeats if either part is missing, which also covers a target whose behavior
        // came back null.
        if (socialTarget == null || socialBehavior == null)
        {
            findTicker.Tick(Config_Level.I.longActionDuration, () => FindSocialTarget());
        }
            
        if (socialTarget != null && socialBehavior != null)
        {
            // Both callbacks clear the pair, so either outcome leads to a new search.
            handler.holder.unitLinker.socialBehaviorHandler.HandleSocial(socialTarget, socialBehavior, () =>
            {
                socialTarget = null;
                socialBehavior = null;
            }, () =>
            {
                socialTarget = null;
                socialBehavior = null;
            });
        }
        else
        {
            handler.holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
        }
    }

    #region 序列化
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int socialTarget;
        [ProtoMember(2)] public string socialBehavior;
        [ProtoMember(3)] public Ticker socialTicker;
        [ProtoMember(4)] public Ticker findTicker;
        [ProtoMember(5)] public List<SerializableKeyValue<int, int>> socialHistory = new();
    }

    public Data Serialize()
    {
        Data data = new Data
        {
            socialTarget = socialTarget?.unitHandler?.id ?? default,
            socialBehavior = socialBehavior?.Serialize(),
            socialTicker = socialTicker,
            findTicker = findTicker,
            socialHistory = socialHistory.Select(a => new SerializableKeyValue<int, int>(a.Key.ID, a.Value)).ToList(),
        };
        return data;
    }

    public void Deserialize(Data data)
    {
        socialTarget = UnitControl.I.IdToUnit(data.socialTarget) as Human;
        // The behavior round-trips through its string form.
        socialBehavior = data.socialBehavior.Deserialize<Config_SocialBehavior>();
        socialTicker = data.socialTicker;
        findTicker = data.findTicker;
        socialHistory = data.socialHistory.ToDictionary(a => UnitControl.I.IdToUnit(a.key) as Human, a => a.value);
    }
    #endregion
}
