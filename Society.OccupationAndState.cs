/*
 * Gives a society's humans jobs, promotes them, draws god tasks by weighted chance, recomputes
 * society-wide states from sampled statistics, and builds a road network between buildings as a
 * minimum spanning tree. AssignBuildingOccupation fills two reusable scratch arrays with workers,
 * then hands out the free seats of finished buildings in rotation. Both it and UpgradeOccupation
 * use CheckFaith. CheckTaskIssue arms task issuing and clears the list of issued tasks, which
 * GetRandomIssueTask then fills to lower the weight of repeats. The society also shows itself to
 * the UI through IReadable and to abilities through IAbilityEffector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using Sirenix.Utilities;
using DG.Tweening;
using Sirenix.OdinInspector;
using ProtoBuf;
using static UnityEngine.Rendering.VirtualTexturing.Debugging;

public partial class Society : IReadable, IAbilityEffector
{
    #region METHOD

    #region Occupation
    /// <summary>
    /// The two scratch arrays and their counts are fields shared across calls, so the counts are
    /// reset here. Once an array holds MAX_TEMP_HUMANS_COUNT humans, further matching humans are
    /// skipped until a later call. _ratio is passed on to GetRemainOccupationSeats to decide how
    /// many seats each building offers.
    /// </summary>
    public void AssignBuildingOccupation(List<Human> _humans, float _ratio)
    {
        m_tempHumanCount0 = 0;
        m_tempHumanCount1 = 0;
        for (int i = 0; i < _humans.Count; i++)
        {
            var human = _humans[i];
            var occupation = human.occupationHandler.CurrentOccupation;
            // Group 0 holds humans with no occupation and a stop-work counter of zero or less;
            // they can get a base occupation. Group 1 holds humans whose occupation needs a
            // building but who have no work house; they keep their occupation and only look for a
            // matching seat.
            if (occupation.IsEmpty && human.unitLinker.stopWorkCounter <= 0 && m_tempHumanCount0 < MAX_TEMP_HUMANS_COUNT)
            {
                m_tempHumanArray0[m_tempHumanCount0++] = human;
            }
            else if (occupation.isNeedBuilding && human.occupationHandler.workHouse == null && m_tempHumanCount1 < MAX_TEMP_HUMANS_COUNT)
            {
                m_tempHumanArray1[m_tempHumanCount1++] = human;
            }
        }
        if (m_tempHumanCount0 <= 0 && m_tempHumanCount1 < 0)
            return;

        // The candidate list is rebuilt on every call. Buildings that are not complete or upgraded
        // from a base, or that have no seats left at _ratio, are left out.
        m_buildingOccupationDatas.Clear();
        for (int i = 0; i < occupyBuildings.Count; i++)
        {
            var building = occupyBuildings[i];
            if (building.IsBuildCompleteOrUpgradeFromBase)
            {
                var seats = building.GetRemainOccupationSeats(_ratio);
                if (seats.Count != 0)
                {
                    m_buildingOccupationDatas.Add((building, seats, building.config.GetBuildOrder(this)));
                }
            }
        }
        // Sorts by build order, highest first; orders 3, 1, 2 become 3, 2, 1.
        m_buildingOccupationDatas.Sort((a, b) => b.buildOrder.CompareTo(a.buildOrder));
        // dataIndex is not reset between humans, so each human starts at the building after the
        // one last tried. If human A is hired at index 0, human B starts at index 1, which spreads
        // workers over the buildings.
        int dataIndex = -1;
        for (int i = 0; i < m_tempHumanCount1; i++)
        {
            var human = m_tempHumanArray1[i];
            for (int j = 0; j < m_buildingOccupationDatas.Count; j++)
            {
                // The loop bound and the modulo both read the current Count, so buildings removed
                // during the pass drop out of the rotation.
                dataIndex = (dataIndex + 1) % m_buildingOccupationDatas.Count;
                var buildingOccupationData = m_buildingOccupationDatas[dataIndex];
                // The building must be within reach of the family house, or of the human's own
                // position when the family has no house: at most half the work hours times the
                // hour speed. With workHour 8 and hour speed 2 the limit is 8.
                if ((buildingOccupationData.building.CenterPos - (human.unitLinker.GetFamily().House?.CenterPos ?? human.CenterPos)).CrossDistance() <= human.humanBehaviorHandler.workHour / 2f * human.unitLinker.GetHourSpeed())
                {
                    // Seats are visited in an order drawn from the level random, so it is random
                    // which matching seat type is filled first.
                    foreach (var seat in buildingOccupationData.seats.Shuffle(Level.I.levelRandom))
                    {
                        // Group 1 humans are hired only into a seat for the occupation they
                        // already have.
                        if (seat.config == human.occupationHandler.currentOccupation)
                        {
                            buildingOccupationData.building.Hire(human);
                            // Each hire uses one seat. A seat entry that reaches zero is removed,
                            // and a building with no entries left is removed from the candidate
                            // list, so later humans never see full buildings.
                            seat.seat--;
                            if (seat.seat > 0)
                                break;

                            buildingOccupationData.seats.Remove(seat);
                            if (buildingOccupationData.seats.Count > 0)
                                break;
                            else
                            {
                                m_buildingOccupationDatas.Remove(buildingOccupationData);
                                break;
                            }
                        }
                    }
                    // Stops at the first building that gave a work house; otherwise the next
                    // building in rotation is tried.
                    if (human.occupationHandler.workHouse != null)
                        break;
                }
            }
        }

        // The rotation restarts for jobless humans. They are served after group 1, so
        // building-less workers get seats first.
        dataIndex = -1;
        for (int i = 0; i < m_tempHumanCount0; i++)
        {
            var human = m_tempHumanArray0[i];
            for (int j = 0; j < m_buildingOccupationDatas.Count; j++)
            {
                dataIndex = (dataIndex + 1) % m_buildingOccupationDatas.Count;
                var buildingOccupationData = m_buildingOccupationDatas[dataIndex];
                if ((buildingOccupationData.building.CenterPos - (human.unitLinker.GetFamily().House?.CenterPos ?? human.CenterPos)).CrossDistance() <= human.humanBehaviorHandler.workHour / 2f * human.unitLinker.GetHourSpeed())
                {
                    foreach (var seat in buildingOccupationData.seats.Shuffle(Level.I.levelRandom))
                    {
                        // A jobless human takes a seat only if it is a base occupation, faith
                        // fits, every attribute request passes, at least one work behaviour can be
                        // done at this building, and the society can pay the resource costs. The
                        // costs are paid before the occupation is set.
                        if (seat.config.isBaseOccupation && CheckFaith(human, seat.config, buildingOccupationData.building) && seat.config.attributeRequests.All(a => a.Check(human)) && seat.config.workBehaviors.Any(a => HumanCycleBehavior_Work.CanWork(human, buildingOccupationData.building, a)) && human.unitLinker.GetSociety().CheckResources(seat.config.resourceCosts))
                        {
                            human.unitLinker.GetSociety().CostResources(seat.config.resourceCosts);
                            human.occupationHandler.SetOccupation(seat.config);
                            buildingOccupationData.building.Hire(human);
                            seat.seat--;
                            if (seat.seat > 0)
                                break;

                            buildingOccupationData.seats.Remove(seat);
                            if (buildingOccupationData.seats.Count > 0)
                                break;
                            else
                            {
                                m_buildingOccupationDatas.Remove(buildingOccupationData);
                                break;
                            }
                        }
                    }
                    // Stops at the first building that gave this human an occupation.
                    if (human.occupationHandler.CurrentOccupation.IsEmpty == false)
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Upgradable humans are grouped by their current occupation and work house. Each group
    /// competes only for that building's free seats of the upgraded occupation. Order within a
    /// group is shuffled, so with 2 seats and 5 candidates, the first two in random order that pass
    /// the checks are promoted.
    /// </summary>
    public void UpgradeOccupation(List<Human> _humans)
    {
        foreach (var group in _humans.Where(a => a.occupationHandler.CanUpgrade).GroupBy(a => (a.occupationHandler.CurrentOccupation, a.occupationHandler.workHouse)).ToDictionary(a => a.Key, a => a.ToList()))
        {
            var upgradeOccupation = group.Key.CurrentOccupation.upgradeOccupation;
            // The number of seats still free for the upgraded occupation at this work house.
            var seat = group.Key.workHouse.GetRemainOccupationSeat(upgradeOccupation);
            if (seat > 0)
            {
                foreach (var human in group.Value.Shuffle(Level.I.levelRandom))
                {
                    if (CheckFaith(human, upgradeOccupation, group.Key.workHouse) && upgradeOccupation.attributeRequests.All(a => a.Check(human)) && human.unitLinker.GetSociety().CheckResources(upgradeOccupation.resourceCosts))
                    {
                        human.unitLinker.GetSociety().CostResources(upgradeOccupation.resourceCosts);
                        // The upgrade event is raised before SetOccupation changes the occupation.
                        human.unitLinker.Invoke(UnitEventType.UpgradeOccupation);
                        human.occupationHandler.SetOccupation(upgradeOccupation);
                        seat--;
                        if (seat <= 0)
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Compares the human's faith with the work house's faith. If there is no work house or
    /// attribute handler to read, the society's own currentFaith is used. Faith requests other than
    /// the two handled cases always pass.
    /// </summary>
    public bool CheckFaith(Human _human, Config_Occupation _occupation, Building _workHouse = null)
    {
        switch (_occupation.faithRequest)
        {
            case FaithRequest.SameFaith:
                return (_workHouse?.attributeHandler?.currentFaith ?? currentFaith) == _human.attributeHandler.currentFaith;
            case FaithRequest.NotFaithOrSameFaith:
                // A human with no faith passes; a human with a faith must match.
                return _human.attributeHandler.IsEmptyFaith == false ? ((_workHouse?.attributeHandler?.currentFaith ?? currentFaith) == _human.attributeHandler.currentFaith) : true;
        }
        return true;
    }
    #endregion

    #region Society Task
    /// <summary>
    /// The last task hour is shifted by a random offset within plus or minus taskResetRandomHour,
    /// so the cooldown varies. With hourTime 100 and a random hour of 5, it falls between 95 and
    /// 105.
    /// </summary>
    public void ResetTaskCounter()
    {
        lastTaskHourTime = Level.I.hourTime + Level.I.levelRandom.Range(-Config_Level.I.taskResetRandomHour, Config_Level.I.taskResetRandomHour);
    }

    public void CheckTaskIssue()
    {
        // Issuing is armed only if it is not armed yet, none of this society's god tasks is
        // running, the task cooldown has passed since lastTaskHourTime, the society is Olympion,
        // and the level is neither over nor in sandbox mode.
        if (isCanIssueTask == false && TaskControl.I.godTasks.Exists(a => a.issueSociety == this && a.stage == GodTaskStage.Running) == false && Level.I.hourTime - lastTaskHourTime >= Config_Level.I.taskCdHour && IsOlympion && Level.I.IsGameOver == false && Level.I.IsSandBox == false)
        {
            var tasks = TaskControl.I.RandomTask(this);
            isCanIssueTask = tasks != null && tasks.Count > 0;
            // The number of refreshes is the sum of the level config, the supply control and the
            // task control's test value.
            issueTaskRefreshTimes = Config_Level.I.taskResetCount + Level.I.supplyControl.taskResetCount + TaskControl.I.taskTestRefreshTimes;
            // Clearing the issued list removes the low weight from every task for the new round.
            alreadyIssueTasks.Clear();
        }
    }

    /// <summary>
    /// Each candidate gets a weight. It is 100 if any required god ability is cooling down, 10
    /// otherwise, and 1 if the task was already issued this round, whatever the other rules say.
    /// </summary>
    public GodTask GetRandomIssueTask()
    {
        var tasks = TaskControl.I.RandomTask(this);
        if (tasks == null)
            return null;

        Config_GodTask task = null;
        Dictionary<Config_GodTask, int> taskDict = new Dictionary<Config_GodTask, int>();
        foreach (var a in tasks)
        {
            int count = 100;
            var canIssueTask = true;
            foreach (var request in a.abilityRequest)
            {
                var ability = PlayerControl.I.currentGodAbilities.Find(a => a.config == request);
                if (ability != null && ability.isCoolDown)
                {
                    canIssueTask = false;
                    break;
                }
            }
            if (canIssueTask)
            {
                count = 10;
            }
            if (alreadyIssueTasks.Contains(a))
            {
                count = 1;
            }
            taskDict.Add(a, count);
        }
        int totalWeight = 0;

        foreach (var a in tasks)
        {
            if (taskDict.TryGetValue(a, out var weight))
            {
                totalWeight += weight;
            }
        }
        // Draws a number in [0, totalWeight) from the rogue random stream. With weights 100, 10
        // and 1 the total is 111.
        int randomIndex = Level.I.rogueRandom.Next(0, totalWeight);

        int cumulativeWeight = 0;
        foreach (var a in tasks)
        {
            if (taskDict.TryGetValue(a, out var weight))
            {
                cumulativeWeight += weight;
                // Walks the running sum until the draw falls under it. A draw of 105 passes the
                // first task (sum 100) and picks the second (sum 110).
                if (randomIndex < cumulativeWeight)
                {
                    task = a;
                    break;
                }
            }
        }
        if (task != null)
        {
            // Records the pick so later draws this round weigh it 1.
            alreadyIssueTasks.Add(task);
            return TaskControl.I.GetGodTask(task, this);
        }
        return null;
    }
    #endregion

    #region Society State
    /// <summary>
    /// The state list is rebuilt from scratch on each call. Most checks take up to 100 members in
    /// shuffled order and compare the share that meets a condition with a threshold.
    /// OnSocietyChange fires once per state added, except TotalWar.
    /// </summary>
    public void CheckSocietyState()
    {
        societyStates.Clear();
        foreach (var a in ConfigTables.I.societyStates)
        {
            switch (a.stateType)
            {
                case Config_SocietyState.SocietyStateType.HouseLess:
                    {
                        int cout = 0;
                        // HouseLess needs at least 40% of the sampled families without a house; 45
                        // of 100 gives 0.45.
                        var families = this.families.GetNewShuffleList(Level.I.levelRandom).Take(100).ToList();
                        foreach (var family in families)
                        {
                            if (family.House == null)
                            {
                                cout++;
                            }
                        }
                        if (cout / (float)families.Count >= 0.4f)
                        {
                            societyStates.Add(a);
                            societyLinker.OnSocietyChange?.Invoke();
                        }
                    }
                    break;
                // ManpowerLess compares filled occupation slots with the total of
                // maxOccupationDict and needs under 50%.
                case Config_SocietyState.SocietyStateType.ManpowerLess:
                    {
                        int occupiedCout = 0;
                        foreach (var item in occupationDatas)
                        {
                            occupiedCout += item.Value.Count;
                        }
                        int maxCout = 0;
                        foreach (var item in maxOccupationDict)
                        {
                            maxCout += item.Value;
                        }
                        if (occupiedCout / (float)maxCout < 0.5f)
                        {
                            societyStates.Add(a);
                            societyLinker.OnSocietyChange?.Invoke();
                        }
                    }
                    break;
                case Config_SocietyState.SocietyStateType.ManpowerMore:
                    {
                        int occupiedCout = 0;
                        // ManpowerMore counts sampled adults whose currentOccupation is null and
                        // needs at least 40%.
                        var humans = adults.GetNewShuffleList(Level.I.levelRandom).Take(100).ToList();
                        foreach (var human in humans)
                        {
                            if (human.unitLinker.occupationHandler.currentOccupation == null)
                            {
                                occupiedCout++;
                            }
                        }
                        if (occupiedCout / (float)humans.Count >= 0.4f)
                        {
                            societyStates.Add(a);
                            societyLinker.OnSocietyChange?.Invoke();
                        }
                    }
                    break;
                // HappinessLess needs at least 60% of sampled humans with a negative happiness
                // score.
                case Config_SocietyState.SocietyStateType.HappinessLess:
                    {
                        int count = 0;
                        var humans = this.humans.GetNewShuffleList(Level.I.levelRandom).Take(100).ToList();
                        foreach (var human in humans)
                        {
                            if (human.unitLinker.attributeHandler.HappinessConfig.score < 0)
                            {
                                count++;
                            }
                        }
                        if (count / (float)humans.Count >= 0.6f)
                        {
                            societyStates.Add(a);
                            societyLinker.OnSocietyChange?.Invoke();
                        }
                    }
                    break;
                // Plague counts a human once, however many disease buffs they have, and needs at
                // least 30%.
                case Config_SocietyState.SocietyStateType.Plague:
                    {
                        int count = 0;
                        var humans = this.humans.GetNewShuffleList(Level.I.levelRandom).Take(100).ToList();
                        foreach (var human in humans)
                        {
                            foreach (var buff in human.unitLinker.buffHandler.buffs)
                            {
                                if (buff.config.buffFlag == BuffFlag.Disease)
                                {
                                    count++;
                                    break;
                                }
                            }
                        }
                        if (count / (float)humans.Count >= 0.3f)
                        {
                            societyStates.Add(a);
                            societyLinker.OnSocietyChange?.Invoke();
                        }
                    }
                    break;
                // Aging needs at least 70% of sampled humans with an age score above zero.
                case Config_SocietyState.SocietyStateType.Aging:
                    {
                        int count = 0;
                        var humans = this.humans.GetNewShuffleList(Level.I.levelRandom).Take(100).ToList();
                        foreach (var human in humans)
                        {
                            if (human.unitLinker.attributeHandler.CurrentAge.score > 0)
                            {
                                count++;
                            }
                        }
                        if (count / (float)humans.Count >= 0.7f)
                        {
                            societyStates.Add(a);
                            societyLinker.OnSocietyChange?.Invoke();
                        }
                    }
                    break;
                case Config_SocietyState.SocietyStateType.BeastMore:
                    // BeastMore needs more than 20 beast attacks since the previous check. The
                    // counter is reset on every check, whether or not the state is added.
                    if (beastAttackCount > 20)
                    {
                        societyStates.Add(a);
                        societyLinker.OnSocietyChange?.Invoke();
                    }
                    beastAttackCount = 0;
                    break;
                // Famine needs at least 40% of sampled humans with a negative hunger score.
                case Config_SocietyState.SocietyStateType.Famine:
                    {
                        int count = 0;
                        var humans = this.humans.GetNewShuffleList(Level.I.levelRandom).Take(100).ToList();
                        foreach (var human in humans)
                        {
                            if (human.unitLinker.attributeHandler.HungryConfig.score < 0)
                            {
                                count++;
                            }
                        }
                        if (count / (float)humans.Count >= 0.4f)
                        {
                            societyStates.Add(a);
                            societyLinker.OnSocietyChange?.Invoke();
                        }
                    }
                    break;
                case Config_SocietyState.SocietyStateType.WealthGap:
                    {
                        float wealth = 0;
                        foreach (var family in families)
                        {
                            wealth += family.wealth;
                        }
                        // WealthGap divides average family wealth by middleWealth. For example, 10
                        // families holding 600 in total with a middleWealth of 20 give 60 / 20 =
                        // 3, which adds the state.
                        if (wealth / families.Count / middleWealth >= 3)
                        {
                            societyStates.Add(a);
                            societyLinker.OnSocietyChange?.Invoke();
                        }
                    }
                    break;
                case Config_SocietyState.SocietyStateType.TotalWar:
                    {
                        // TotalWar needs the battle power of soldiers on attack and defence tasks
                        // to be more than half of all soldiers' battle power.
                        var total = GetSoilders(false).Sum(a => a.unitLinker.BattlePower);
                        var offences = GetSoilders(false, WarTask.WarAttack).Sum(a => a.unitLinker.BattlePower);
                        var defences = GetSoilders(false, WarTask.WarDefense).Sum(a => a.unitLinker.BattlePower);
                        if (offences + defences > total / 2)
                        {
                            societyStates.Add(a);
                        }
                    }
                    break;
            }
        }
    }
    #endregion

    #region EventLog
    /// <summary>
    /// Passes the entry and the hour flag on to eventLogs.
    /// </summary>
    public void LogEvent(LocalizeText _log, bool _withoutHour = false)
    {
        eventLogs.LogEvent(_log, _withoutHour);
    }
    #endregion

    #region Common
    /// <summary>
    /// Shows the society by its display name, for example in debug output.
    /// </summary>
    public override string ToString()
    {
        return DisplayName;
    }

    private void Test_SelectBuildings()
    {
    }

    /// <summary>
    /// Walks built buildings in shuffled order and upgrades those with a next building. Build is
    /// then given buildTimeCost from the config as read after Upgrade.
    /// </summary>
    public void UpgradeAllBuildings()
    {
        foreach (var a in buildBuildings.GetNewShuffleList(Level.I.levelRandom))
        {
            if (a.config.nextBuilding != null)
            {
                a.Upgrade();

                a.Build(a.config.buildTimeCost);
            }
        }
    }
    #endregion
    #endregion

    #region INTERFACE
    string IReadable.DisplayName => DisplayName;
    LocalizeText IReadable.Description => Description;
    Config_Gender IReadable.Gender => Config_Level.I.emptyGender;

    LocalizeText IReadable.AgeDescription
    {
        get
        {
            // Builds text of the form "{0}(age)", where placeholder 0 maps to the localized age
            // label; age 12 gives "{0}(12)".
            var ageText = new LocalizeText() { content = "{" + 0.ToString() + "}" + $"({age})" };
            ageText.localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>() { new SerializableKeyValue<string, LocalizeText>("0", Config_LocalizedText.I.ageText.Text) };
            return ageText;
        }
    }

    /// <summary>
    /// A living society shows the population label and its human count; a dead one shows only the
    /// dead text.
    /// </summary>
    LocalizeText IReadable.HealthDescription
    {
        get
        {
            var text = new LocalizeText();
            text.content = "";
            if (isAlive)
            {
                text.content = "{0}" + $"({humans.Count})";
                text.AddSubText("0", Config_LocalizedText.I.uiTotalPopulation.Text);
            }
            else
            {
                text.content = "{0}";
                text.AddSubText("0", Config_LocalizedText.I.societyDeadText.Text);
            }
            return text;
        }
    }

    /// <summary>
    /// The UI and scene both use the same society icon.
    /// </summary>
    Sprite IReadable.UIIcon => Art_Level.I.societyIcon;
    Sprite IReadable.SceneIcon => Art_Level.I.societyIcon;
    /// <summary>
    /// All three view positions resolve to ViewPos, and the renderer position is the origin.
    /// </summary>
    Vector3 IReadable.ViewPos => ViewPos;
    Vector3 IReadable.ViewTopPos => ViewPos;
    Vector3 IReadable.ViewCenterPos => ViewPos;
    Vector3 IReadable.RendererPos => Vector3.zero;
    /// <summary>
    /// Passes the selection state on to the society's own SetSelectedStatus.
    /// </summary>
    void IReadable.SetSelectedStatus(bool _isSelected)
    {
        SetSelectedStatus(_isSelected);
    }

    /// <summary>
    /// First builds a candidate graph that links each building to up to three of its nearest other
    /// buildings by door position. Then it runs Kruskal's algorithm with a union-find over those
    /// edges. A pair can appear in both directions; the union-find check drops the second copy.
    /// </summary>
    public List<RoadEdge> BuildMST(List<Building> _buildings)
    {
        List<RoadEdge> edges = new List<RoadEdge>(_buildings.Count * 3);
        Building[] nodes = new Building[3];
        float[] dis = new float[3];

        for (int i = 0; i < _buildings.Count; i++)
        {
            var a = _buildings[i];
            var aPos = a.DoorPos;

            //get closest 3 node
            for (int j = 0; j < 3; j++)
            {
                // The nearest-three slots are reset for each building, with empty nodes and
                // maximum distances.
                nodes[j] = null;
                dis[j] = float.MaxValue;
            }

            for (int j = 0; j < _buildings.Count; j++)
            {
                if (i != j)
                {
                    var b = _buildings[j];
                    var bPos = b.DoorPos;
                    // Vertical difference costs 1.5 times horizontal; dx 4 and dy 2 give 4 + 3 =
                    // 7.
                    var distance = Mathf.Abs(aPos.x - bPos.x) + Mathf.Abs(aPos.y - bPos.y) * 1.5f;
                    // Inserts into the three slots, which are kept sorted. Larger entries shift
                    // down and the last one falls off; distances [2, 5, 9] plus a new 4 become [2,
                    // 4, 5].
                    for (int k = 0; k < 3; k++)
                    {
                        if (distance < dis[k])
                        {
                            for (int l = 2; l > k; l--)
                            {
                                dis[l] = dis[l - 1];
                                nodes[l] = nodes[l - 1];
                            }
                            dis[k] = distance;
                            nodes[k] = b;
                            break;
                        }
                    }
                }
            }

            for (int j = 0; j < 3; j++)
            {
                var node = nodes[j];
                // With fewer than three other buildings the tail slots stay null, so the loop
                // stops at the first null.
                if (node == null)
                    break;

                var dist = dis[j];
                // An edge that follows an existing road with points costs one tenth as much, so
                // the tree prefers roads already built; 30 becomes 3.
                if (a.roadEdges.Any(e => e.b == node && e.roadPoints.Count != 0))
                    dist = dist / 10;

                edges.Add(new RoadEdge(this, a, node, dist));
            }
        }

        // Sorts edges by weight w, cheapest first, as Kruskal's algorithm requires.
        edges.Sort((_e1, _e2) => _e1.w.CompareTo(_e2.w));
        var unionFind = new UnionFind(_buildings);
        var result = new List<RoadEdge>();
        foreach (var a in edges)
        {
            // Joins two buildings only if they are in different components, so no cycle is formed.
            if (unionFind.Find(a.a) != unionFind.Find(a.b))
            {
                unionFind.Union(a.a, a.b);
                result.Add(a);
            }
            // A spanning tree of n buildings has n − 1 edges, so the scan stops there. If the
            // candidate graph is not connected, fewer edges are returned.
            if (result.Count == _buildings.Count - 1)
                break;
        }

        return result;
    }
    #endregion
    #region ABILITY EFFECTORS
    /// <summary>
    /// Both the display name and the log name are plain text made from DisplayName, with no
    /// localization key.
    /// </summary>
    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail) => new LocalizeText() { content = DisplayName };
    LocalizeText IAbilityEffector.GetLogName() => new LocalizeText() { content = DisplayName };
    /// <summary>
    /// The key is "Society_" followed by the society id, so it is unique per id.
    /// </summary>
    string IAbilityEffector.GetKey() => "Society_" + id.ToString();
    #endregion
}
