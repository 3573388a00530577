/*
 * Tracks the progress of one node on the samsara map: its stage, its best star count, its plant
 * stage and a set of "new" flags, with a SamsaraNodeView that shows it. Explore moves a hidden
 * node to Explore, Unlock moves it to Idle, and Complete moves it to Complete or FullComplete.
 * Talent effects and faith coins are granted only on the first completion. Serialize writes the
 * progress as JSON, and Deserialize restores it and applies the talent effect again for completed
 * nodes. CreateViews must run before RefreshPos or Complete, because both call into the view.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SamsaraNode
{
    public Config_SamsaraNode config;
    public NodeStage stage = NodeStage.Hide;   // 节点状态
    public int completeStar = 0;       // 完成关卡星级
    public bool isNewUnlock = false;   // 是否是新解锁的
    public bool isNewExplore = false;  // 是否是新探索的
    public bool isNewCompleted = false; // 是否是新完成的
    public List<SerializableKeyValue<int, bool>> isNewStars = new List<SerializableKeyValue<int, bool>>(); // 是否是新获得的星
    public bool isFirstCompleted = false;// 是否是第一次完成
    public bool isFirstReceiveReward = false; // 是否是第一次领取奖励
    public bool beforeUnlockExplore = false; // 是否是解锁前探索过的
    public int plantStage = 0;         // 植物阶段
    public float outlineSize = 0;      // 描边宽度
    public float exploreOutlineSize = 0;// 探索描边宽度

    /// <summary>
    /// A node whose config is hidden never counts as unlocked or complete, whatever its stage. The
    /// Hide and Explore stages both count as locked.
    /// </summary>
    public bool IsUnlock => !config.isHide && stage != NodeStage.Hide && stage != NodeStage.Explore;
    public bool IsComplete => !config.isHide && (stage == NodeStage.Complete || stage == NodeStage.FullComplete);
    public bool IsFullComplete => !config.isHide && stage == NodeStage.FullComplete;
    public SamsaraNodeView view;

    public SamsaraNode(Config_SamsaraNode _config)
    {
        config = _config;
    }

    /// <summary>
    /// Instantiates the shared prefab under the parent, binds it to this node and scales it
    /// uniformly by the configured size.
    /// </summary>
    public void CreateViews(GameObject _parent)
    {
        view = GameObject.Instantiate(Config_Samsara.I.samsaraViewPrefab, _parent.transform).GetComponent<SamsaraNodeView>();
        view.Setup(this);
        view.transform.localScale = Vector3.one * config.size;
    }

    public void RefreshPos()
    {
        view.RefreshPos();
    }

    public void Explore()
    {
        if (stage != NodeStage.Hide)
            return;

        isNewExplore = true;
        stage = NodeStage.Explore;
        if (view != null)
            view.RefreshStageView();
    }

    public void Unlock()
    {
        if (IsUnlock)
            return;
        isNewUnlock = true;
        // This is recorded before the stage is overwritten, because afterwards the node no longer
        // shows that it was explored.
        if (stage == NodeStage.Explore) beforeUnlockExplore = true;
        stage = NodeStage.Idle;
        if (view != null)
            view.RefreshStageView();
    }

    public void Complete(int _star)
    {
        // These rewards are granted on the first completion only; later runs can only raise the
        // star count.
        if (!IsComplete)
        {
            isFirstCompleted = true;
            isFirstReceiveReward = true;
            TalentControl.I.Effect(config);
            Samsara.I.faithCoin += config.addFaithCoin;
        }

        isNewCompleted = true;
        int orginalStar = completeStar;
        // Stars never decrease, so a worse run keeps the best count.
        completeStar = Mathf.Max(completeStar, _star);

        if(completeStar > orginalStar)
        {
            // Marks each newly earned star index as new. Going from 1 to 3 stars adds entries for
            // indices 1 and 2.
            for (int i = orginalStar; i < completeStar; i++)
            {
                isNewStars.Add(new SerializableKeyValue<int, bool>(i, true));
            }
        }

        // plantStage becomes 1 on a first completion below three stars, 2 when an earlier partial
        // result reaches three, and 3 when three stars come on the first completion. Other cases,
        // such as going from 1 to 2 stars, leave it unchanged.
        if (orginalStar == 0 && completeStar > 0 && completeStar != 3)
        {
            plantStage = 1;
        }
        if (orginalStar > 0 && orginalStar < 3 && completeStar == 3)
        {
            plantStage = 2;
        }
        if (orginalStar == 0 && completeStar == 3)
        {
            plantStage = 3;
        }

        // The stage is set to Complete and then raised once the best count reaches the configured
        // maximum, so it follows completeStar rather than the latest run.
        stage = NodeStage.Complete;
        if(completeStar >= Config_Samsara.I.maxCompleteStar)
        {
            stage = NodeStage.FullComplete;
        }
        view.RefreshStageView();
    }

    public string Serialize()
    {
        return JsonUtility.ToJson(new Data()
        {
            stage = this.stage,
            completeStar = this.completeStar,
            isNewUnlock = this.isNewUnlock,
            isNewExplore = this.isNewExplore,
            isNewCompleted = this.isNewCompleted,
            isNewStars = this.isNewStars,
            isFirstCompleted = this.isFirstCompleted,
            isFirstReceiveReward = this.isFirstReceiveReward,
            plantStage = this.plantStage,
            outlineSize = this.outlineSize,
            exploreOutlineSize = this.exploreOutlineSize,
        });
    }

    public void Deserialize(string _json)
    {
        Data data = JsonUtility.FromJson<Data>(_json);
        stage = data.stage;
        completeStar = data.completeStar;
        isNewUnlock = data.isNewUnlock;
        isNewExplore = data.isNewExplore;
        isNewCompleted = data.isNewCompleted;
        isNewStars = data.isNewStars;
        isFirstCompleted = data.isFirstCompleted;
        isFirstReceiveReward = data.isFirstReceiveReward;
        plantStage = data.plantStage;
        outlineSize = data.outlineSize;
        exploreOutlineSize = data.exploreOutlineSize;
        // Talent effects are not part of the saved data, so loading a completed node applies them
        // again. Loading an incomplete node adds nothing, and faith coins are not added here.
        if (IsComplete) TalentControl.I.Effect(config);
    }

    /// <summary>
    /// This is the JSON shape used by JsonUtility; saved data loads only into fields whose names
    /// match.
    /// </summary>
    [Serializable]
    public class Data
    {
        public NodeStage stage;
        public int completeStar;
        public bool isNewUnlock;
        public bool isNewExplore;
        public bool isNewCompleted;
        public bool isFirstCompleted;
        public bool isFirstReceiveReward;
        public int plantStage;
        public float outlineSize;
        public float exploreOutlineSize;
        public List<SerializableKeyValue<int, bool>> isNewStars;
    }
}
