/*
 * Drives the sprite animations of one node on the samsara map. Setup places the node from its
 * config and picks a resting clip for its stage and flags. PlayUnlock, PlayExplore and
 * PlayCompleted run transition clips. Their frame events clear the node's one-shot flag, save
 * through Samsara.I and fall back to RefreshStageView. Mouse handling asks Samsara.I to highlight
 * or select the node, and a click clip blocks RefreshStageView until its frame event ends it.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameModules.SoundModule;
using UnityEngine;
using UnityEngine.UI;
using Sprite = UnityEngine.Sprite;

public class SamsaraNodeView : MonoBehaviour
{
    public Anim_Frame stage;
    public Anim_Frame star;
    public SamsaraNode samsaraNode;

    public SoundEffectConfig soundEnter;
    public SoundEffectConfig soundDown;

    public bool isHighlight;
    /// <summary>
    /// Setting highlight or selection re-picks the stage clip at once, because both flags decide
    /// between the Highlight_ and Idle_ clips.
    /// </summary>
    public bool IsHighlight
    {
        get => isHighlight;
        set
        {
            isHighlight = value;
            RefreshStageView();
        }
    }

    public bool isSelected;
    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            RefreshStageView();
        }
    }


    public void Setup(SamsaraNode _samsaraNode)
    {
        this.samsaraNode = _samsaraNode;

        RefreshPos();
        RefreshStageView();
        RefreshFullStar();
    }

    public void RefreshPos()
    {
        this.transform.position = this.samsaraNode.config.Position + samsaraNode.config.offset;
    }

    /// <summary>
    /// Returns without change while a click clip plays, so selection changes caused by the click do
    /// not cut the clip short. Clip names carry the rarity score, which is 0 without a rarity. For
    /// example, an idle node with score 2 uses "Idle_Normal_2".
    /// </summary>
    public void RefreshStageView()
    {
        if (IsClickAnim)
        {
            return;
        }

        var rarityScore = samsaraNode.config.rarity == null ? 0 : samsaraNode.config.rarity.score;
        switch (samsaraNode.stage)
        {
            case NodeStage.Lock:
                this.stage.PlayAnimation("Hide", false, true);
                break;

            case NodeStage.Idle:
                // A just-unlocked node stays hidden, or shows as unknown if it was explored first,
                // until PlayUnlock clears isNewUnlock.
                if (samsaraNode.isNewUnlock)
                {
                    if (samsaraNode.beforeUnlockExplore)
                    {
                        this.stage.PlayAnimation("Idle_Unknown", false, true);
                    }
                    else
                    {
                        this.stage.PlayAnimation("Hide", false, true);
                    }
                }
                else
                {
                    this.samsaraNode.outlineSize = 1;
                    if (this.IsHighlight || IsSelected)
                    {
                        this.stage.PlayAnimation($"Highlight_Normal_{rarityScore}", false, true);
                    }
                    else
                    {
                        this.stage.PlayAnimation($"Idle_Normal_{rarityScore}", false, true);
                    }
                }

                break;

            case NodeStage.Explore:
                if (samsaraNode.isNewExplore)
                {
                    this.stage.PlayAnimation("Hide", false, true);
                }
                else
                {
                    this.samsaraNode.exploreOutlineSize = 1;
                    this.stage.PlayAnimation("Idle_Unknown", false, true);
                }

                break;

            case NodeStage.Complete:
            case NodeStage.FullComplete:
                // Until PlayCompleted's frame event clears isFirstCompleted, the node keeps its
                // normal idle look.
                if (samsaraNode.isFirstCompleted)
                {
                    this.stage.PlayAnimation($"Idle_Normal_{rarityScore}", false, true);
                }
                else
                {
                    this.samsaraNode.outlineSize = 1;
                    if (this.IsHighlight || IsSelected)
                    {
                        this.stage.PlayAnimation($"Highlight_Completed_{rarityScore}", false, true);
                    }
                    else
                    {
                        this.stage.PlayAnimation($"Idle_Completed_{rarityScore}", false, true);
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Two-step reveal. If the node was explored before it was unlocked, its explore outline tweens
    /// to 0 over 1.5 seconds while Hide_Unknown plays, and frame 6 of that clip starts PlayStage;
    /// otherwise PlayStage runs at once. PlayStage tweens the outline to 1 and plays the rarity's
    /// Explore_ clip. Frame 15 of that clip clears isNewUnlock, saves, and re-picks the resting
    /// clip.
    /// </summary>
    public void PlayUnlock()
    {
        var rarityScore = samsaraNode.config.rarity == null ? 0 : samsaraNode.config.rarity.score;

        void PlayStage()
        {
            DOTween.To(() => this.samsaraNode.outlineSize, (a) => this.samsaraNode.outlineSize = a, 1f,
                1.5f);
            this.stage.PlayAnimation($"Explore_{rarityScore}", false, false,
                new List<FrameAnimEvent> { new FrameAnimEvent(15, () =>
                {
                    samsaraNode.isNewUnlock = false;
                    Samsara.I.Save();
                    RefreshStageView();
                }) });
        }

        if (samsaraNode.beforeUnlockExplore)
        {
            DOTween.To(() => this.samsaraNode.exploreOutlineSize, (a) => this.samsaraNode.exploreOutlineSize = a, 0,
                1.5f);

            this.stage.PlayAnimation("Hide_Unknown", false, false,
                new List<FrameAnimEvent> { new FrameAnimEvent(6, () => { PlayStage(); }) });
        }
        else
        {
            PlayStage();
        }
    }

    /// <summary>
    /// Plays the optional completion sound and the rarity's Complete_ clip. At frame 8 the
    /// first-completion flag is cleared and saved, and RefreshStageView switches to the completed
    /// idle clip.
    /// </summary>
    public void PlayCompleted()
    {
        if (Config_Samsara.I.starCompleteSound)
        {
            SoundManager.Instance.PlaySoundEffect(Config_Samsara.I.starCompleteSound);
        }

        var rarityScore = samsaraNode.config.rarity == null ? 0 : samsaraNode.config.rarity.score;
        this.stage.PlayAnimation($"Complete_{rarityScore}", false, false,
            new List<FrameAnimEvent> { new FrameAnimEvent(8, () =>
            {
                samsaraNode.isFirstCompleted = false;
                Samsara.I.Save();
                RefreshStageView();
            }) });
    }

    /// <summary>
    /// Fades the explore outline in over 1.5 seconds while Show_Unknown plays. At frame 6,
    /// isNewExplore is cleared and saved, and the resting clip is re-picked.
    /// </summary>
    public void PlayExplore()
    {
        DOTween.To(() => samsaraNode.exploreOutlineSize, (a) => samsaraNode.exploreOutlineSize = a, 1,
            1.5f);
        this.stage.PlayAnimation($"Show_Unknown", false, false,
            new List<FrameAnimEvent> { new FrameAnimEvent(6, () =>
            {
                samsaraNode.isNewExplore = false;
                Samsara.I.Save();
                RefreshStageView();
            }) });
    }

    #region 全星特效

    ///<summary> 播放全星特效 </summary>
    public void PlayFullStar(System.Action _onEnd = null)
    {
        // Three or more completed stars count as full. Frame 3 of the star clip freezes it on its
        // last frame through RefreshFullStar and then calls _onEnd. Below three stars the star is
        // hidden and _onEnd is not called.
        if (this.samsaraNode.completeStar >= 3)
        {
            var rarityScore = samsaraNode.config.rarity == null ? 0 : samsaraNode.config.rarity.score;
            this.star.gameObject.SetActive(true);
            this.star.PlayAnimation($"Idle_{rarityScore}", false, false, new List<FrameAnimEvent> { new FrameAnimEvent(3, () =>
            {
                RefreshFullStar();
                _onEnd?.Invoke();
            }) });
        }
        else
        {
            this.star.gameObject.SetActive(false);
        }
    }

    ///<summary>刷新全星状态 </summary>
    public void RefreshFullStar()
    {
        // Shows the full-star look without animating, by putting the last frame of the rarity's
        // Idle_ group on the SpriteRenderer.
        if (this.samsaraNode.completeStar >= 3)
        {
            this.star.gameObject.SetActive(true);
            var rarityScore = samsaraNode.config.rarity == null ? 0 : samsaraNode.config.rarity.score;
            this.star.GetComponent<SpriteRenderer>().sprite = this.star.GetFrameGroup($"Idle_{rarityScore}").frames.Last();
        }
        else
        {
            this.star.gameObject.SetActive(false);
        }
    }

    #endregion

    #region 鼠标事件

    public bool Interactable { get; set; } = true;
    /// <summary>
    /// Tracks application focus so that highlight and clicks are ignored while the window is
    /// unfocused.
    /// </summary>
    public bool IsFocus { get; set; } = true;
    
    /// <summary>点击动画播放中 </summary>
    private bool IsClickAnim { get; set; } = false;

    private void OnApplicationFocus(bool hasFocus)
    {
        IsFocus = hasFocus;
    }

    /// <summary>
    /// Uses the same gate as OnMouseUp: no highlight without focus, on nodes in the locked or
    /// explore stage, when not Interactable, while the pause menu is on the UI stack, or while
    /// Samsara.I already has a selected node.
    /// </summary>
    public bool CanHighlight()
    {
        if(!IsFocus)
        {
            return false;
        }
        if (samsaraNode.stage == NodeStage.Lock ||
            samsaraNode.stage == NodeStage.Explore ||
            !Interactable ||
            UIManager.Instance.IsStackView<UI_PauseMenu>() ||
            Samsara.I.currentSelectNode != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The enter sound is skipped for an already selected node. The highlight itself is handed to
    /// Samsara.I.HighlightNode.
    /// </summary>
    public void Highlight()
    {
        if (!IsSelected && soundEnter != null)
        {
            SoundManager.Instance.PlaySoundEffect(soundEnter);
        }

        Samsara.I.HighlightNode(samsaraNode);
    }

    public void CancelHighlight()
    {
        Samsara.I.HighlightNode(samsaraNode, false);
    }

    /// <summary>
    /// Unity sends this when the mouse button that was pressed over this object's collider is
    /// released. It applies the same gate as CanHighlight, then selects the node through Samsara.I.
    /// </summary>
    private void OnMouseUp()
    {
        if(!IsFocus)
        {
            return;
        }
        if (samsaraNode.stage == NodeStage.Lock ||
            samsaraNode.stage == NodeStage.Explore ||
            !Interactable ||
            UIManager.Instance.IsStackView<UI_PauseMenu>() ||
            Samsara.I.currentSelectNode != null)
        {
            return;
        }

        if (!IsSelected && soundDown != null)
        {
            SoundManager.Instance.PlaySoundEffect(soundDown);
        }

        // Read before SelectNode, so that the click clip depends on whether the node was selected
        // before this click.
        bool needClickAnim = !IsSelected;
        Samsara.I.SelectNode(samsaraNode);
        // IsClickAnim is set before the clip plays, so RefreshStageView, which returns while the
        // flag is true, cannot replace the click clip. The frame event clears the flag and
        // re-picks the resting clip.
        if (needClickAnim)
        {
            var rarityScore = samsaraNode.config.rarity == null ? 0 : samsaraNode.config.rarity.score;
            switch (samsaraNode.stage)
            {
                case NodeStage.Idle:
                case NodeStage.Explore:
                    this.IsClickAnim = true;
                    this.stage.PlayAnimation($"Click_Normal_{rarityScore}", false, false,
                        new List<FrameAnimEvent> { new FrameAnimEvent(1, () =>
                        {
                            IsClickAnim = false;
                            RefreshStageView();
                        }) });
                    break;

                case NodeStage.Complete:
                case NodeStage.FullComplete:
                    this.IsClickAnim = true;
                    this.stage.PlayAnimation($"Click_Completed_{rarityScore}", false, false,
                        new List<FrameAnimEvent> { new FrameAnimEvent(2, () =>
                        {
                            IsClickAnim = false;
                            RefreshStageView();
                        }) });
                    break;
            }
        }
    }

    #endregion
}
