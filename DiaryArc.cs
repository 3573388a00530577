/*
 * Moves one unit through a staged diary arc. HandleArc releases the current listeners, records the
 * new stage and builds one DiaryArcListener for each candidate config in the config tables that
 * shares this main arc. TryTriggerArc checks those listeners in order. When one reports a passing
 * listener, the arc switches to that listener's config, so each trigger loads the next stage's
 * candidates. PauseListeners and ResumeListeners release and set up the same listener objects
 * without rebuilding them. Serialize and Deserialize convert the state to and from the protobuf
 * Data class, storing units and societies by id and configs as strings.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class DiaryArc
{
    public UnitBase holder;

    // 档案Arc
    public ArcStage stage;

    public Config_DiaryArc mainArc;
    public Config_DiaryArc twist;

    // Hook信息
    public UnitBase hookUnit;

    public Society hookSociety;
    public Config_God hookGod;
    public Config_Occupation hookOccupation;

    // Twist信息
    public UnitBase twistUnit;

    // Break信息
    public UnitBase breakUnit;

    // 监听器

    public List<DiaryArcListener> listeners = new();

    /// <summary>
    /// mainArc is assigned before HandleArc because the Waiting, Hook, Grow and Twist cases filter
    /// the tables by this.mainArc.
    /// </summary>
    public DiaryArc(UnitBase _holder, Config_DiaryArc _mainArc)
    {
        this.holder = _holder;
        this.mainArc = _mainArc;
        this.HandleArc(mainArc);
    }

    /// <summary>
    /// 一级档案的切换
    /// </summary>
    public void HandleArc(Config_DiaryArc _arcConfig)
    {
        // 清除所有监听器
        foreach (var l in listeners)
        {
            // Each old listener is released before the list is cleared, so none is dropped while
            // still set up.
            l.Release();
        }
        listeners.Clear();

        this.stage = _arcConfig.stage;


        // Each stage picks its own candidate next arcs. Break and Resolve add none, which leaves
        // the list empty, so TryTriggerArc then returns (null, null).
        switch (stage)
        {
            case ArcStage.Daily:
                // Daily stage watches only the arc config that was passed in.
                var l0 = new DiaryArcListener(this, _arcConfig);
                l0.Setup();
                this.listeners.Add(l0);
                break;


            case ArcStage.Waiting:
                foreach (var config in ConfigTables.I.hookDiaryArcs.Where(a => a.mainArc == this.mainArc))
                {
                    var l = new DiaryArcListener(this, config);
                    l.Setup();
                    this.listeners.Add(l);
                }

                break;


            case ArcStage.Hook:
                // Union removes duplicates, so a config found in both the break and grow tables
                // gets one listener, not two.
                foreach (var config in ConfigTables.I.breakDiaryArcs.Where(a => a.mainArc == this.mainArc)
                             .Union(ConfigTables.I.growDiaryArcs.Where(a => a.mainArc == this.mainArc)))
                {
                    var l = new DiaryArcListener(this, config);
                    l.Setup();
                    this.listeners.Add(l);
                }

                break;


            case ArcStage.Grow:
                foreach (var config in ConfigTables.I.breakDiaryArcs.Where(a => a.mainArc == this.mainArc)
                             .Union(ConfigTables.I.growDiaryArcs.Where(a => a.mainArc == this.mainArc))
                             .Union(ConfigTables.I.twistDiaryArcs.Where(a => a.mainArc == this.mainArc)))
                {
                    var l = new DiaryArcListener(this, config);
                    l.Setup();
                    this.listeners.Add(l);
                }

                break;

            case ArcStage.Twist:
                // twist is stored first because the resolve filter below keeps only resolve arcs
                // whose twistArcs contain it.
                this.twist = _arcConfig;
                foreach (var config in ConfigTables.I.breakDiaryArcs.Where(a => a.mainArc == this.mainArc)
                             .Union(ConfigTables.I.resolveDiaryArcs.Where(a =>
                                 a.mainArc == this.mainArc && a.twistArcs.Contains(this.twist))))
                {
                    var l = new DiaryArcListener(this, config);
                    l.Setup();
                    this.listeners.Add(l);
                }

                break;

            case ArcStage.Break:
                break;

            case ArcStage.Resolve:
                break;
        }
    }

    /// <summary>
    /// 暂停监听
    /// </summary>
    public void PauseListeners()
    {
        // Release without Clear keeps the listener objects, so ResumeListeners can call Setup on
        // the same ones again.
        foreach (var l in listeners)
        {
            l.Release();
        }
    }

    /// <summary>
    /// 恢复监听
    /// </summary>
    public void ResumeListeners()
    {
        foreach (var l in listeners)
        {
            l.Setup();
        }
    }

    /// <summary>
    /// 尝试触发新档案
    /// </summary>
    public (Config_DiaryArc arc, ListenerData data) TryTriggerArc()
    {
        foreach (var listener in listeners)
        {
            // Listeners are checked in list order, so if two would pass, the one added first by
            // HandleArc wins.
            var triggerListener = listener.GetFirstPassListener();
            if (triggerListener != null)
            {
                // HandleArc clears and refills the list being enumerated, so the method must
                // return right away. Advancing the foreach after that would throw
                // InvalidOperationException.
                HandleArc(listener.config);
                return (listener.config, triggerListener);
            }
        }

        return (null, null);
    }

    public void Deserialize(Data data)
    {
        foreach (var listener in listeners)
        {
            listener.Release();
        }

        stage = data.stage;
        mainArc = data.mainArc.Deserialize<Config_DiaryArc>();
        twist = data.twist.Deserialize<Config_DiaryArc>();
        hookUnit = UnitControl.I.IdToUnit(data.hookUnit);
        hookSociety = SocietyControl.IdToSociety(data.hookSociety);
        hookGod = data.hookGod.Deserialize<Config_God>();
        hookOccupation = data.hookOccupation.Deserialize<Config_Occupation>();
        twistUnit = UnitControl.I.IdToUnit(data.twistUnit);
        breakUnit = UnitControl.I.IdToUnit(data.breakUnit);
        // Listeners are restored from the saved data rather than rebuilt by HandleArc, so the
        // saved listener set is kept as it was stored.
        listeners = data.listeners.Select(a =>
        {
            var l = new DiaryArcListener(this);
            l.Deserialize(a);
            return l;
        }).ToList();
    }

    /// <summary>
    /// 重置监听数值
    /// </summary>
    public void ResetListeners()
    {
        foreach (var l in listeners)
        {
            // Listeners whose config is a Break arc keep their values while all the others are
            // reset.
            if (l.config.stage != ArcStage.Break)
            {
                l.Reset();
            }
        }
    }

    public Data Serialize()
    {
        // Missing units and societies are saved as id 0, and a missing god or occupation config is
        // saved as null.
        Data data = new Data
        {
            stage = stage,
            mainArc = mainArc.Serialize(),
            twist = twist.Serialize(),
            hookUnit = hookUnit?.ID ?? 0,
            hookSociety = hookSociety?.id ?? 0,
            hookGod = this.hookGod?.Serialize(),
            hookOccupation = this.hookOccupation?.Serialize(),
            twistUnit = twistUnit?.ID ?? 0,
            breakUnit = breakUnit?.ID ?? 0,
            listeners = listeners.Select(a => a.Serialize()).ToList(),
        };

        return data;
    }

    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// ProtoMember numbers identify the fields in saved data, so renumbering or reusing them
        /// would misread existing saves.
        /// </summary>
        [ProtoMember(1)] public ArcStage stage;
        [ProtoMember(2)] public string mainArc;
        [ProtoMember(3)] public string twist;
        [ProtoMember(4)] public int hookUnit;
        [ProtoMember(5)] public int hookSociety;
        [ProtoMember(6)] public string hookGod;
        [ProtoMember(7)] public string hookOccupation;
        [ProtoMember(8)] public int twistUnit;
        [ProtoMember(9)] public int breakUnit;
        [ProtoMember(10)] public List<DiaryArcListener.Data> listeners = new ();
    }
}
