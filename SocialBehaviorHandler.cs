/*
 * Runs one unit's social life. It keeps a relationship record and a mood value toward other units,
 * picks whom to approach and which configured behavior to perform, and applies that behavior's
 * effects on intimacy, mood, family, combat and pregnancy. Update refreshes nearby mood targets,
 * drifts moods and forgets stale relationships, each on its own ticker. Execute chooses a target
 * through RefreshSocialTarget and passes it through TryHandleSocial and HandleSocial to Social.
 * Many steps reach into the other unit's handler through unitLinker, so two handlers change each
 * other's state during one interaction, and the behavior lists GetDatas builds are rebuilt after
 * Init and after loading rather than saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DG.Tweening;
using GameModules.SoundModule;
using ProtoBuf;
using UnityEngine;

public class SocialBehaviorHandler : IUnitBehaviorHandler
{
    /// <summary>
    /// Builds a new dictionary on each read, keyed by display name; ToDictionary throws if two
    /// units the holder has a mood toward share a display name.
    /// </summary>
    public Dictionary<string, float> MoodDisplayDict
    {
        get
        {
            return this.currentMoodDict.ToDictionary((KeyValuePair<UnitBase, float> a) => a.Key.DisplayName, (KeyValuePair<UnitBase, float> a) => a.Value);
        }
    }

    /// <summary>
    /// Classifies the holder by age and by its spouses' life status. A unit that is not grown up is
    /// Minor whatever its spouses are; otherwise one spouse that is not Dead makes it Married,
    /// spouses that are all Dead give LoseSpouse, and no spouse at all gives Single.
    /// </summary>
    public MarriageType MarriageType
    {
        get
        {
            bool isNotGrownUp = !this.holder.unitLinker.IsGrowUp();
            MarriageType result;
            if (isNotGrownUp)
            {
                result = MarriageType.Minor;
            }
            else
            {
                bool hasLivingSpouse = this.coupleRelationships.Any((Relationship a) => a.target.LifeStatus != LifeStatus.Dead);
                if (hasLivingSpouse)
                {
                    result = MarriageType.Married;
                }
                else
                {
                    bool hasSpouses = this.coupleRelationships.Count > 0;
                    if (hasSpouses)
                    {
                        // With no non-dead spouse found above, every spouse reaching this line has
                        // LifeStatus Dead, so the count matches whenever the list is non-empty.
                        bool areAllSpousesDead = this.coupleRelationships.Where((Relationship a) => a.target.LifeStatus == LifeStatus.Dead).ToList<Relationship>().Count == this.coupleRelationships.Count;
                        if (areAllSpousesDead)
                        {
                            return MarriageType.LoseSpouse;
                        }
                    }
                    result = MarriageType.Single;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Registers this handler on the holder's linker and wires listeners. On death each parent,
    /// spouse and child is sent a log line. Init loads the config lists. Marry, Divorce and
    /// SocialBehavior each re-raise UnitChange. Both Dying and AfterDead clear moods.
    /// </summary>
    public SocialBehaviorHandler(UnitBase _holder)
    {
        this.holder = _holder;
        _holder.unitLinker.socialBehaviorHandler = this;
        // For each relative the log text gets the holder's name as sub-text "0" and the gendered
        // word for the holder's role as "1", for example the Parent word for units in
        // parentRelationships; a relative with no animal handler gets no log.
        _holder.unitLinker.AddListener<ValueTuple<DamageSourceType, Vector3>>(UnitEventType.AfterDead, delegate(ValueTuple<DamageSourceType, Vector3> _)
        {
            foreach (Relationship parentRelationship in this.parentRelationships)
            {
                LocalizeText specialDisplayName = this.holder.Gender.GetSpecialDisplayName(SpecialRelationship.Parent);
                LocalizeText text = Config_LocalizedText.I.logSomeoneDead.Text;
                text.AddSubText("0", this.holder.DisplayName);
                text.AddSubText("1", specialDisplayName);
                AnimalHandler animalHandler = parentRelationship.target.unitLinker.animalHandler;
                if (animalHandler != null)
                {
                    animalHandler.LogEvent(text);
                }
            }
            foreach (Relationship coupleRelationship in this.coupleRelationships)
            {
                LocalizeText specialDisplayName = this.holder.Gender.GetSpecialDisplayName(SpecialRelationship.Couple);
                LocalizeText text = Config_LocalizedText.I.logSomeoneDead.Text;
                text.AddSubText("0", this.holder.DisplayName);
                text.AddSubText("1", specialDisplayName);
                AnimalHandler animalHandler = coupleRelationship.target.unitLinker.animalHandler;
                if (animalHandler != null)
                {
                    animalHandler.LogEvent(text);
                }
            }
            foreach (Relationship childRelationship in this.childRelationships)
            {
                LocalizeText specialDisplayName = this.holder.Gender.GetSpecialDisplayName(SpecialRelationship.Child);
                LocalizeText text = Config_LocalizedText.I.logSomeoneDead.Text;
                text.AddSubText("0", this.holder.DisplayName);
                text.AddSubText("1", specialDisplayName);
                AnimalHandler animalHandler = childRelationship.target.unitLinker.animalHandler;
                if (animalHandler != null)
                {
                    animalHandler.LogEvent(text);
                }
            }
        });
        // All six tickers are built from the holder's cycle hour.
        this.moodTargetUpdateTicker = new Ticker(_holder.unitLinker.GetCycleHour());
        this.moodUpdateTicker = new Ticker(_holder.unitLinker.GetCycleHour());
        this.socialTicker = new Ticker(_holder.unitLinker.GetCycleHour());
        this.socialFailTicker = new Ticker(this.holder.unitLinker.GetCycleHour());
        this.forgetRelationshipTicker = new Ticker(_holder.unitLinker.GetCycleHour());
        this.socialTargetUpdateTicker = new Ticker(_holder.unitLinker.GetCycleHour());
        // Starting this ticker at a random value between 0 and 1, instead of its default, gives
        // each unit its own starting value for target refreshes.
        this.socialTargetUpdateTicker.currentValue = RandomExtend.Range(Level.I.levelRandom, 0f, 1f);
        // GetDatas filters config by calling SelectUnit on the holder, so the behavior lists are
        // first filled here, when the unit is initialized.
        this.holder.unitLinker.AddListener<ValueTuple<UnitBase, UnitBase>>(UnitEventType.Init, delegate (ValueTuple<UnitBase, UnitBase> _)
        {
            this.GetDatas();
        });
        this.holder.unitLinker.AddListener<UnitBase>(UnitEventType.Marry, delegate (UnitBase _)
        {
            this.holder.unitLinker.Invoke(UnitEventType.UnitChange);
        });
        this.holder.unitLinker.AddListener<UnitBase>(UnitEventType.Divorce, delegate (UnitBase _)
        {
            this.holder.unitLinker.Invoke(UnitEventType.UnitChange);
        });
        this.holder.unitLinker.AddListener<ValueTuple<Config_SocialBehavior, UnitBase>>(UnitEventType.SocialBehavior, delegate (ValueTuple<Config_SocialBehavior, UnitBase> _)
        {
            this.holder.unitLinker.Invoke(UnitEventType.UnitChange);
        });
        // ClearMoods runs on both Dying and AfterDead; on the second run the holder's own mood
        // collections are already empty, but nearby units are still told to drop their moods
        // toward it.
        this.holder.unitLinker.AddListener<ValueTuple<DamageSourceType, Vector3>>(UnitEventType.AfterDead, delegate (ValueTuple<DamageSourceType, Vector3> _)
        {
            this.ClearMoods();
        });
        this.holder.unitLinker.AddListener<DamageSourceType>(UnitEventType.Dying, delegate (DamageSourceType _)
        {
            this.ClearMoods();
        });
    }

    /// <summary>
    /// Rebuilds the behavior lists from config, since they are not saved. The moody list keeps only
    /// behaviors whose selfSelector matches the holder and is shuffled with a Random seeded by the
    /// holder's ID, so the same ID and config give the same sequence of random numbers on every
    /// rebuild and a restored moodySocialBehaviorIndex keeps its meaning.
    /// </summary>
    private void GetDatas()
    {
        System.Random random = new System.Random(this.holder.unitLinker.GetID());
        this.dailySocialBehaviors = ConfigTables.I.dailySocialBehaviors;
        this.moodySocialBehaviors = ConfigTables.I.moodySocialBehaviors.Where((Config_SocialBehavior a) => this.holder.unitLinker.SelectUnit(a.selfSelector)).GetNewShuffleList(random);
        // Keeps the species intimacy entries whose sourceUnit selector matches the holder; this
        // class only fills the list.
        this.speciesIntimacyDatas = Config_Level.I.speciesIntimacyDatas.Where((SpeciesIntimacyData a) => this.holder.SelectUnit(a.sourceUnit)).ToList<SpeciesIntimacyData>();
    }

    /// <summary>
    /// Rebuilds the lists GetDatas owns after loading, because Data stores only the round-robin
    /// indexes and not the lists themselves.
    /// </summary>
    public void OnAfterDeserialize()
    {
        this.GetDatas();
    }

    /// <summary>
    /// Gets or creates the record, sets its role flag and adds that same Relationship object to the
    /// matching role list. Adding a role twice puts the object in the list twice, because List.Add
    /// does not check for duplicates. A SpecialRelationship value other than the three handled here
    /// only creates the record.
    /// </summary>
    public void AddSpecialRelationship(UnitBase _target, SpecialRelationship _specialRelationship)
    {
        Relationship orCreateRelationship = this.GetOrCreateRelationship(_target);
        switch (_specialRelationship)
        {
            case SpecialRelationship.Parent:
                orCreateRelationship.isParent = true;
                this.parentRelationships.Add(orCreateRelationship);
                break;
            case SpecialRelationship.Couple:
                orCreateRelationship.isCouple = true;
                this.coupleRelationships.Add(orCreateRelationship);
                break;
            case SpecialRelationship.Child:
                orCreateRelationship.isChild = true;
                this.childRelationships.Add(orCreateRelationship);
                break;
        }
    }

    /// <summary>
    /// Clears the role flag and removes one occurrence from the matching list. A missing record is
    /// created first, so removing a role from an unknown unit leaves an empty record in
    /// relationshipDict.
    /// </summary>
    public void RemoveSpecialRelationship(UnitBase _target, SpecialRelationship _specialRelationship)
    {
        Relationship orCreateRelationship = this.GetOrCreateRelationship(_target);
        switch (_specialRelationship)
        {
            case SpecialRelationship.Parent:
                orCreateRelationship.isParent = false;
                this.parentRelationships.Remove(orCreateRelationship);
                break;
            case SpecialRelationship.Couple:
                orCreateRelationship.isCouple = false;
                this.coupleRelationships.Remove(orCreateRelationship);
                break;
            case SpecialRelationship.Child:
                orCreateRelationship.isChild = false;
                this.childRelationships.Remove(orCreateRelationship);
                break;
        }
    }

    /// <summary>
    /// Called on the target when another unit starts a behavior close to it. The flag makes the
    /// target's next Execute return Succuss without acting, and the target turns to face the
    /// source.
    /// </summary>
    public void BeSocialed(UnitBase _source)
    {
        this.isWaitAFrameForSocial = true;
        this.holder.unitLinker.unitViewHandler.FaceTo(_source.ViewPos);
    }

    /// <summary>
    /// Maps the raw intimacy toward a to its config band. GetIntimacy creates a record for a
    /// whenever a has a social handler, so merely asking adds an entry to relationshipDict.
    /// </summary>
    public Config_Intimacy GetIntimacyConfig(UnitBase a)
    {
        int intimacy = this.GetIntimacy(a);
        return ConfigTables.I.GetIntimacy(intimacy);
    }

    public Config_Intimacy GetCombinedIntimacyConfig(UnitBase a)
    {
        // Blends 70 percent of this unit's intimacy with 30 percent of a's intimacy back, then
        // truncates toward zero. E.g. own 10 and a's -10 give 10 + (-20 × 0.3) = 4; own 10 and a's
        // 0 give 7. a's handler is called directly, so a must have a social handler.
        int blendedIntimacy = (int)Mathf.Lerp((float)this.GetIntimacy(a), (float)a.unitLinker.socialBehaviorHandler.GetIntimacy(this.holder), 0.3f);
        // The blend is clamped to intimacyRange before the band lookup, so the lookup always
        // receives an in-range value.
        int clampedIntimacy = Mathf.Clamp(blendedIntimacy, ConfigTables.I.intimacyRange.x, ConfigTables.I.intimacyRange.y);
        return ConfigTables.I.GetIntimacy(clampedIntimacy);
    }

    /// <summary>
    /// A unit with no mood entry reads as 0. The float mood is truncated toward zero before the
    /// lookup, so 7.9 and -7.9 become 7 and -7.
    /// </summary>
    public Config_Mood GetMoodConfig(UnitBase a)
    {
        return ConfigTables.I.GetMood((int)this.currentMoodDict.GetValueOrDefault(a));
    }

    /// <summary>
    /// Returns null when no record exists; unlike GetOrCreateRelationship, it never adds one.
    /// </summary>
    public Relationship GetRelationship(UnitBase _target)
    {
        return this.relationshipDict.GetValueOrDefault(_target);
    }

    /// <summary>
    /// A new record gets both target and owner and is stored under the target unit, so later
    /// lookups for that unit return this same object.
    /// </summary>
    public Relationship GetOrCreateRelationship(UnitBase _target)
    {
        Relationship relationship = this.GetRelationship(_target);
        bool flag = relationship == null;
        if (flag)
        {
            relationship = new Relationship
            {
                target = _target,
                owner = this
            };
            this.relationshipDict.Add(_target, relationship);
        }
        return relationship;
    }

    /// <summary>
    /// Scans the daily behaviors round-robin, starting just after the last index checked, for up to
    /// _checkMaxCount entries. It collects every behavior that passes IsBehaviorPass and then picks
    /// one by weight with the level random. E.g. with 5 behaviors, index 3 and max 2, entries 4 and
    /// 0 are checked and the index is left at 0. It returns null when nothing passes.
    /// </summary>
    public Config_SocialBehavior GetRandomDailyPassSocialBehavior(UnitBase _target, int _checkMaxCount = 2147483647)
    {
        UnitBase holder = this.holder;
        UnitBase target = _target;
        // Both scores are intimacy bands, each side's toward the other. Here the target's handler
        // is called directly, whereas the moody variant falls back to 0 when the target has none.
        int sourceToTargetScore = holder.unitLinker.socialBehaviorHandler.GetIntimacyConfig(target).score;
        int targetToSourceScore = target.unitLinker.socialBehaviorHandler.GetIntimacyConfig(holder).score;
        List<Config_SocialBehavior> dailyPassSocialCandidates = this.m_dailyPassSocialCandidates;
        // The candidate list is a reused field, so it is cleared before each scan.
        dailyPassSocialCandidates.Clear();
        int checkCount = Mathf.Min(this.dailySocialBehaviors.Count, _checkMaxCount);
        for (int i = 0; i < checkCount; i++)
        {
            // An empty daily list never reaches the modulo, because checkCount is then 0 and the loop
            // body does not run.
            this.dailySocialBehaviorIndex = (this.dailySocialBehaviorIndex + 1) % this.dailySocialBehaviors.Count;
            Config_SocialBehavior config_SocialBehavior = this.dailySocialBehaviors[this.dailySocialBehaviorIndex];
            bool isPass = this.IsBehaviorPass(config_SocialBehavior, sourceToTargetScore, targetToSourceScore, holder, target, 0);
            if (isPass)
            {
                dailyPassSocialCandidates.Add(config_SocialBehavior);
            }
        }
        bool hasCandidates = dailyPassSocialCandidates.Count > 0;
        Config_SocialBehavior result;
        if (hasCandidates)
        {
            Config_SocialBehavior item = dailyPassSocialCandidates.Choose((Config_SocialBehavior a) => a.weight, Level.I.levelRandom);
            result = item;
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Walks the shuffled moody list round-robin like the daily scan, but returns the first
    /// behavior that passes, mood check included, instead of making a weighted choice. The index
    /// stays on the returned entry, so the next call starts after it. RefreshSocialTarget passes 5,
    /// so at most five entries are tried per target.
    /// </summary>
    public Config_SocialBehavior GetRandomMoodyPassSocialBehavior(UnitBase _target, int _checkMaxCount = 2147483647)
    {
        UnitBase holder = this.holder;
        UnitBase target = _target;
        int sourceToTargetScore = holder.unitLinker.socialBehaviorHandler.GetIntimacyConfig(target).score;
        // A target with no social handler, or no band, scores 0 toward the holder.
        int targetToSourceScore = target.unitLinker.socialBehaviorHandler?.GetIntimacyConfig(holder)?.score ?? 0;
        // The mood score is this unit's mood band toward the target, not the target's mood toward
        // the holder.
        int score = holder.unitLinker.socialBehaviorHandler.GetMoodConfig(target).score;
        int checkCount = Mathf.Min(this.moodySocialBehaviors.Count, _checkMaxCount);
        for (int i = 0; i < checkCount; i++)
        {
            this.moodySocialBehaviorIndex = (this.moodySocialBehaviorIndex + 1) % this.moodySocialBehaviors.Count;
            Config_SocialBehavior config_SocialBehavior = this.moodySocialBehaviors[this.moodySocialBehaviorIndex];
            bool isPass = this.IsMoodyBehaviorPass(config_SocialBehavior, sourceToTargetScore, targetToSourceScore, score, holder, target);
            if (isPass)
            {
                return config_SocialBehavior;
            }
        }
        return null;
    }

    /// <summary>
    /// Recomputes the current intimacy and mood scores and re-runs the moody check; Execute calls
    /// it after a completed behavior to decide whether to keep the same target.
    /// </summary>
    public bool IsMoodyBehaviorPass(UnitBase _target, Config_SocialBehavior _behavior)
    {
        UnitBase holder = this.holder;
        UnitBase target = _target;
        int sourceToTargetScore = holder.unitLinker.socialBehaviorHandler.GetIntimacyConfig(target).score;
        int targetToSourceScore = target.unitLinker.socialBehaviorHandler?.GetIntimacyConfig(holder)?.score ?? 0;
        int score = holder.unitLinker.socialBehaviorHandler.GetMoodConfig(target).score;
        return this.IsMoodyBehaviorPass(_behavior, sourceToTargetScore, targetToSourceScore, score, holder, target);
    }

    /// <summary>
    /// Adds _value to the mood toward _target, passing moodRange as the bounds. With
    /// _refreshImmediately the social target is chosen again at once; otherwise isMoodChange makes
    /// Execute use the short refresh interval while no target is held.
    /// </summary>
    public void MoodValueModify(UnitBase _target, float _value, bool _refreshImmediately = true)
    {
        this.currentMoodDict.Modify(_target, _value, (float)ConfigTables.I.moodRange.x, (float)ConfigTables.I.moodRange.y);
        bool flag = _refreshImmediately;
        if (flag)
        {
            this.RefreshSocialTarget();
        }
        else
        {
            this.isMoodChange = true;
        }
    }

    /// <summary>
    /// Reads the source's stored correction for this behavior; a behavior with no entry gives 0.
    /// The _target argument plays no part in the result.
    /// </summary>
    private int GetExtraCorrectScore(UnitBase _source, UnitBase _target, Config_SocialBehavior _behavior)
    {
        return _source.unitLinker.socialBehaviorCorrectScoreDict.GetValueOrDefault(_behavior);
    }

    /// <summary>
    /// Tests the mood band against the behavior's requested mood, widened by the source's
    /// correction, then leaves the cooldown, life and intimacy checks to IsBehaviorPass. GEqual
    /// passes when mood + correction ≥ request, LEqual when mood - correction ≤ request, and Equal
    /// when the two differ by at most the correction. E.g. Equal with request 3 and mood 5 passes
    /// with correction 2 and fails with 1. Other compare types skip the mood test.
    /// </summary>
    private bool IsMoodyBehaviorPass(Config_SocialBehavior _behavior, int _favorabilityScore_sourceToTarget, int _favorabilityScore_targetToSource, int _moodScore, UnitBase _source, UnitBase _target)
    {
        int extraCorrectScore = this.GetExtraCorrectScore(_source, _target, _behavior);
        CompareType requestMoodCompareType = _behavior.requestMoodCompareType;
        if (requestMoodCompareType != CompareType.GEqual)
        {
            if (requestMoodCompareType != CompareType.LEqual)
            {
                if (requestMoodCompareType == CompareType.Equal)
                {
                    bool isOutsideTolerance = Mathf.Abs(_moodScore - _behavior.requestMood.score) > extraCorrectScore;
                    if (isOutsideTolerance)
                    {
                        return false;
                    }
                }
            }
            else
            {
                bool isMoodTooHigh = _moodScore - extraCorrectScore > _behavior.requestMood.score;
                if (isMoodTooHigh)
                {
                    return false;
                }
            }
        }
        else
        {
            bool isMoodTooLow = _moodScore + extraCorrectScore < _behavior.requestMood.score;
            if (isMoodTooLow)
            {
                return false;
            }
        }
        // The 0 passed here is an extra correction on top of the stored one, which
        // IsBehaviorPassOneWay reads itself, so the intimacy test applies the stored correction
        // only once.
        return this.IsBehaviorPass(_behavior, _favorabilityScore_sourceToTarget, _favorabilityScore_targetToSource, _source, _target, 0);
    }

    /// <summary>
    /// Works out both intimacy scores itself, with 0 for a unit that has no social handler or band.
    /// If either unit's LifeStatus is not Alive, it fails at once without scoring.
    /// </summary>
    public bool IsBehaviorPass(Config_SocialBehavior _behavior, UnitBase _source, UnitBase _target, int _extraCorrectScore = 0)
    {
        bool flag = _source.LifeStatus != LifeStatus.Alive || _target.LifeStatus != LifeStatus.Alive;
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            int sourceToTargetScore = _source.unitLinker.socialBehaviorHandler?.GetIntimacyConfig(_target)?.score ?? 0;
            int targetToSourceScore = _target.unitLinker.socialBehaviorHandler?.GetIntimacyConfig(_source)?.score ?? 0;
            result = this.IsBehaviorPass(_behavior, sourceToTargetScore, targetToSourceScore, _source, _target, _extraCorrectScore);
        }
        return result;
    }

    /// <summary>
    /// Runs the checks in order: per-target cooldown, both units Alive, the one-way test from
    /// source to target, and for two-way behaviors the reverse test. A two-way behavior fails when
    /// the target has no social handler, because the reverse side cannot be scored.
    /// </summary>
    public bool IsBehaviorPass(Config_SocialBehavior _behavior, int _favorabilityScore_sourceToTarget, int _favorabilityScore_targetToSource, UnitBase _source, UnitBase _target, int _extraCorrectScore = 0)
    {
        bool isCoolingDown = !this.IsBehaviorCoolDown(_behavior, _target);
        bool result;
        if (isCoolingDown)
        {
            result = false;
        }
        else
        {
            bool isAnyNotAlive = _source.LifeStatus != LifeStatus.Alive || _target.LifeStatus != LifeStatus.Alive;
            if (isAnyNotAlive)
            {
                result = false;
            }
            else
            {
                bool failsSourceToTarget = !this.IsBehaviorPassOneWay(_behavior, _favorabilityScore_sourceToTarget, _source, _target, _extraCorrectScore);
                if (failsSourceToTarget)
                {
                    result = false;
                }
                else
                {
                    // The reverse test makes the target the source, so the target's own stop
                    // counters and correction scores decide that half.
                    bool failsTargetToSource = _behavior.isTwoWay && (_target.unitLinker.socialBehaviorHandler == null || !this.IsBehaviorPassOneWay(_behavior, _favorabilityScore_targetToSource, _target, _source, _extraCorrectScore));
                    result = !failsTargetToSource;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns true when the behavior may be used on this target again. The history is scanned from
    /// the end, so only the newest matching record counts. E.g. a record at hour 100 with limitHour
    /// 24 blocks until hourTime reaches 124. With no matching record, or with isLimitTime off, the
    /// result is true; history holds at most 10 entries, so a use that has already been dropped no
    /// longer blocks.
    /// </summary>
    public bool IsBehaviorCoolDown(Config_SocialBehavior _behavior, UnitBase _target)
    {
        bool isUnlimited = !_behavior.isLimitTime;
        bool result;
        if (isUnlimited)
        {
            result = true;
        }
        else
        {
            float hourTime = Level.I.hourTime;
            List<ValueTuple<Config_SocialBehavior, UnitBase, float>> list = this.socialHistories;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                ValueTuple<Config_SocialBehavior, UnitBase, float> valueTuple = list[i];
                bool isSameRecord = valueTuple.Item1 == _behavior && valueTuple.Item2 == _target;
                if (isSameRecord)
                {
                    return valueTuple.Item3 + (float)_behavior.limitHour <= hourTime;
                }
            }
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Tests one direction of a behavior. A unit never passes toward itself, and a positive stop
    /// counter for this behavior on the source blocks it. Otherwise the intimacy score is compared
    /// with the requested band after the corrections are added.
    /// </summary>
    public bool IsBehaviorPassOneWay(Config_SocialBehavior _behavior, int _favorabilityScore, UnitBase _source, UnitBase _target, int _extraCorrectScore)
    {
        bool isSelf = _source == _target;
        bool result;
        if (isSelf)
        {
            result = false;
        }
        else
        {
            bool isStopped = _source.unitLinker.socialBehaviorStopCounterDict.GetValueOrDefault(_behavior) > 0;
            if (isStopped)
            {
                result = false;
            }
            else
            {
                // num collects the caller's extra correction, the source's stored correction for
                // this behavior and, when both units have handlers, the social scores weighted by
                // the behavior's self and target multipliers. E.g. extra 0, stored 1, self score
                // 1.5 and target score -0.5 give num = 2.
                float num = 0f;
                num += (float)_extraCorrectScore;
                num += (float)this.GetExtraCorrectScore(_source, _target, _behavior);
                bool bothHaveHandlers = _source.unitLinker.socialBehaviorHandler != null && _target.unitLinker.socialBehaviorHandler != null;
                if (bothHaveHandlers)
                {
                    // The self score is the source's view of the target and the target score is
                    // the target's view of the source; both pass false, so age multipliers count.
                    num += (_behavior.withSelfCorrect ? _source.unitLinker.socialBehaviorHandler.GetSocialScore(_behavior.selfSocialBehaviorCorrectMultiply, _target, false) : 0f);
                    num += (_behavior.withTargetCorrect ? _target.unitLinker.socialBehaviorHandler.GetSocialScore(_behavior.targetSocialBehaviorCorrectMultiply, _source, false) : 0f);
                }
                CompareType requestIntimacyCompareType = _behavior.requestIntimacyCompareType;
                if (requestIntimacyCompareType != CompareType.GEqual)
                {
                    if (requestIntimacyCompareType != CompareType.LEqual)
                    {
                        if (requestIntimacyCompareType != CompareType.Equal)
                        {
                            result = false;
                        }
                        else
                        {
                            // Equal compares the raw score with the request; num plays no part.
                            result = ((float)_favorabilityScore == (float)_behavior.requestIntimacy.score);
                        }
                    }
                    else
                    {
                        // LEqual subtracts the correction, so a larger num makes a low-intimacy
                        // requirement easier to meet: score 3, num 2 and request 1 give 1 ≤ 1,
                        // which passes.
                        result = ((float)_favorabilityScore - num <= (float)_behavior.requestIntimacy.score);
                    }
                }
                else
                {
                    // GEqual adds the correction: score 2, num 1.5 and request 3 give 3.5 ≥ 3,
                    // which passes.
                    result = ((float)_favorabilityScore + num >= (float)_behavior.requestIntimacy.score);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// A unit counts as a potential sex partner when the sex behavior's self multipliers give a
    /// score above zero. Age is ignored, and a score of exactly 0 does not count.
    /// </summary>
    public bool IsPotentialSexTarget(UnitBase _target)
    {
        return this.GetSocialScore(Config_Level.I.sexBehavior.selfSocialBehaviorCorrectMultiply, _target, true) > 0f;
    }

    /// <summary>
    /// The same test, using the marry behavior's self multipliers.
    /// </summary>
    public bool IsPotentialMarryTarget(UnitBase _target)
    {
        return this.GetSocialScore(Config_Level.I.marryBehavior.selfSocialBehaviorCorrectMultiply, _target, true) > 0f;
    }

    /// <summary>
    /// Linear scan by target: one comparison per entry.
    /// </summary>
    private static bool RelationshipListHasTarget(List<Relationship> list, UnitBase target)
    {
        for (int i = 0; i < list.Count; i++)
        {
            bool flag = list[i].target == target;
            if (flag)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sums weighted traits of the holder, and of its link to _target, using the given multiplier
    /// set. Each yes/no trait adds its multiplier when true and 0 otherwise. Each table trait adds
    /// every entry whose key equals the holder's current band. E.g. for a married holder with no
    /// society, a married multiplier of -5, a pregnancy-pair multiplier of 3 and a matching charm
    /// entry of 1, with all else 0, give -1.
    /// </summary>
    public float GetSocialScore(SocialBehaviorCorrectMultiply _correctMultiply, UnitBase _target, bool _isIgnoreAge = false)
    {
        Family family = this.holder.Family;
        Society society = this.holder.Society;
        AttributeHandler attributeHandler = this.holder.AttributeHandler;
        UnitBasicType unitBasicType = this.holder.unitLinker.GetUnitBasicType();
        // The married term counts only if the holder is married and either has no society or its
        // society's multiplyCoupleCounterDict entry for the holder's gender is negative; a missing
        // entry reads as 0 and does not count.
        float marriedScore = (float)((this.holder.unitLinker.IsMarried() && (society == null || society.societyLinker.multiplyCoupleCounterDict.GetValueOrDefault(this.holder.Gender) < 0)) ? 1 : 0) * _correctMultiply.marriedMultiply;
        float coupleScore = (float)(SocialBehaviorHandler.RelationshipListHasTarget(this.coupleRelationships, _target) ? 1 : 0) * _correctMultiply.coupleMultiply;
        AnimalHandler animalHandler = this.holder.unitLinker.animalHandler;
        float pregnancyScore = (float)((animalHandler != null && animalHandler.IsPregnancy) ? 1 : 0) * _correctMultiply.pregnancyMultiply;
        // Homeless means a family that has no house; a unit with no family at all does not count
        // as homeless.
        float homelessScore = (float)((family != null && family.House == null) ? 1 : 0) * _correctMultiply.homelessMultiply;
        float haveChildScore = (float)((this.childRelationships.Count > 0) ? 1 : 0) * _correctMultiply.haveChildMultiply;
        float wealthScore = 0f;
        // Wealth entries count only when the holder has both a family and a society; the family's
        // wealth band is matched against each key.
        bool hasFamilyAndSociety = family != null && society != null;
        if (hasFamilyAndSociety)
        {
            Config_Wealth wealthConfig = family.wealthConfig;
            foreach (SerializableKeyValue<Config_Wealth, float> wealthEntry in _correctMultiply.wealthMultiplys)
            {
                bool isWealthMatch = wealthConfig == wealthEntry.key;
                if (isWealthMatch)
                {
                    wealthScore += wealthEntry.value;
                }
            }
        }
        float charmScore = 0f;
        // Charm, hunger, age and happiness bands are read from the attribute handler only when the
        // matching table has entries.
        bool hasCharmMultiplys = _correctMultiply.charmMultiplys.Count > 0;
        if (hasCharmMultiplys)
        {
            Config_Charm charmConfig = attributeHandler.CharmConfig;
            foreach (SerializableKeyValue<Config_Charm, float> charmEntry in _correctMultiply.charmMultiplys)
            {
                bool isCharmMatch = charmConfig == charmEntry.key;
                if (isCharmMatch)
                {
                    charmScore += charmEntry.value;
                }
            }
        }
        float hungryScore = 0f;
        bool hasHungryMultiplys = _correctMultiply.hungryMultiplys.Count > 0;
        if (hasHungryMultiplys)
        {
            Config_Hungry hungryConfig = attributeHandler.HungryConfig;
            foreach (SerializableKeyValue<Config_Hungry, float> hungryEntry in _correctMultiply.hungryMultiplys)
            {
                bool isHungryMatch = hungryConfig == hungryEntry.key;
                if (isHungryMatch)
                {
                    hungryScore += hungryEntry.value;
                }
            }
        }
        float ageScore = 0f;
        // With _isIgnoreAge the age table is skipped entirely, as it is for IsPotentialSexTarget
        // and IsPotentialMarryTarget.
        bool isAgeIgnored = _isIgnoreAge;
        if (!isAgeIgnored)
        {
            bool hasAgeMultiplys = _correctMultiply.ageMultiplys.Count > 0;
            if (hasAgeMultiplys)
            {
                Config_Age currentAge = attributeHandler.CurrentAge;
                foreach (SerializableKeyValue<Config_Age, float> ageEntry in _correctMultiply.ageMultiplys)
                {
                    bool isAgeMatch = currentAge == ageEntry.key;
                    if (isAgeMatch)
                    {
                        ageScore += ageEntry.value;
                    }
                }
            }
        }
        float happinessScore = 0f;
        bool hasHappinessMultiplys = _correctMultiply.happinessMultiplys.Count > 0;
        if (hasHappinessMultiplys)
        {
            Config_Happiness happinessConfig = attributeHandler.HappinessConfig;
            foreach (SerializableKeyValue<Config_Happiness, float> happinessEntry in _correctMultiply.happinessMultiplys)
            {
                bool isHappinessMatch = happinessConfig == happinessEntry.key;
                if (isHappinessMatch)
                {
                    happinessScore += happinessEntry.value;
                }
            }
        }
        // This term always contributes one of its two multipliers, chosen by whether the genders
        // form a pregnancy pair under the holder's society.
        float pregnancyPairScore = SocialBehaviorHandler.IsPregnancyPair(society, this.holder.Gender, _target.Gender) ? _correctMultiply.pregnancyPairMultiply : _correctMultiply.notPregnancyPairMultiply;
        // The same-blood term counts when _target is one of the holder's parents or children;
        // spouses and other kin do not count.
        float sameBloodScore = (float)((!SocialBehaviorHandler.RelationshipListHasTarget(this.parentRelationships, _target) && !SocialBehaviorHandler.RelationshipListHasTarget(this.childRelationships, _target)) ? 0 : 1) * _correctMultiply.sameBloodMultiply;
        // The different-type term compares the holder's basic type with the target's, while the
        // unitBasicTypeMultiplys entries below match the holder's type only.
        float differentUnitTypeScore = (float)((unitBasicType != _target.unitLinker.GetUnitBasicType()) ? 1 : 0) * _correctMultiply.differentUnitTypeMultiply;
        float unitBasicTypeScore = 0f;
        bool hasUnitBasicTypeMultiplys = _correctMultiply.unitBasicTypeMultiplys.Count > 0;
        if (hasUnitBasicTypeMultiplys)
        {
            foreach (SerializableKeyValue<UnitBasicType, float> unitBasicTypeEntry in _correctMultiply.unitBasicTypeMultiplys)
            {
                bool isUnitBasicTypeMatch = unitBasicType == unitBasicTypeEntry.key;
                if (isUnitBasicTypeMatch)
                {
                    unitBasicTypeScore += unitBasicTypeEntry.value;
                }
            }
        }
        return marriedScore + coupleScore + pregnancyScore + homelessScore + haveChildScore + wealthScore + charmScore + hungryScore + ageScore + happinessScore + pregnancyPairScore + sameBloodScore + differentUnitTypeScore + unitBasicTypeScore;
    }

    /// <summary>
    /// Checks, in either order, whether two genders form a pair that can conceive. The level's
    /// normal pairs always apply; homosex pairs apply only when a society is given and its
    /// homosexCounter is above 0.
    /// </summary>
    private static bool IsPregnancyPair(Society _society, Config_Gender _gender1, Config_Gender _gender2)
    {
        Func<List<PregnancyPair>, bool> func = delegate (List<PregnancyPair> _pregnancyPairs)
        {
            foreach (PregnancyPair pregnancyPair in _pregnancyPairs)
            {
                bool isMatchingPair = (pregnancyPair.gender1 == _gender1 && pregnancyPair.gender2 == _gender2) || (pregnancyPair.gender1 == _gender2 && pregnancyPair.gender2 == _gender1);
                if (isMatchingPair)
                {
                    return true;
                }
            }
            return false;
        };
        Config_Level levelConfig = Config_Level.I;
        bool isNormalPair = func(levelConfig.pregnancyPairs);
        bool result;
        if (isNormalPair)
        {
            result = true;
        }
        else
        {
            bool isHomosexPair = _society != null && _society.societyLinker.homosexCounter > 0 && func(levelConfig.homosexPregnancyPairs);
            result = isHomosexPair;
        }
        return result;
    }

    /// <summary>
    /// Applies one performed behavior from the holder to _target. It records history, changes the
    /// target's intimacy and mood toward the holder, and updates society intimacy. It then spreads
    /// mood to onlookers and acquaintances, changes the target's happiness, may pass on faith, and
    /// raises events and writes logs. Social calls it once per direction, so a two-way behavior
    /// runs it again with the roles swapped.
    /// </summary>
    private void EffectSocialRelationship(UnitBase _target, Config_SocialBehavior _behavior)
    {
        ValueTuple<Config_SocialBehavior, UnitBase, float> item = new ValueTuple<Config_SocialBehavior, UnitBase, float>(_behavior, _target, Level.I.hourTime);
        // History is capped at MAX_SOCIAL_RECORD_COUNT (10): the oldest entry, at index 0, is
        // dropped before the new one is added at the end.
        bool isHistoryFull = this.socialHistories.Count >= 10;
        if (isHistoryFull)
        {
            this.socialHistories.RemoveAt(0);
        }
        this.socialHistories.Add(item);
        // Both sides get a record, but only the target's record about the holder receives the
        // intimacy change below.
        this.holder.unitLinker.socialBehaviorHandler.GetOrCreateRelationship(_target);
        Relationship orCreateRelationship = _target.unitLinker.socialBehaviorHandler.GetOrCreateRelationship(this.holder);
        // valueOrDefault is how many times the holder has performed this behavior before, toward
        // anyone; it is incremented only at the end of this method.
        int valueOrDefault = this.behaviors_target.GetValueOrDefault(_behavior);
        Config_Charm charmConfig = this.holder.unitLinker.attributeHandler.CharmConfig;
        // The holder's charm band supplies the modifier: its positive one when the behavior raises
        // intimacy and its negative one otherwise. The same modifier is later applied to the mood
        // change.
        ValueModifier valueModifier = (Mathf.Sign((float)_behavior.intimacyModifyValue) > 0f) ? charmConfig.intimcyAndMoodPositive : charmConfig.intimcyAndMoodNegative;
        // The change is sign × max(1, modified size × discount^count), rounded. E.g. with
        // intimacyModifyValue 4, a modifier that leaves 4 unchanged, a discount of 0.5 and two
        // earlier uses, 4 × 0.25 = 1 gives +1; at the third use the product is 0.5, which is
        // raised to 1, so a change that is not stopped always has a size of at least 1.
        int intimacyChange = Mathf.RoundToInt(Mathf.Sign((float)_behavior.intimacyModifyValue) * Mathf.Max(1f, valueModifier.Modify((float)Mathf.Abs(_behavior.intimacyModifyValue)) * Mathf.Pow(Config_Level.I.behaviorDiscontForAllRatio, (float)valueOrDefault)));
        // A positive stopIntimacyModifyCounter on either unit zeroes only the intimacy change; the
        // mood, society, happiness and other effects below still apply.
        bool isIntimacyModifyStopped = this.holder.unitLinker.stopIntimacyModifyCounter > 0 || _target.unitLinker.stopIntimacyModifyCounter > 0;
        if (isIntimacyModifyStopped)
        {
            intimacyChange = 0;
        }
        orCreateRelationship.ModifyCultivateIntimacy(intimacyChange);
        // The target's mood toward the holder changes without an immediate refresh, so the target
        // picks a new target on its short refresh interval.
        _target.unitLinker.socialBehaviorHandler.MoodValueModify(this.holder, valueModifier.Modify(_behavior.moodModifyValue), false);
        Society holderSociety = this.holder.unitLinker.GetSociety();
        Society targetSociety = _target.unitLinker.GetSociety();
        bool isDifferentSociety = holderSociety != null && targetSociety != null && targetSociety != holderSociety;
        if (isDifferentSociety)
        {
            // Society intimacy uses the raw intimacyModifyValue scaled by
            // societySocialEffectRatio, with no charm modifier or repeat discount. Only the
            // target's society changes its intimacy toward the holder's society.
            targetSociety.ModifyIntimacy(holderSociety, (float)_behavior.intimacyModifyValue * Config_Level.I.societySocialEffectRatio);
        }
        UnitBasicType unitBasicType = _target.unitLinker.GetUnitBasicType();
        // HasFlag is true when every bit of the target's type lies inside the listed mask, so mood
        // spreads only for those target types and only when the behavior sets isMoodEffectRange.
        bool affectsOnlookers = _behavior.isMoodEffectRange && (UnitBasicType.Human | UnitBasicType.Beast | UnitBasicType.Building | UnitBasicType.Derivant | UnitBasicType.Backup_Animal_0 | UnitBasicType.Backup_Animal_1 | UnitBasicType.Backup_Animal_2).HasFlag(unitBasicType);
        if (affectsOnlookers)
        {
            // Onlookers and acquaintances get half of the behavior's raw moodModifyValue, without
            // the charm modifier, as mood toward the holder.
            float onlookerMoodChange = _behavior.moodModifyValue * 0.5f;
            bool isTargetCreature = _target is Human || _target is Beast;
            bool isTargetBuilding = _target is Building;
            // Onlookers are units of the listed types within a grid range of 1 around the target's
            // pivot; the two participants are skipped.
            foreach (UnitBase unitBase in Map.I.GetGridUnits(_target.World, UnitBasicType.Human | UnitBasicType.Beast | UnitBasicType.Derivant | UnitBasicType.Backup_Animal_0 | UnitBasicType.Backup_Animal_1 | UnitBasicType.Backup_Animal_2, _target.PivotPos, 1))
            {
                bool isParticipant = unitBase == _target || unitBase == this.holder;
                if (!isParticipant)
                {
                    SocialBehaviorHandler socialBehaviorHandler = unitBase.unitLinker.socialBehaviorHandler;
                    bool shouldReact = false;
                    if (isTargetCreature)
                    {
                        // For a creature target, an onlooker reacts only when its blended intimacy
                        // toward the target is positive and at least 2 higher than toward the
                        // holder. E.g. 3 toward the target and 1 toward the holder reacts; 3 and 2
                        // does not.
                        int intimacyToTarget = (socialBehaviorHandler != null) ? socialBehaviorHandler.GetCombinedIntimacyConfig(_target).score : 0;
                        bool likesTarget = intimacyToTarget > 0;
                        if (likesTarget)
                        {
                            int intimacyToHolder = socialBehaviorHandler.GetCombinedIntimacyConfig(this.holder).score;
                            shouldReact = (intimacyToTarget - intimacyToHolder >= 2);
                        }
                    }
                    else
                    {
                        bool checksBuildingSociety = isTargetBuilding;
                        if (checksBuildingSociety)
                        {
                            Society onlookerSociety = unitBase.Society;
                            // For a building target, an onlooker reacts when it belongs to the
                            // building's society and the holder does not.
                            shouldReact = (onlookerSociety != null && _target.Society == onlookerSociety && this.holder.Society != onlookerSociety);
                        }
                    }
                    // An onlooker with no social handler is skipped here. On the creature path such
                    // an onlooker has already scored 0 above.
                    shouldReact = (shouldReact && socialBehaviorHandler != null);
                    if (shouldReact)
                    {
                        socialBehaviorHandler.MoodValueModify(this.holder, onlookerMoodChange, false);
                    }
                }
            }
            // Acquaintances are the units the target keeps a record for. One reacts when its
            // intimacy score toward the target is at least 4 and toward the holder at least 2.
            // These lookups create records in the acquaintance's own dictionary, not in the
            // target's dictionary, which is the one being looped over.
            foreach (KeyValuePair<UnitBase, Relationship> keyValuePair in _target.unitLinker.socialBehaviorHandler.relationshipDict)
            {
                UnitBase key = keyValuePair.Key;
                bool isParticipant = key == _target || key == this.holder;
                if (!isParticipant)
                {
                    SocialBehaviorHandler acquaintanceHandler = key.unitLinker.socialBehaviorHandler;
                    int? acquaintanceIntimacy = (acquaintanceHandler != null) ? acquaintanceHandler.GetIntimacyConfig(_target)?.score : null;
                    // A null score from a missing handler or band compares as false with a lifted
                    // int? comparison, so such units are skipped.
                    bool isCloseToTarget = acquaintanceIntimacy >= 4;
                    if (isCloseToTarget)
                    {
                        acquaintanceIntimacy = ((acquaintanceHandler != null) ? acquaintanceHandler.GetIntimacyConfig(this.holder)?.score : null);
                        bool isCloseToHolder = acquaintanceIntimacy.Value >= 2;
                        if (isCloseToHolder)
                        {
                            acquaintanceHandler.MoodValueModify(this.holder, onlookerMoodChange, false);
                        }
                    }
                }
            }
        }
        // The count is raised after use, so the first performance gets no discount (discount^0 =
        // 1).
        this.behaviors_target[_behavior] = valueOrDefault + 1;
        // The target's happiness changes by the raw happinessEffectToTarget; a stopped intimacy
        // change does not block it.
        _target.AttributeHandler.RawAttributeModify(AttributeType.Happiness, _behavior.happinessEffectToTarget, AttributeModifySourceType.SocialBehavior);
        // Faith spreads only between two humans when the holder has a faith, with
        // devotionTransmitProb as the chance. The target then gains devotion to the holder's
        // current faith equal to that faith level's socialTransmitValue.
        bool transmitsFaith = this.holder is Human && _target is Human && !this.holder.AttributeHandler.IsEmptyFaith && RandomExtend.Random(Level.I.levelRandom, _behavior.devotionTransmitProb);
        if (transmitsFaith)
        {
            Config_FaithDevotion faithDevotionConfig = this.holder.AttributeHandler.GetFaithDevotionConfig(this.holder.AttributeHandler.currentFaith);
            _target.AttributeHandler.ModifyFaithDevotion(this.holder.AttributeHandler.currentFaith, faithDevotionConfig.socialTransmitValue, false);
        }
        // Raising SocialBehavior on the holder also triggers the UnitChange listener set up in the
        // constructor.
        this.holder.unitLinker.Invoke<ValueTuple<Config_SocialBehavior, UnitBase>>(UnitEventType.SocialBehavior, new ValueTuple<Config_SocialBehavior, UnitBase>(_behavior, _target));
        _target.unitLinker.Invoke<ValueTuple<Config_SocialBehavior, UnitBase>>(UnitEventType.BeSocialBehavior, new ValueTuple<Config_SocialBehavior, UnitBase>(_behavior, this.holder));
        // A two-way behavior logs one "with" line for the holder only, because the reverse call
        // logs for the other side. A one-way behavior logs a "to" line for the holder and a "be"
        // line for the target.
        bool isTwoWay = _behavior.isTwoWay;
        if (isTwoWay)
        {
            LocalizeText text = Config_LocalizedText.I.logWith.Text;
            text.AddSubText("Target", _target.DisplayName);
            text.AddSubText("Behavior", _behavior.DisplayName);
            AnimalHandler animalHandler = this.holder.unitLinker.animalHandler;
            if (animalHandler != null)
            {
                animalHandler.LogEvent(text);
            }
        }
        else
        {
            LocalizeText toLogText = Config_LocalizedText.I.logTo.Text;
            toLogText.AddSubText("Target", _target.DisplayName);
            toLogText.AddSubText("Behavior", _behavior.DisplayName);
            AnimalHandler holderAnimalHandler = this.holder.unitLinker.animalHandler;
            if (holderAnimalHandler != null)
            {
                holderAnimalHandler.LogEvent(toLogText);
            }
            LocalizeText beLogText = Config_LocalizedText.I.logBe.Text;
            beLogText.AddSubText("Target", this.holder.DisplayName);
            beLogText.AddSubText("Behavior", _behavior.DisplayName);
            AnimalHandler targetAnimalHandler = _target.unitLinker.animalHandler;
            if (targetAnimalHandler != null)
            {
                targetAnimalHandler.LogEvent(beLogText);
            }
        }
    }

    /// <summary>
    /// Performs a behavior that has already passed its checks and whose target has been reached.
    /// For Marry it first ends current marriages where the society requires it. It then applies
    /// relationship effects in one or both directions and settles mood. It logs for the inspected
    /// unit, runs the special function (Marry, Attack or Sex) and, unless _ignoreView, plays sound,
    /// animation and effect.
    /// </summary>
    public void Social(UnitBase _target, Config_SocialBehavior _behavior, bool _ignoreView = false)
    {
        // A unit must divorce before marrying when it has no society or when its society's
        // multiplyCoupleCounterDict entry for its gender is 0 or less; a positive entry lets it
        // keep existing spouses.
        bool ShooldDivorce(UnitBase _unit)
        {
            return _unit.Society == null || _unit.Society.societyLinker.multiplyCoupleCounterDict.GetValueOrDefault(_unit.Gender) <= 0;
        }
        bool isNotMarry = _behavior.specialFunc != SocialBehaviorSpecialFunc.Marry;
        if (!isNotMarry)
        {
            Family family = this.holder.unitLinker.GetFamily();
            Family targetFamily = _target.unitLinker.GetFamily();
            bool holderMustDivorce = ShooldDivorce(this.holder);
            if (holderMustDivorce)
            {
                List<Relationship> coupleRelationships = this.holder.unitLinker.socialBehaviorHandler.coupleRelationships;
                bool hasHolderCouples = ((coupleRelationships != null) ? coupleRelationships.ToArray() : null) != null;
                if (hasHolderCouples)
                {
                    List<Relationship> holderCouples = this.holder.unitLinker.socialBehaviorHandler.coupleRelationships;
                    // The loop runs over an array copy, so RemoveSpecialRelationship calls made
                    // inside it cannot disturb the iteration.
                    Relationship[] holderCouplesCopy = (holderCouples != null) ? holderCouples.ToArray() : null;
                    int i = 0;
                    int holderCoupleCount = holderCouplesCopy.Length;
                    while (i < holderCoupleCount)
                    {
                        Relationship holderCouple = holderCouplesCopy[i];
                        LocalizeText holderDivorceText = Config_LocalizedText.I.logDivorceWith.Text;
                        holderDivorceText.AddSubText("0", holderCouple.target.DisplayName);
                        AnimalHandler holderAnimalHandler = this.holder.unitLinker.animalHandler;
                        if (holderAnimalHandler != null)
                        {
                            holderAnimalHandler.LogEvent(holderDivorceText);
                        }
                        LocalizeText spouseDivorceText = Config_LocalizedText.I.logBeDivorce.Text;
                        spouseDivorceText.AddSubText("0", this.holder.DisplayName);
                        AnimalHandler spouseAnimalHandler = holderCouple.target.unitLinker.animalHandler;
                        if (spouseAnimalHandler != null)
                        {
                            spouseAnimalHandler.LogEvent(spouseDivorceText);
                        }
                        // The couple role is removed on both sides and Divorce is raised on both,
                        // and each Divorce re-raises UnitChange.
                        holderCouple.target.unitLinker.RemoveSpecialRelationship(this.holder, SpecialRelationship.Couple);
                        this.holder.unitLinker.RemoveSpecialRelationship(holderCouple.target, SpecialRelationship.Couple);
                        this.holder.unitLinker.Invoke<UnitBase>(UnitEventType.Divorce, holderCouple.target);
                        holderCouple.target.unitLinker.Invoke<UnitBase>(UnitEventType.Divorce, this.holder);
                        // While the holder's family still has more than one living parent, the
                        // holder leaves with the members DivorceLeave returns and a new family is
                        // made for it in the same society. From then on, family refers to the new
                        // family for later spouses in this loop.
                        bool hasSeveralLivingParents = family.parents.Where((UnitBase a) => a.LifeStatus != LifeStatus.Dead).Count<UnitBase>() > 1;
                        if (hasSeveralLivingParents)
                        {
                            Society holderSociety = this.holder.unitLinker.GetSociety();
                            List<UnitBase> leavingMembers = family.DivorceLeave(this.holder);
                            family = SocietyControl.CreateFamily(new List<UnitBase>
                            {
                                this.holder
                            }, leavingMembers, holderSociety);
                        }
                        i++;
                    }
                }
            }
            bool targetMustDivorce = ShooldDivorce(_target);
            if (targetMustDivorce)
            {
                List<Relationship> targetCoupleRelationships = _target.unitLinker.socialBehaviorHandler.coupleRelationships;
                bool hasTargetCouples = ((targetCoupleRelationships != null) ? targetCoupleRelationships.ToArray() : null) != null;
                if (hasTargetCouples)
                {
                    List<Relationship> targetCouples = _target.unitLinker.socialBehaviorHandler.coupleRelationships;
                    Relationship[] targetCouplesCopy = (targetCouples != null) ? targetCouples.ToArray() : null;
                    int j = 0;
                    int targetCoupleCount = targetCouplesCopy.Length;
                    while (j < targetCoupleCount)
                    {
                        Relationship targetCouple = targetCouplesCopy[j];
                        LocalizeText targetDivorceText = Config_LocalizedText.I.logDivorceWith.Text;
                        targetDivorceText.AddSubText("0", targetCouple.target.DisplayName);
                        AnimalHandler targetAnimalHandler = _target.unitLinker.animalHandler;
                        if (targetAnimalHandler != null)
                        {
                            targetAnimalHandler.LogEvent(targetDivorceText);
                        }
                        LocalizeText spouseDivorceText = Config_LocalizedText.I.logBeDivorce.Text;
                        spouseDivorceText.AddSubText("0", _target.DisplayName);
                        AnimalHandler spouseAnimalHandler = targetCouple.target.unitLinker.animalHandler;
                        if (spouseAnimalHandler != null)
                        {
                            spouseAnimalHandler.LogEvent(spouseDivorceText);
                        }
                        targetCouple.target.unitLinker.RemoveSpecialRelationship(_target, SpecialRelationship.Couple);
                        _target.unitLinker.RemoveSpecialRelationship(targetCouple.target, SpecialRelationship.Couple);
                        // These Divorce events are raised on _target, which is the one divorcing
                        // here.
                        _target.unitLinker.Invoke<UnitBase>(UnitEventType.Divorce, targetCouple.target);
                        targetCouple.target.unitLinker.Invoke<UnitBase>(UnitEventType.Divorce, _target);
                        // The same family split, applied to the target's family.
                        bool hasSeveralLivingParents = targetFamily.parents.Where((UnitBase a) => a.LifeStatus != LifeStatus.Dead).Count<UnitBase>() > 1;
                        if (hasSeveralLivingParents)
                        {
                            Society targetSociety = _target.unitLinker.GetSociety();
                            List<UnitBase> leavingMembers = targetFamily.DivorceLeave(_target);
                            targetFamily = SocietyControl.CreateFamily(new List<UnitBase>
                            {
                                _target
                            }, leavingMembers, targetSociety);
                        }
                        j++;
                    }
                }
            }
        }
        // When the target has no social handler, no relationship effects run, but mood settling,
        // special functions and the view still do.
        SocialBehaviorHandler socialBehaviorHandler = _target.unitLinker.socialBehaviorHandler;
        bool hasTargetHandler = socialBehaviorHandler != null;
        if (hasTargetHandler)
        {
            // The holder-to-target call changes how the target feels about the holder; the reverse
            // call for two-way behaviors changes how the holder feels about the target.
            this.EffectSocialRelationship(_target, _behavior);
            bool isTwoWay = _behavior.isTwoWay;
            if (isTwoWay)
            {
                socialBehaviorHandler.EffectSocialRelationship(this.holder, _behavior);
            }
        }
        // Moody behaviors spend the mood that drove them. The holder's mood toward the target
        // moves toward zero by moodRecoverValue unless the target has a positive
        // stopMoodRecoverCounter. The target's mood is settled the same way, but only for two-way
        // behaviors.
        bool isMoody = _behavior.isMoody;
        if (isMoody)
        {
            bool settlesHolderMood = _target.unitLinker.stopMoodRecoverCounter <= 0;
            if (settlesHolderMood)
            {
                this.currentMoodDict.MoveToZero(_target, _behavior.moodRecoverValue);
            }
            bool settlesTargetMood = socialBehaviorHandler != null && _behavior.isTwoWay && this.holder.unitLinker.stopMoodRecoverCounter <= 0;
            if (settlesTargetMood)
            {
                socialBehaviorHandler.currentMoodDict.MoveToZero(this.holder, _behavior.moodRecoverValue);
            }
        }
        // A status line is written only when the holder is the unit the player is inspecting.
        bool isHolderInspected = PlayerControl.I.CurrentReadable == this.holder;
        if (isHolderInspected)
        {
            LocalizeText statusText = Config_LocalizedText.I.logTo.Text;
            statusText.AddSubText("Target", _target.DisplayName);
            statusText.AddSubText("Behavior", _behavior.DisplayName);
            AnimalHandler holderAnimalHandler = this.holder.unitLinker.animalHandler;
            if (holderAnimalHandler != null)
            {
                holderAnimalHandler.LogStatus(statusText);
            }
        }
        SocialBehaviorSpecialFunc specialFunc = _behavior.specialFunc;
        // Sex is tested first; special functions other than Marry and Attack do nothing in this
        // block.
        if (specialFunc != SocialBehaviorSpecialFunc.Sex)
        {
            switch (specialFunc)
            {
                case SocialBehaviorSpecialFunc.Marry:
                    {
                        Family family = this.holder.unitLinker.GetFamily();
                        Family targetFamily = _target.unitLinker.GetFamily();
                        // Couple roles are added on both sides before the families combine, then
                        // Marry fires on both units.
                        this.holder.unitLinker.AddSpecialRelationship(_target, SpecialRelationship.Couple);
                        _target.unitLinker.AddSpecialRelationship(this.holder, SpecialRelationship.Couple);
                        family.MarryCombine(targetFamily);
                        this.holder.unitLinker.Invoke<UnitBase>(UnitEventType.Marry, _target);
                        _target.unitLinker.Invoke<UnitBase>(UnitEventType.Marry, this.holder);
                        break;
                    }
                case SocialBehaviorSpecialFunc.Attack:
                    {
                        AttackBehaviorData attackBehaviorData = this.holder.unitLinker.AttackBehaviorData;
                        List<UnitBase> initialDamageUnits = new List<UnitBase>();
                        initialDamageUnits.Add(_target);
                        // The target is always first in the damage list. Area attacks then add
                        // units in the straight range around the target that match
                        // aoeUnitSelector, leaving out both participants.
                        List<UnitBase> _damageUnits = initialDamageUnits;
                        bool aoe = attackBehaviorData.aoe;
                        if (aoe)
                        {
                            List<UnitBase> straightRangeUnits = Map.I.GetStraightRangeUnits(attackBehaviorData.aoeUnitSelector.Worlds, _target.PivotPos, attackBehaviorData.aoeRange);
                            foreach (UnitBase item in from a in straightRangeUnits
                                                      where a != this.holder && a != _target && a.SelectUnit(attackBehaviorData.aoeUnitSelector)
                                                      select a)
                            {
                                _damageUnits.Add(item);
                            }
                        }
                        // The force action is queued after forceDelay with the holder and the
                        // normalized holder-to-target direction scaled by force.
                        InvokeActionControl.I.Invoke(attackBehaviorData.forceDelay, InvokeAction.CreateAddForceAction(this.holder, (_target.unitLinker.GetDetailPos() - this.holder.unitLinker.GetDetailPos()).normalized * attackBehaviorData.force));
                        // When the target has a society, an attack by a beast that is not a hunt
                        // target raises that society's beastAttackCount. An attacker from another
                        // society with a different faith is added to its guardUnits.
                        bool hasTargetSociety = _target.Society != null;
                        if (hasTargetSociety)
                        {
                            Beast beast = this.holder as Beast;
                            bool isNonHuntBeast = beast != null && !beast.config.isHuntTarget;
                            if (isNonHuntBeast)
                            {
                                _target.Society.beastAttackCount++;
                            }
                            bool isForeignFaithAttacker = this.holder.Society != _target.Society && this.holder.AttributeHandler.currentFaith != _target.Society.currentFaith;
                            if (isForeignFaithAttacker)
                            {
                                _target.Society.guardUnits.Add(this.holder);
                            }
                        }
                        // ShootArrow and ShootBullet spawn a projectile when the Shoot animation
                        // event fires and apply damage after the flight time; every other view
                        // triggers the Attack animation with the damage action attached.
                        switch ((attackBehaviorData != null) ? attackBehaviorData.view : AttackBehaviorView.Attack)
                        {
                            case AttackBehaviorView.ShootArrow:
                                {
                                    float magnitude = (this.holder.ViewPos - _target.ViewPos).magnitude;
                                    // Arrow flight time is 0.1 per unit of view distance; e.g. 20
                                    // units take 2.
                                    float duration = 0.1f * magnitude;
                                    ValueTuple<float, float> shootEventTiming = this.holder.unitLinker.unitViewHandler.TriggerAnimEvent(AnimEventType.Shoot, InvokeAction.CreateViewAction(delegate ()
                                    {
                                        ObjectPoolManager.Instance.Get<Transform>(Art_Level.I.arrowPrefab, true).OnEnable(delegate (Transform _arrow)
                                        {
                                            Vector3 startPos = this.holder.ViewPos;
                                            _arrow.position = startPos;
                                            float progress = 0f;
                                            // The tween runs with manual update and linear easing
                                            // from 0 to 1 over the flight time, and the projectile
                                            // goes back to the pool when it finishes.
                                            DOTween.To(delegate ()
                                            {
                                                return progress;
                                            }, delegate (float a)
                                            {
                                                progress = a;
                                                bool isTargetPresent = _target != null;
                                                if (isTargetPresent)
                                                {
                                                    _arrow.rotation = Quaternion.FromToRotation(Vector3.right, _target.ViewPos - _arrow.position);
                                                    // The arc adds 2 × (1 - |2p - 1|) upward, which is 0
                                                    // at both ends and peaks at 2 when progress p is
                                                    // 0.5. Position is recomputed from startPos on each
                                                    // step, so the arrow follows a moving target.
                                                    _arrow.position = Vector3.Lerp(startPos, _target.ViewPos, progress) + Vector3.up * 2f * (1f - Mathf.Abs(progress * 2f - 1f));
                                                }
                                            }, 1f, duration).SetUpdate(UpdateType.Manual).SetEase(Ease.Linear).OnComplete(delegate
                                            {
                                                ObjectPoolManager.Instance.Release<Transform>(_arrow, true);
                                            });
                                        });
                                    }), 1f);
                                    // Damage is queued at the flight time plus the first value
                                    // TriggerAnimEvent returned, as an action separate from the
                                    // projectile tween.
                                    InvokeActionControl.I.Invoke(duration + shootEventTiming.Item1, InvokeAction.CreateAttackAction(this.holder, _damageUnits, this.holder.unitLinker.GetDamage().finial));
                                    break;
                                }
                            case AttackBehaviorView.ShootBullet:
                                {
                                    float magnitude = (this.holder.ViewPos - _target.ViewPos).magnitude;
                                    // Bullets take 0.02 per unit of distance, five times faster
                                    // than arrows, and fly straight with no arc.
                                    float duration = 0.02f * magnitude;
                                    ValueTuple<float, float> shootEventTiming = this.holder.unitLinker.unitViewHandler.TriggerAnimEvent(AnimEventType.Shoot, InvokeAction.CreateViewAction(delegate ()
                                    {
                                        ObjectPoolManager.Instance.Get<Transform>(Art_Level.I.bulletPrefab, true).OnEnable(delegate (Transform _bullet)
                                        {
                                            Vector3 startPos = this.holder.ViewPos;
                                            _bullet.position = startPos;
                                            float progress = 0f;
                                            DOTween.To(delegate ()
                                            {
                                                return progress;
                                            }, delegate (float a)
                                            {
                                                progress = a;
                                                bool isTargetPresent = _target != null;
                                                if (isTargetPresent)
                                                {
                                                    _bullet.rotation = Quaternion.FromToRotation(Vector3.right, _target.ViewPos - _bullet.position);
                                                    _bullet.position = Vector3.Lerp(startPos, _target.ViewPos, progress);
                                                }
                                            }, 1f, duration).SetUpdate(UpdateType.Manual).SetEase(Ease.Linear).OnComplete(delegate
                                            {
                                                ObjectPoolManager.Instance.Release<Transform>(_bullet, true);
                                            });
                                        });
                                    }), 1f);
                                    InvokeActionControl.I.Invoke(duration + shootEventTiming.Item1, InvokeAction.CreateAttackAction(this.holder, _damageUnits, this.holder.unitLinker.GetDamage().finial));
                                    break;
                                }
                            default:
                                this.holder.unitLinker.unitViewHandler.TriggerAnimEvent(AnimEventType.Attack, InvokeAction.CreateAttackAction(this.holder, _damageUnits, this.holder.unitLinker.GetDamage().finial), 1f);
                                break;
                        }
                        break;
                    }
            }
        }
        else
        {
            // Sex matters only for genders that form a pregnancy pair. Each partner, possibly
            // both, may become pregnant if its gender is in the carrier list and it is not already
            // pregnant; TryPregnant receives the other partner. The holder's society decides
            // whether homosex carrier genders are added.
            bool isPregnancyPair = SocialBehaviorHandler.IsPregnancyPair(this.holder.Society, this.holder.Gender, _target.Gender);
            if (isPregnancyPair)
            {
                List<Config_Gender> carrierGenders = new List<Config_Gender>();
                carrierGenders.AddRange(Config_Level.I.pregnancyGenders);
                bool allowsHomosexPregnancy = this.holder.Society != null && this.holder.Society.societyLinker.homosexCounter > 0;
                if (allowsHomosexPregnancy)
                {
                    carrierGenders.AddRange(Config_Level.I.homosexPregnancyGenders);
                }
                bool canHolderCarry = carrierGenders.Contains(this.holder.Gender);
                if (canHolderCarry)
                {
                    AnimalHandler holderAnimalHandler = this.holder.unitLinker.animalHandler;
                    bool isHolderNotPregnant = !holderAnimalHandler.IsPregnancy;
                    if (isHolderNotPregnant)
                    {
                        holderAnimalHandler.TryPregnant(_target);
                    }
                }
                bool canTargetCarry = carrierGenders.Contains(_target.Gender);
                if (canTargetCarry)
                {
                    AnimalHandler targetAnimalHandler = _target.unitLinker.animalHandler;
                    bool isTargetNotPregnant = !targetAnimalHandler.IsPregnancy;
                    if (isTargetNotPregnant)
                    {
                        targetAnimalHandler.TryPregnant(this.holder);
                    }
                }
            }
        }
        // With _ignoreView only the sound, animation and effect are skipped; all the game effects
        // above have already been applied.
        bool showsView = !_ignoreView;
        if (showsView)
        {
            // Sound
            bool hasSound = _behavior.sound != null;
            if (hasSound)
            {
                SoundManager.Instance.PlaySoundEffect(_behavior.sound, false, false, 1f, false, false, false).OnEnable(delegate (SoundSource a)
                {
                    a.transform.position = this.holder.ViewPos;
                });
            }
            // Anim
            this.holder.unitLinker.unitViewHandler.TriggerAnimEvent(_behavior.animEvent, null, 1f);
            // Extra Effect
            Level.I.SpawnAnim(_behavior.animPrefab, holder.ViewCenterPos);
        }
    }

    /// <summary>
    /// Priority comes from the strongest absolute mood toward units within socialMaxDistance: 100
    /// or more is High, 75 or more is Middle, and anything lower, or no mood at all, is Low. E.g.
    /// moods of -80 and 40 in range give 80, so Middle; a mood of 120 just out of range is ignored.
    /// </summary>
    ExecutePriority IUnitBehaviorHandler.ExecutePriority
    {
        get
        {
            bool hasNoMood = this.currentMoodDict.Count <= 0;
            ExecutePriority result;
            if (hasNoMood)
            {
                result = ExecutePriority.Low;
            }
            else
            {
                float strongestMood = 0f;
                int socialMaxDistance = Config_Level.I.socialMaxDistance;
                foreach (KeyValuePair<UnitBase, float> keyValuePair in this.currentMoodDict)
                {
                    bool isInRange = (keyValuePair.Key.PivotPos - this.holder.PivotPos).CrossDistance() <= socialMaxDistance;
                    if (isInRange)
                    {
                        float absMood = Mathf.Abs(keyValuePair.Value);
                        bool isStronger = absMood > strongestMood;
                        if (isStronger)
                        {
                            strongestMood = absMood;
                        }
                    }
                }
                bool isHigh = strongestMood >= 100f;
                if (isHigh)
                {
                    result = ExecutePriority.High;
                }
                else
                {
                    bool isMiddle = strongestMood >= 75f;
                    if (isMiddle)
                    {
                        result = ExecutePriority.Middle;
                    }
                    else
                    {
                        result = ExecutePriority.Low;
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Runs three tickers. The first recomputes the top three nearby mood targets. The second moves
    /// every mood toward zero and then pushes moods toward those targets. The third decays
    /// cultivated intimacy and forgets idle relationships.
    /// </summary>
    void IUnitBehaviorHandler.Update()
    {
        Config_Level levelConfig = Config_Level.I;
        this.moodTargetUpdateTicker.Tick(levelConfig.superLongActionDuration, delegate
        {
            // Candidates are units of the listed types within the holder's social grid range,
            // excluding the holder itself.
            this.rangeUnits.Clear();
            this.rangeUnitSet.Clear();
            this.moodCandidates.Clear();
            Vector2Int pivotPos = this.holder.PivotPos;
            List<UnitBase> gridUnits = Map.I.GetGridUnits(this.holder.World, UnitBasicType.Human | UnitBasicType.Beast | UnitBasicType.Derivant | UnitBasicType.Backup_Animal_0 | UnitBasicType.Backup_Animal_1 | UnitBasicType.Backup_Animal_2, this.holder.PivotPos, this.holder.unitLinker.GetSocialGridRange());
            for (int j = 0; j < gridUnits.Count; j++)
            {
                UnitBase unitBase = gridUnits[j];
                bool isOtherUnit = unitBase != this.holder;
                if (isOtherUnit)
                {
                    this.rangeUnits.Add(unitBase);
                    this.rangeUnitSet.Add(unitBase);
                }
            }
            // Units the holder has a mood toward are added too when within GetSocialMaxDistance;
            // null keys are skipped.
            int socialMaxDistance = this.holder.unitLinker.GetSocialMaxDistance();
            foreach (KeyValuePair<UnitBase, float> keyValuePair in this.currentMoodDict)
            {
                UnitBase key = keyValuePair.Key;
                bool hasUnit = key != null;
                if (hasUnit)
                {
                    bool isOutOfRange = (key.PivotPos - pivotPos).CrossDistance() > socialMaxDistance;
                    if (!isOutOfRange)
                    {
                        // HashSet.Add returns false for a unit already collected from the grid, so
                        // each unit is listed once.
                        bool isAlreadyListed = !this.rangeUnitSet.Add(key);
                        if (!isAlreadyListed)
                        {
                            this.rangeUnits.Add(key);
                        }
                    }
                }
            }
            for (int k = 0; k < this.rangeUnits.Count; k++)
            {
                UnitBase rangeUnit = this.rangeUnits[k];
                Config_Intimacy intimacyConfig = this.GetIntimacyConfig(rangeUnit);
                // Priority is the absolute intimacy band score plus 0.5 when the holder has any
                // mood toward the unit, so strong liking and strong dislike rank alike.
                // GetIntimacyConfig here also creates records for every nearby unit that has a
                // social handler.
                float priority = Mathf.Abs((float)intimacyConfig.score);
                bool hasMood = this.currentMoodDict.ContainsKey(rangeUnit);
                if (hasMood)
                {
                    priority += 0.5f;
                }
                this.moodCandidates.Add(new ValueTuple<UnitBase, float, float>(rangeUnit, priority, intimacyConfig.moodChangeEachHour));
            }
            this.rangeMoodTargets.Clear();
            // Keeps the three highest priorities in descending order by insertion. A candidate
            // goes before the first kept entry it strictly beats, so ties stay behind earlier
            // entries. E.g. priorities 2, 3.5, 3 and 1 give [2], then [3.5, 2], then [3.5, 3, 2],
            // and 1 would land at index 3, so it is dropped.
            for (int l = 0; l < this.moodCandidates.Count; l++)
            {
                ValueTuple<UnitBase, float, float> valueTuple = this.moodCandidates[l];
                int insertIndex = this.rangeMoodTargets.Count;
                for (int m = 0; m < this.rangeMoodTargets.Count; m++)
                {
                    // This compares the candidate's priority against the priority of each kept
                    // entry, computed the same way as above.
                    bool ranksHigher = valueTuple.Item2 > Mathf.Abs((float)this.GetIntimacyConfig(this.rangeMoodTargets[m].Item1).score) + (this.currentMoodDict.ContainsKey(this.rangeMoodTargets[m].Item1) ? 0.5f : 0f);
                    if (ranksHigher)
                    {
                        insertIndex = m;
                        break;
                    }
                }
                bool fitsInTop = insertIndex < 3;
                if (fitsInTop)
                {
                    // Each kept entry stores the unit with its band's moodChangeEachHour, which
                    // the mood ticker applies.
                    this.rangeMoodTargets.Insert(insertIndex, new ValueTuple<UnitBase, float>(valueTuple.Item1, valueTuple.Item3));
                    bool exceedsMax = this.rangeMoodTargets.Count > 3;
                    if (exceedsMax)
                    {
                        this.rangeMoodTargets.RemoveAt(3);
                    }
                }
            }
        });
        this.moodUpdateTicker.Tick(levelConfig.longActionDuration, delegate
        {
            // The keys are copied first so that MoveToZero can change the dictionary while the
            // loop below runs.
            this.tempMoodList.Clear();
            foreach (KeyValuePair<UnitBase, float> keyValuePair in this.currentMoodDict)
            {
                this.tempMoodList.Add(keyValuePair.Key);
            }
            // Each tick moves every mood toward zero by moodHealValueEachHour ×
            // normalActionDuration, except moods toward units with a positive
            // stopMoodRecoverCounter.
            float moodDecay = levelConfig.moodHealValueEachHour * levelConfig.normalActionDuration;
            for (int j = 0; j < this.tempMoodList.Count; j++)
            {
                bool canRecover = this.tempMoodList[j].unitLinker.stopMoodRecoverCounter <= 0;
                if (canRecover)
                {
                    this.currentMoodDict.MoveToZero(this.tempMoodList[j], moodDecay);
                }
            }
            float moodStepDuration = levelConfig.normalActionDuration;
            // Each of the top three targets then adds moodChangeEachHour × normalActionDuration
            // within moodRange, so positive and negative bands push mood in opposite directions;
            // the same stop counter blocks this too.
            for (int k = 0; k < this.rangeMoodTargets.Count; k++)
            {
                ValueTuple<UnitBase, float> valueTuple = this.rangeMoodTargets[k];
                bool canRecover = valueTuple.Item1.unitLinker.stopMoodRecoverCounter <= 0;
                if (canRecover)
                {
                    this.currentMoodDict.Modify(valueTuple.Item1, valueTuple.Item2 * moodStepDuration, (float)ConfigTables.I.moodRange.x, (float)ConfigTables.I.moodRange.y);
                }
            }
        });
        this.forgetRelationshipTicker.Tick(levelConfig.relationshipForgetUpdateCycleHour, delegate
        {
            float hourTime = Level.I.hourTime;
            float forgetHour = levelConfig.relationshipForgetHour;
            // Each tick removes intimacyRecoverValueEachHour × relationshipForgetUpdateCycleHour
            // of cultivated intimacy.
            float intimacyDecay = levelConfig.intimacyRecoverValueEachHour * levelConfig.relationshipForgetUpdateCycleHour;
            this.removeRelationshipList.Clear();
            foreach (KeyValuePair<UnitBase, Relationship> keyValuePair in this.relationshipDict)
            {
                Relationship value = keyValuePair.Value;
                bool hasCultivateIntimacy = value.cultivateIntimacy != 0;
                if (hasCultivateIntimacy)
                {
                    // Casting to int truncates toward zero, so each step may remove slightly more
                    // than intimacyDecay.
                    value.cultivateIntimacy = (int)Mathf.MoveTowards((float)value.cultivateIntimacy, 0f, intimacyDecay);
                }
                else
                {
                    // A record is forgotten only when its cultivated intimacy is 0, it has no
                    // parent, couple or child role, and more than relationshipForgetHour has
                    // passed since modifyLevelHour.
                    bool hasNoSpecialRole = value.SpecialRelationship == SpecialRelationship.None;
                    if (hasNoSpecialRole)
                    {
                        bool isForgotten = hourTime - value.modifyLevelHour > forgetHour;
                        if (isForgotten)
                        {
                            this.removeRelationshipList.Add(keyValuePair.Key);
                        }
                    }
                }
            }
            // Removal waits until after the loop, because removing from a Dictionary while
            // enumerating it throws.
            for (int j = 0; j < this.removeRelationshipList.Count; j++)
            {
                this.relationshipDict.Remove(this.removeRelationshipList[j]);
            }
        });
    }

    /// <summary>
    /// Makes this unit drop its feelings about _target. It clears the chosen target if that target
    /// is _target, calls MoveToZero with 100 on the mood, and removes _target from the top mood
    /// targets. The index steps back after each removal so the next entry is not skipped.
    /// </summary>
    public void RemoveMoodToUnit(UnitBase _target)
    {
        bool isSocialTarget = this.socialTarget == _target;
        if (isSocialTarget)
        {
            this.socialTarget = null;
            this.socialBehavior = null;
        }
        this.currentMoodDict.MoveToZero(_target, 100f);
        for (int i = 0; i < this.rangeMoodTargets.Count; i++)
        {
            bool isTargetEntry = this.rangeMoodTargets[i].Item1 == _target;
            if (isTargetEntry)
            {
                this.rangeMoodTargets.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Runs when the holder is dying or dead. Every unit the holder has a mood toward, every unit
    /// in its top targets and every unit within socialMaxDistance on the main world is told to drop
    /// its mood toward the holder. Then the holder's own mood state is emptied.
    /// </summary>
    public void ClearMoods()
    {
        this.socialTarget = null;
        this.socialBehavior = null;
        foreach (UnitBase unitBase in this.currentMoodDict.Keys.ToArray<UnitBase>())
        {
            SocialBehaviorHandler socialBehaviorHandler = unitBase.unitLinker.socialBehaviorHandler;
            if (socialBehaviorHandler != null)
            {
                socialBehaviorHandler.RemoveMoodToUnit(this.holder);
            }
        }
        foreach (ValueTuple<UnitBase, float> valueTuple in this.rangeMoodTargets)
        {
            SocialBehaviorHandler moodTargetHandler = valueTuple.Item1.unitLinker.socialBehaviorHandler;
            if (moodTargetHandler != null)
            {
                moodTargetHandler.RemoveMoodToUnit(this.holder);
            }
        }
        foreach (UnitBase nearbyUnit in Map.I.GetCrossRangeUnits(Config_Level.I.mainWorld, this.holder.PivotPos, (float)Config_Level.I.socialMaxDistance))
        {
            SocialBehaviorHandler nearbyHandler = nearbyUnit.unitLinker.socialBehaviorHandler;
            if (nearbyHandler != null)
            {
                nearbyHandler.RemoveMoodToUnit(this.holder);
            }
        }
        this.currentMoodDict.Clear();
        this.rangeMoodTargets.Clear();
    }

    /// <summary>
    /// Chooses the next action from the holder's moods toward units within social max distance,
    /// strongest absolute mood first. For each living unit the holder can reach, it decides to flee
    /// if hunger, mood and health all cross the escape thresholds. Otherwise it takes the first
    /// passing moody behavior among up to five tried. The first unit that yields either result ends
    /// the search.
    /// </summary>
    public void RefreshSocialTarget()
    {
        IReadable currentReadable = PlayerControl.I.CurrentReadable;
        this.socialMoodTargets.Clear();
        bool hasNoMood = this.currentMoodDict.Count == 0;
        if (!hasNoMood)
        {
            int socialMaxDistance = this.holder.unitLinker.GetSocialMaxDistance();
            Vector2Int pivotPos = this.holder.PivotPos;
            MoveBehaviorHandler moveBehaviorHandler = this.holder.unitLinker.moveBehaviorHandler;
            foreach (KeyValuePair<UnitBase, float> keyValuePair in this.currentMoodDict)
            {
                bool isInRange = (keyValuePair.Key.PivotPos - pivotPos).CrossDistance() <= socialMaxDistance;
                if (isInRange)
                {
                    this.socialMoodTargets.Add(keyValuePair);
                }
            }
            bool hasSeveralTargets = this.socialMoodTargets.Count > 1;
            if (hasSeveralTargets)
            {
                // SOCIAL_MOOD_SORTER orders by absolute mood, largest first; e.g. -90, 50 and 70
                // become -90, 70, 50.
                this.socialMoodTargets.Sort(SocialBehaviorHandler.SOCIAL_MOOD_SORTER);
            }
            for (int i = 0; i < this.socialMoodTargets.Count; i++)
            {
                KeyValuePair<UnitBase, float> moodTarget = this.socialMoodTargets[i];
                UnitBase key = moodTarget.Key;
                int moodValue = (int)moodTarget.Value;
                bool isAlive = key.LifeStatus == LifeStatus.Alive;
                if (isAlive)
                {
                    bool cannotReach = moveBehaviorHandler.CanNotMoveToTarget(key);
                    if (!cannotReach)
                    {
                        // Escape needs all three conditions: hunger band at least hungryBigger,
                        // mood band at least moodBigger, and health band at most healthLess, each
                        // loosened by escapeBehaviorCorrectScore. E.g. with hungryBigger 3 and a
                        // correction of 1, a hunger score of 2 is enough.
                        bool shouldEscape = this.holder.AttributeHandler.HungryConfig.score >= this.holder.unitLinker.EscapeData.hungryBigger.score - this.holder.unitLinker.escapeBehaviorCorrectScore && ConfigTables.I.GetMood(moodValue).score >= this.holder.unitLinker.EscapeData.moodBigger.score - this.holder.unitLinker.escapeBehaviorCorrectScore && this.holder.AttributeHandler.HealthConfig.score <= this.holder.unitLinker.EscapeData.healthLess.score + this.holder.unitLinker.escapeBehaviorCorrectScore;
                        if (shouldEscape)
                        {
                            // While escaping, socialBehavior is null and Execute runs EscapeFrom
                            // instead of a behavior.
                            this.isEscapeFromTarget = true;
                            this.socialTarget = key;
                            this.socialBehavior = null;
                            break;
                        }
                        Config_SocialBehavior randomMoodyPassSocialBehavior = this.GetRandomMoodyPassSocialBehavior(key, 5);
                        bool hasBehavior = randomMoodyPassSocialBehavior != null;
                        if (hasBehavior)
                        {
                            this.socialBehavior = randomMoodyPassSocialBehavior;
                            this.socialTarget = key;
                            this.isEscapeFromTarget = false;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// On each call it skips once after BeSocialed, drops a target that is no longer Alive, and
    /// refreshes the target on the shared ticker at an interval chosen by state. Then it flees from
    /// or pursues the chosen target. Fail means there is nothing to do on this call.
    /// </summary>
    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        bool isWaitingAFrame = this.isWaitAFrameForSocial;
        if (isWaitingAFrame)
        {
            this.isWaitAFrameForSocial = false;
            return ExecuteStatus.Succuss;
        }
        bool hasTarget = this.socialTarget != null;
        if (hasTarget)
        {
            bool isTargetNotAlive = this.socialTarget.LifeStatus != LifeStatus.Alive;
            if (isTargetNotAlive)
            {
                this.socialTarget = null;
                this.socialBehavior = null;
                this.isEscapeFromTarget = false;
            }
            else
            {
                // With a live target the refresh uses the longest interval. Without one it uses
                // the short interval after a mood change and the long one otherwise. All three
                // cases share socialTargetUpdateTicker.
                this.socialTargetUpdateTicker.Tick(Config_Level.I.superLongActionDuration, delegate ()
                {
                    this.RefreshSocialTarget();
                });
            }
        }
        bool hasNoTarget = this.socialTarget == null;
        if (hasNoTarget)
        {
            bool hasMoodChanged = this.isMoodChange;
            if (hasMoodChanged)
            {
                this.socialTargetUpdateTicker.Tick(Config_Level.I.shortActionDuration, delegate ()
                {
                    this.RefreshSocialTarget();
                    this.isMoodChange = false;
                });
            }
            else
            {
                this.socialTargetUpdateTicker.Tick(Config_Level.I.longActionDuration, delegate ()
                {
                    this.RefreshSocialTarget();
                });
            }
        }
        bool hasTargetAfterRefresh = this.socialTarget != null;
        ExecuteStatus result;
        if (hasTargetAfterRefresh)
        {
            bool isEscaping = this.isEscapeFromTarget;
            if (isEscaping)
            {
                // Fleeing ends, and the target is cleared, once the holder is at least the
                // target's social max distance away or the move fails.
                result = this.EscapeFrom(this.socialTarget, this.socialTarget.unitLinker.GetSocialMaxDistance(), delegate ()
                {
                    this.socialTarget = null;
                }, delegate ()
                {
                    this.socialTarget = null;
                });
            }
            else
            {
                bool hasBehavior = this.socialBehavior != null;
                if (hasBehavior)
                {
                    // After a completed behavior the target is kept only if the same behavior
                    // still passes the moody check, so a unit can repeat it on the same target; a
                    // failure clears the target.
                    result = this.TryHandleSocial(this.socialTarget, this.socialBehavior, delegate ()
                    {
                        bool shouldDropTarget = this.socialTarget == null || !this.IsMoodyBehaviorPass(this.socialTarget, this.socialBehavior);
                        if (shouldDropTarget)
                        {
                            this.socialTarget = null;
                        }
                    }, delegate ()
                    {
                        this.socialTarget = null;
                    });
                }
                else
                {
                    // A target that is not being fled from but has no behavior returns Fail.
                    result = ExecuteStatus.Fail;
                }
            }
        }
        else
        {
            result = ExecuteStatus.Fail;
        }
        return result;
    }

    /// <summary>
    /// Clears both the perform-delay ticker and the give-up ticker that HandleSocial uses.
    /// </summary>
    public void ResetSocialTicker()
    {
        this.socialTicker.Clear();
        this.socialFailTicker.Clear();
    }

    /// <summary>
    /// A society is hostile when it sees the holder's society in an intimacy band with negative
    /// moodChangeEachHour, or when the holder is on a WarAttack task whose commander targets that
    /// society. A null society is never hostile.
    /// </summary>
    public bool IsHostileBySociety(Society _society)
    {
        bool flag = _society == null;
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            WarBehaviorHandler warBehaviorHandler = this.holder.unitLinker.warBehaviorHandler;
            result = ((this.holder.Society != null && _society.GetIntimacyConfigToSociety(this.holder.Society).moodChangeEachHour < 0f) || (warBehaviorHandler != null && warBehaviorHandler.Task == WarTask.WarAttack && warBehaviorHandler.CommanderTargetSociety == _society));
        }
        return result;
    }

    /// <summary>
    /// Wraps HandleSocial for one behavior so the general overload can redirect the holder before
    /// the behavior runs.
    /// </summary>
    public ExecuteStatus TryHandleSocial(UnitBase _target, Config_SocialBehavior _behavior, Action _onComplete, Action _onFailed)
    {
        return this.TryHandleSocial(_target, (Action a, Action b) => this.HandleSocial(_target, _behavior, a, b), _onComplete, _onFailed);
    }

    /// <summary>
    /// Decides what to approach. A target inside a container other than the holder's is replaced by
    /// the container, which is attacked if its society is hostile during war and entered otherwise.
    /// A remembered wall building for this target is attacked while it is alive. A current path to
    /// the target through a finished hostile wall door turns the attack onto that door. Only a
    /// target that was not redirected runs _socialAction.
    /// </summary>
    public ExecuteStatus TryHandleSocial(UnitBase _target, Func<Action, Action, ExecuteStatus> _socialAction, Action _onComplete, Action _onFailed)
    {
        UnitBase unitBase = _target;
        bool shouldAttack = false;
        bool isInOtherContainer = unitBase != null && unitBase.unitLinker.Container != null && this.holder.unitLinker.Container != unitBase.unitLinker.Container;
        if (isInOtherContainer)
        {
            shouldAttack = (this.IsHostileBySociety(unitBase.unitLinker.Container.Society) && this.holder.unitLinker.warBehaviorHandler.Task != WarTask.None);
            unitBase = unitBase.unitLinker.Container;
        }
        // The two beforeWall fields keep the wall attack going on later calls even after the path
        // changes, until the wall is no longer Alive.
        bool keepsWallAttack = this.beforeWallSocialTarget == unitBase && this.beforeWallAttackBuilding != null && this.beforeWallAttackBuilding.LifeStatus == LifeStatus.Alive;
        if (keepsWallAttack)
        {
            unitBase = this.beforeWallAttackBuilding;
            shouldAttack = true;
        }
        List<Vector2Int> path = this.holder.unitLinker.moveBehaviorHandler.path;
        // The door check only looks at the path the move handler already holds toward this same
        // unit.
        bool isPathToUnit = path != null && this.holder.unitLinker.moveBehaviorHandler.pathTarget == unitBase;
        if (isPathToUnit)
        {
            // The first hostile door on the path is used; if that door is itself the target,
            // nothing is redirected.
            foreach (Vector2Int vector2Int in path)
            {
                MapPoint mapPoint = Map.I.GetMapPoint(Vector2Int.RoundToInt(vector2Int));
                bool isHostileWallDoor = mapPoint.IsBuildingInside && mapPoint.Building.config.IsWallDoor && mapPoint.Building.IsBuildCompleteOrUpgradeFromBase && this.IsHostileBySociety(mapPoint.Building.SocietyOwner) && this.holder.unitLinker.warBehaviorHandler.Task != WarTask.None;
                if (isHostileWallDoor)
                {
                    bool isDoorTheTarget = mapPoint.Building == unitBase;
                    if (isDoorTheTarget)
                    {
                        break;
                    }
                    this.beforeWallSocialTarget = unitBase;
                    this.beforeWallAttackBuilding = mapPoint.Building;
                    shouldAttack = true;
                    unitBase = mapPoint.Building;
                    break;
                }
            }
        }
        bool isRedirected = _target != unitBase;
        ExecuteStatus result;
        if (isRedirected)
        {
            bool shouldEnter = !shouldAttack;
            if (shouldEnter)
            {
                Building building = unitBase as Building;
                if (building != null)
                {
                    // To enter, the holder walks to the building's door and enters on arrival.
                    // Running is returned both while walking and on the call that enters, and Fail
                    // only if the move fails. A redirect to anything other than a building returns
                    // Fail.
                    ExecuteStatus moveStatus = this.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(building.DoorPos), Vector2Int.zero);
                    if (moveStatus == ExecuteStatus.Succuss)
                    {
                        unitBase.unitLinker.unitContainerHandler.Enter(this.holder);
                    }
                    else
                    {
                        bool isMoveFailed = moveStatus == ExecuteStatus.Fail;
                        if (isMoveFailed)
                        {
                            return ExecuteStatus.Fail;
                        }
                    }
                    result = ExecuteStatus.Running;
                }
                else
                {
                    result = ExecuteStatus.Fail;
                }
            }
            else
            {
                // A redirected attack uses the level's attackBehavior with the caller's callbacks.
                result = this.HandleSocial(unitBase, Config_Level.I.attackBehavior, _onComplete, _onFailed);
            }
        }
        else
        {
            result = _socialAction(_onComplete, _onFailed);
        }
        return result;
    }

    /// <summary>
    /// Moves the holder to the target and performs the behavior after a short delay, or gives up
    /// after a set time. Within normalActionDuration after the last behavior it returns Running
    /// without moving. E.g. last at hour 10, duration 0.5, now 10.3 gives Running;
    /// lastSocialHourTime starts at float.MinValue, so the first behavior is never blocked.
    /// </summary>
    public ExecuteStatus HandleSocial(UnitBase _target, Config_SocialBehavior _behavior, Action _onComplete, Action _onFailed)
    {
        bool isGlobalCoolDown = this.lastSocialHourTime + Config_Level.I.normalActionDuration > Level.I.hourTime;
        ExecuteStatus result;
        if (isGlobalCoolDown)
        {
            result = ExecuteStatus.Running;
        }
        else
        {
            // For a behavior that asks for intimacy at or above a level, a nearby target that is
            // not busy is told to wait one Execute and to face the holder.
            bool makesTargetWait = _behavior.requestIntimacyCompareType == CompareType.GEqual && (this.holder.PivotPos - _target.PivotPos).CrossDistance() < Config_Level.I.socialWaitDistance && !_target.unitLinker.IsBusy;
            if (makesTargetWait)
            {
                _target.unitLinker.BeSocialed(this.holder);
            }
            this.holder.unitLinker.unitViewHandler.FaceTo(_target.ViewPos);
            int num = 0;
            bool isAttack = _behavior.specialFunc == SocialBehaviorSpecialFunc.Attack;
            if (isAttack)
            {
                AttackBehaviorData attackBehaviorData = this.holder.unitLinker.AttackBehaviorData;
                // Attacks use the modified attack distance; other behaviors use 0, and the value
                // is passed to MoveTo as Vector2Int.one times that number.
                num = this.holder.unitLinker.attackRange.Modify((attackBehaviorData != null) ? attackBehaviorData.attackDistance : 0);
            }
            ExecuteStatus executeStatus = this.holder.unitLinker.moveBehaviorHandler.MoveTo(_target, Vector2Int.one * num);
            ExecuteStatus socialStatus;
            if (executeStatus == ExecuteStatus.Succuss)
            {
                // Once the holder is in place, a two-way behavior waits while the target is busy;
                // Running is returned either way.
                bool canPerform = !_behavior.isTwoWay || !_target.unitLinker.IsBusy;
                if (canPerform)
                {
                    // TickOnce delays the performance by shortActionDuration. Afterwards the hour
                    // is recorded, both tickers are reset and _onComplete runs.
                    this.socialTicker.TickOnce(Config_Level.I.shortActionDuration, delegate ()
                    {
                        this.Social(_target, _behavior, false);
                        this.lastSocialHourTime = Level.I.hourTime;
                        this.ResetSocialTicker();
                        Action onComplete = _onComplete;
                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    });
                }
                socialStatus = ExecuteStatus.Running;
            }
            else
            {
                bool isMoving = executeStatus == ExecuteStatus.Running;
                if (isMoving)
                {
                    // While the holder is still moving, the give-up ticker fires after
                    // socialTryMaxHourDuration, resetting both tickers and calling _onFailed, and
                    // Running is still returned.
                    this.socialFailTicker.TickOnce(Config_Level.I.socialTryMaxHourDuration, delegate ()
                    {
                        this.ResetSocialTicker();
                        Action onFailed = _onFailed;
                        if (onFailed != null)
                        {
                            onFailed();
                        }
                    });
                    socialStatus = ExecuteStatus.Running;
                }
                else
                {
                    // A failed move resets the tickers and calls _onFailed at once; any other
                    // status returns Fail without a callback.
                    bool isMoveFailed = executeStatus == ExecuteStatus.Fail;
                    if (isMoveFailed)
                    {
                        this.ResetSocialTicker();
                        Action onFailed = _onFailed;
                        if (onFailed != null)
                        {
                            onFailed();
                        }
                        socialStatus = ExecuteStatus.Fail;
                    }
                    else
                    {
                        socialStatus = ExecuteStatus.Fail;
                    }
                }
            }
            result = socialStatus;
        }
        return result;
    }

    /// <summary>
    /// Picks a point away from _target and walks there, succeeding once the cross distance reaches
    /// _distance. The direction points from the target to the holder, or is random when both share
    /// a cell. It is then turned by a random angle within ±30 degrees. The step length is max(3,
    /// hour speed × cycle hour + 1); e.g. speed 2 and cycle 1.5 give 4.
    /// </summary>
    public ExecuteStatus EscapeFrom(UnitBase _target, int _distance, Action _onComplete, Action _onFailed)
    {
        Vector2 vector = (Vector2)(this.holder.PivotPos - _target.PivotPos);
        bool isSameCell = vector == Vector2.zero;
        if (isSameCell)
        {
            vector = (Vector2)((Quaternion.Euler(0f, 0f, RandomExtend.Range(Level.I.levelRandom, 0f, 360f)) * Vector3.right));
        }
        vector = (Vector2)((Quaternion.Euler(0f, 0f, RandomExtend.Range(Level.I.levelRandom, -30f, 30f)) * vector));
        float num = Mathf.Max(3f, this.holder.unitLinker.GetHourSpeed() * this.holder.unitLinker.GetCycleHour() + 1f);
        Vector2Int vector2Int = this.holder.PivotPos + Vector2Int.RoundToInt(vector * num);
        // The destination is clamped to the map's cell bounds, so near an edge the step can be
        // shorter than planned.
        vector2Int.Clamp(Vector2Int.zero, new Vector2Int(Map.I.mapWidth - 1, Map.I.mapHeight - 1));
        ExecuteStatus executeStatus = this.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(vector2Int), Vector2Int.zero);
        ExecuteStatus result;
        if (executeStatus == ExecuteStatus.Running)
        {
            // The distance is measured between CenterPos values, not between the pivots used to
            // choose the direction.
            bool isFarEnough = (this.holder.CenterPos - _target.CenterPos).CrossDistance() >= _distance;
            if (isFarEnough)
            {
                if (_onComplete != null)
                {
                    _onComplete();
                }
                result = ExecuteStatus.Succuss;
            }
            else
            {
                result = ExecuteStatus.Running;
            }
        }
        else
        {
            // Any MoveTo result other than Running or Fail returns Fail without calling either
            // callback.
            bool isMoveFailed = executeStatus == ExecuteStatus.Fail;
            if (isMoveFailed)
            {
                if (_onFailed != null)
                {
                    _onFailed();
                }
                result = ExecuteStatus.Fail;
            }
            else
            {
                result = ExecuteStatus.Fail;
            }
        }
        return result;
    }

    /// <summary>
    /// Intimacy toward a unit with no social handler is 0 and leaves no record; otherwise a record
    /// is created if needed.
    /// </summary>
    public int GetIntimacy(UnitBase _target)
    {
        bool flag = _target.unitLinker.socialBehaviorHandler == null;
        int result;
        if (flag)
        {
            result = 0;
        }
        else
        {
            result = this.GetOrCreateRelationship(_target).GetIntimacy();
        }
        return result;
    }

    /// <summary>
    /// Units are saved as IDs, with 0 for none, and configs through their Serialize strings. Mood
    /// and range entries with a null unit, and history entries with a null target, are left out.
    /// </summary>
    public SocialBehaviorHandler.Data Serialize()
    {
        return new SocialBehaviorHandler.Data
        {
            relationshipDict = (from a in this.relationshipDict
                                select new SerializableKeyValue<int, Relationship.Data>(a.Key.ID, a.Value.Serialize())).ToList(),
            parentRelationships = (from a in this.parentRelationships
                                   select a.target.ID).ToList(),
            coupleRelationships = (from a in this.coupleRelationships
                                   select a.target.ID).ToList(),
            childRelationships = (from a in this.childRelationships
                                  select a.target.ID).ToList(),
            isWaitAFrameForSocial = this.isWaitAFrameForSocial,
            currentMoodDict = (from a in this.currentMoodDict
                               where a.Key != null
                               select new SerializableKeyValue<int, float>(a.Key.ID, a.Value)).ToList(),
            rangeMoodTargets = (from a in this.rangeMoodTargets
                                where a.Item1 != null
                                select new SerializableKeyValue<int, float>(a.Item1.ID, a.Item2)).ToList(),
            moodTargetUpdateTicker = this.moodTargetUpdateTicker,
            moodUpdateTicker = this.moodUpdateTicker,
            forgetRelationshipTicker = this.forgetRelationshipTicker,
            socialTargetUpdateTicker = this.socialTargetUpdateTicker,
            socialTicker = this.socialTicker,
            socialFailTicker = this.socialFailTicker,
            socialTarget = ((this.socialTarget != null) ? this.socialTarget.ID : 0),
            socialBehavior = this.socialBehavior?.Serialize(),
            socialHistories = (from a in this.socialHistories
                               where a.Item2 != null
                               select new SerializableData<string, int, float>(a.Item1?.Serialize(), a.Item2.ID, a.Item3)).ToList(),
            behaviors_target = (from a in this.behaviors_target
                                select new SerializableData<string, int>(a.Key?.Serialize(), a.Value)).ToList(),
            dailySocialBehaviorIndex = this.dailySocialBehaviorIndex,
            moodySocialBehaviorIndex = this.moodySocialBehaviorIndex,
            lastSocialHourTime = this.lastSocialHourTime,
            isMoodChange = this.isMoodChange,
            beforeWallSocialTarget = ((this.beforeWallSocialTarget != null) ? this.beforeWallSocialTarget.ID : 0),
            beforeWallAttackBuilding = ((this.beforeWallAttackBuilding != null) ? this.beforeWallAttackBuilding.ID : 0)
        };
    }

    /// <summary>
    /// Rebuilds state from saved IDs, so every referenced unit must already be resolvable through
    /// UnitControl. Each ID in the parent, couple and child lists must also be in relationshipDict,
    /// or the indexer throws KeyNotFoundException. ToDictionary throws if two saved entries resolve
    /// to the same unit. The behavior lists are rebuilt separately by OnAfterDeserialize.
    /// </summary>
    public void Deserialize(SocialBehaviorHandler.Data data)
    {
        this.relationshipDict = data.relationshipDict.ToDictionary((SerializableKeyValue<int, Relationship.Data> a) => UnitControl.I.IdToUnit(a.key), delegate (SerializableKeyValue<int, Relationship.Data> a)
        {
            Relationship relationship = new Relationship
            {
                owner = this
            };
            relationship.Deserialize(a.value);
            return relationship;
        });
        // The role lists point at the same Relationship objects as relationshipDict, as
        // AddSpecialRelationship sets them up.
        this.parentRelationships = (from a in data.parentRelationships
                                    select this.relationshipDict[UnitControl.I.IdToUnit(a)]).ToList<Relationship>();
        this.coupleRelationships = (from a in data.coupleRelationships
                                    select this.relationshipDict[UnitControl.I.IdToUnit(a)]).ToList<Relationship>();
        this.childRelationships = (from a in data.childRelationships
                                   select this.relationshipDict[UnitControl.I.IdToUnit(a)]).ToList<Relationship>();
        this.isWaitAFrameForSocial = data.isWaitAFrameForSocial;
        this.currentMoodDict = data.currentMoodDict.ToDictionary((SerializableKeyValue<int, float> a) => UnitControl.I.IdToUnit(a.key), (SerializableKeyValue<int, float> a) => a.value);
        this.rangeMoodTargets = (from a in data.rangeMoodTargets
                                 select new ValueTuple<UnitBase, float>(UnitControl.I.IdToUnit(a.key), a.value)).ToList<ValueTuple<UnitBase, float>>();
        this.moodTargetUpdateTicker = data.moodTargetUpdateTicker;
        this.moodUpdateTicker = data.moodUpdateTicker;
        this.forgetRelationshipTicker = data.forgetRelationshipTicker;
        this.socialTargetUpdateTicker = data.socialTargetUpdateTicker;
        this.socialTicker = data.socialTicker;
        this.socialTarget = UnitControl.I.IdToUnit(data.socialTarget);
        this.socialBehavior = ConfigExtend.Deserialize<Config_SocialBehavior>(data.socialBehavior);
        this.socialHistories = (from a in data.socialHistories
                                select new ValueTuple<Config_SocialBehavior, UnitBase, float>(ConfigExtend.Deserialize<Config_SocialBehavior>(a.value1), UnitControl.I.IdToUnit(a.value2), a.value3)).ToList<ValueTuple<Config_SocialBehavior, UnitBase, float>>();
        this.behaviors_target = data.behaviors_target.ToDictionary((SerializableData<string, int> a) => ConfigExtend.Deserialize<Config_SocialBehavior>(a.value1), (SerializableData<string, int> a) => a.value2);
        this.dailySocialBehaviorIndex = data.dailySocialBehaviorIndex;
        this.moodySocialBehaviorIndex = data.moodySocialBehaviorIndex;
        this.lastSocialHourTime = data.lastSocialHourTime;
        this.isMoodChange = data.isMoodChange;
        this.beforeWallSocialTarget = UnitControl.I.IdToUnit(data.beforeWallSocialTarget);
        this.beforeWallAttackBuilding = (UnitControl.I.IdToUnit(data.beforeWallAttackBuilding) as Building);
    }

    /// <summary>
    /// The unit this handler belongs to; every "self" side of the checks above is this unit.
    /// </summary>
    public UnitBase holder;

    /// <summary>
    /// Set by BeSocialed and used up by the next Execute, which returns Succuss without acting.
    /// </summary>
    public bool isWaitAFrameForSocial;

    /// <summary>
    /// Sets how often Update recomputes the top mood targets.
    /// </summary>
    public Ticker moodTargetUpdateTicker;

    /// <summary>
    /// Sets how often moods move toward zero and toward the top targets.
    /// </summary>
    public Ticker moodUpdateTicker;

    /// <summary>
    /// Sets how often cultivated intimacy decays and idle relationships are forgotten.
    /// </summary>
    public Ticker forgetRelationshipTicker;

    /// <summary>
    /// Shared by all three refresh intervals in Execute.
    /// </summary>
    public Ticker socialTargetUpdateTicker;

    /// <summary>
    /// Delays a behavior once the holder is in place.
    /// </summary>
    public Ticker socialTicker;

    /// <summary>
    /// Gives up on a target the holder has not reached within socialTryMaxHourDuration.
    /// </summary>
    public Ticker socialFailTicker;

    /// <summary>
    /// The unit currently chosen to act on or flee from; null when there is none.
    /// </summary>
    public UnitBase socialTarget;

    /// <summary>
    /// The behavior to perform on socialTarget; null while fleeing.
    /// </summary>
    public Config_SocialBehavior socialBehavior;

    public bool isEscapeFromTarget;

    /// <summary>
    /// One record per unit known to the holder, keyed by that unit, holding intimacy and role
    /// flags. Lookups create entries and the forget ticker removes them.
    /// </summary>
    public Dictionary<UnitBase, Relationship> relationshipDict = new Dictionary<UnitBase, Relationship>();

    /// <summary>
    /// The parent, couple and child lists hold the same objects stored in relationshipDict.
    /// </summary>
    public List<Relationship> parentRelationships = new List<Relationship>();

    public List<Relationship> coupleRelationships = new List<Relationship>();

    public List<Relationship> childRelationships = new List<Relationship>();

    /// <summary>
    /// Mood toward each unit, bounded by moodRange when changed through Modify. Its absolute value
    /// drives priority, target choice and escape.
    /// </summary>
    public Dictionary<UnitBase, float> currentMoodDict = new Dictionary<UnitBase, float>();

    /// <summary>
    /// Up to three (unit, moodChangeEachHour) pairs, highest priority first, rebuilt by the
    /// mood-target ticker.
    /// </summary>
    public List<ValueTuple<UnitBase, float>> rangeMoodTargets = new List<ValueTuple<UnitBase, float>>();

    /// <summary>
    /// Equals the literal 10 that caps socialHistories in EffectSocialRelationship.
    /// </summary>
    public const int MAX_SOCIAL_RECORD_COUNT = 10;

    /// <summary>
    /// The behavior, target and hour of each performance, oldest first; used for per-target
    /// cooldowns.
    /// </summary>
    public List<ValueTuple<Config_SocialBehavior, UnitBase, float>> socialHistories = new List<ValueTuple<Config_SocialBehavior, UnitBase, float>>(10);

    /// <summary>
    /// How many times the holder has performed each behavior toward all targets; drives the repeat
    /// discount on intimacy.
    /// </summary>
    public Dictionary<Config_SocialBehavior, int> behaviors_target = new Dictionary<Config_SocialBehavior, int>();

    /// <summary>
    /// The round-robin indexes point into these lists and keep their place across calls and saves.
    /// </summary>
    public List<Config_SocialBehavior> dailySocialBehaviors;

    public int dailySocialBehaviorIndex;

    public List<Config_SocialBehavior> moodySocialBehaviors;

    public int moodySocialBehaviorIndex;

    /// <summary>
    /// Config entries whose source selector matches the holder, filled by GetDatas.
    /// </summary>
    public List<SpeciesIntimacyData> speciesIntimacyDatas = new List<SpeciesIntimacyData>();

    private readonly List<Config_SocialBehavior> m_dailyPassSocialCandidates = new List<Config_SocialBehavior>();

    /// <summary>
    /// Hour of the last performed behavior; float.MinValue means none yet.
    /// </summary>
    public float lastSocialHourTime = float.MinValue;

    /// <summary>
    /// Set when a mood changes without an immediate refresh; cleared after the next short-interval
    /// refresh.
    /// </summary>
    public bool isMoodChange;

    /// <summary>
    /// Scratch buffer the mood-target ticker clears and refills on each run.
    /// </summary>
    public List<UnitBase> rangeUnits = new List<UnitBase>(32);

    public HashSet<UnitBase> rangeUnitSet = new HashSet<UnitBase>(32);

    public List<ValueTuple<UnitBase, float, float>> moodCandidates = new List<ValueTuple<UnitBase, float, float>>(16);

    /// <summary>
    /// Scratch list of the relationships forgotten in one tick.
    /// </summary>
    public List<UnitBase> removeRelationshipList = new List<UnitBase>(8);

    /// <summary>
    /// Equals the literal 3 that bounds rangeMoodTargets.
    /// </summary>
    private const int MAX_MOOD_COUNT = 3;

    /// <summary>
    /// Snapshot of mood keys taken for the decay loop.
    /// </summary>
    public List<UnitBase> tempMoodList = new List<UnitBase>(16);

    /// <summary>
    /// Scratch list of in-range moods for RefreshSocialTarget.
    /// </summary>
    public readonly List<KeyValuePair<UnitBase, float>> socialMoodTargets = new List<KeyValuePair<UnitBase, float>>(16);

    /// <summary>
    /// Compares b with a, which sorts by absolute mood in descending order.
    /// </summary>
    public static readonly Comparison<KeyValuePair<UnitBase, float>> SOCIAL_MOOD_SORTER = (KeyValuePair<UnitBase, float> a, KeyValuePair<UnitBase, float> b) => Mathf.Abs(b.Value).CompareTo(Mathf.Abs(a.Value));

    /// <summary>
    /// The target whose path was blocked by a hostile wall; together with beforeWallAttackBuilding
    /// it keeps TryHandleSocial attacking that wall.
    /// </summary>
    public UnitBase beforeWallSocialTarget;

    public Building beforeWallAttackBuilding;

    /// <summary>
    /// Save form of the handler for protobuf-net, with units as IDs (0 for none) and configs as
    /// strings. The ProtoMember numbers identify fields in saved data, so changing or reusing a
    /// number breaks loading of existing saves.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// protobuf-net creates the object through this parameterless constructor before filling
        /// its members.
        /// </summary>
        public Data()
        {
        }

        /// <summary>
        /// Pairs of unit ID and relationship data.
        /// </summary>
        [ProtoMember(1)]
        public List<SerializableKeyValue<int, Relationship.Data>> relationshipDict = new List<SerializableKeyValue<int, Relationship.Data>>();

        /// <summary>
        /// Target IDs; each must also appear in relationshipDict for Deserialize to succeed.
        /// </summary>
        [ProtoMember(2)]
        public List<int> parentRelationships = new List<int>();

        [ProtoMember(3)]
        public List<int> coupleRelationships = new List<int>();

        [ProtoMember(4)]
        public List<int> childRelationships = new List<int>();

        [ProtoMember(5)]
        public bool isWaitAFrameForSocial;

        [ProtoMember(6)]
        public List<SerializableKeyValue<int, float>> currentMoodDict = new List<SerializableKeyValue<int, float>>();

        [ProtoMember(7)]
        public List<SerializableKeyValue<int, float>> rangeMoodTargets = new List<SerializableKeyValue<int, float>>();

        [ProtoMember(8)]
        public Ticker moodTargetUpdateTicker;

        [ProtoMember(9)]
        public Ticker moodUpdateTicker;

        [ProtoMember(10)]
        public Ticker forgetRelationshipTicker;

        [ProtoMember(11)]
        public Ticker socialTargetUpdateTicker;

        [ProtoMember(12)]
        public Ticker socialTicker;

        [ProtoMember(13)]
        public Ticker socialFailTicker;

        /// <summary>
        /// 0 means no target.
        /// </summary>
        [ProtoMember(14)]
        public int socialTarget;

        /// <summary>
        /// Null when no behavior was chosen.
        /// </summary>
        [ProtoMember(15)]
        public string socialBehavior;

        /// <summary>
        /// Behavior string, target ID and hour, oldest first.
        /// </summary>
        [ProtoMember(16)]
        public List<SerializableData<string, int, float>> socialHistories = new List<SerializableData<string, int, float>>();

        [ProtoMember(17)]
        public List<SerializableData<string, int>> behaviors_target = new List<SerializableData<string, int>>();

        [ProtoMember(18)]
        public int dailySocialBehaviorIndex;

        [ProtoMember(19)]
        public int moodySocialBehaviorIndex;

        [ProtoMember(20)]
        public float lastSocialHourTime;

        [ProtoMember(21)]
        public bool isMoodChange;

        /// <summary>
        /// Unit IDs, with 0 meaning none.
        /// </summary>
        [ProtoMember(22)]
        public int beforeWallSocialTarget;

        [ProtoMember(23)]
        public int beforeWallAttackBuilding;
    }
}
