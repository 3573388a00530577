/*
 * Builds and draws a family tree for one Human on a grid. Refresh clears the node map and puts the
 * chosen person at cell (0,0). GetDownPart then lays out spouses and descendants, and GetUpPart
 * lays out ancestors and siblings. Refresh next assigns relationship titles and sizes the scroll
 * content, then hands the grid to RefreshGenealogyTree, which positions pooled role widgets and
 * connecting lines. Two counters, changed by buttons, limit the depth and the number of extra
 * partners. A history list lets the user step back and forth between people viewed earlier.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_Genealogy : UI_Base<UIRequest_Genealogy>
{
    /// <summary>
    /// Pixel spacing between grid columns and rows; a node at cell (x, y) is placed at (x *
    /// intervalWidth, y * intervalHeight) plus Offset.
    /// </summary>
    public float intervalWidth = 0f;
    public float intervalHeight = 0f;
    /// <summary>
    /// Margins added on each side when Refresh sizes the content.
    /// </summary>
    public float paddingX = 500f;
    public float paddingY = 300f;
    public Button btnClose;
    public Button nextButton;
    public Button lastButton;
    /// <summary>
    /// Position in histories of the person being shown; 0 is the most recently opened entry and
    /// higher values are older ones.
    /// </summary>
    public int index = 0;
    /// <summary>
    /// Viewed people, newest first; Refresh inserts at the front and drops entries ahead of index
    /// when a new person is opened.
    /// </summary>
    public List<Human> histories = new List<Human>();
    public RectTransform background;
    public RectTransform content;
    /// <summary>
    /// Template widgets; OnInitInternal adds them to the pools below as entry 0, and when more are
    /// needed they are cloned under the same parent.
    /// </summary>
    public UIPart_GenealogyRole genealogyRole;
    public UIPart_LineRenderer genealogyLine;
    public List<UIPart_GenealogyRole> genealogyRoleUIs = new List<UIPart_GenealogyRole>();
    public List<UIPart_LineRenderer> genealogyLineUIs = new List<UIPart_LineRenderer>();
    /// <summary>
    /// Starting values for CurShowGenealogyCount and CurShowLoverCount, copied in OnInitInternal.
    /// </summary>
    public int maxShowGenealogyCount = 0;
    public int maxShowLoverCount = 0;
    public TextMeshProUGUI maxShowGenealogyCountText;
    public TextMeshProUGUI maxShowLoverCountText;
    public Button btnPrevMaxShowGenealogyCount;
    public Button btnNextMaxShowGenealogyCount;
    public Button btnPrevMaxShowLoverCount;
    public Button btnNextMaxShowLoverCount;
    public Color bloodLineColor;
    public Color coupleLineColor;
    /// <summary>
    /// 父级，自己，同级的关系字典
    /// </summary>
    public Dictionary<Vector2Int, GenealogyNode> genealogyNodes = new Dictionary<Vector2Int, GenealogyNode>();
    /// <summary>
    /// Rebuilt by RefreshGenealogyTree to map each drawn node to its widget; the line-drawing pass
    /// uses it to find anchor points.
    /// </summary>
    public Dictionary<GenealogyNode, UIPart_GenealogyRole> genealogyUIs = new Dictionary<GenealogyNode, UIPart_GenealogyRole>();
    /// <summary>
    /// Shift applied to every widget position; Refresh resets it to zero before drawing.
    /// </summary>
    public Vector2 Offset { get; set; }
    /// <summary>
    /// Generations shown above and below the root; the buttons keep it at zero or more but set no
    /// upper bound.
    /// </summary>
    public int CurShowGenealogyCount { get; set; }
    /// <summary>
    /// Cap on partners added from the children's other parents, on top of the person's recorded
    /// Couples.
    /// </summary>
    public int CurShowLoverCount { get; set; }
    protected override void OnInitInternal()
    {
        // Seed the pools with the template instances so entry 0 reuses them instead of cloning.
        genealogyRoleUIs.Add(genealogyRole);
        genealogyLineUIs.Add(genealogyLine);
        btnClose.onClick.AddListener(() =>
        {
            UIManager.Instance.UnstackView<UI_Genealogy>();
        });
        // lastButton steps to an older entry (higher index) and nextButton to a newer one; both
        // pass _isReadHistory true, so the list itself stays unchanged.
        lastButton.onClick.AddListener(() =>
        {
            if (index < histories.Count - 1)
            {
                index++;
                Refresh(histories[index], true, false);
            }
        });
        nextButton.onClick.AddListener(() =>
        {
            if (index > 0)
            {
                index--;
                Refresh(histories[index], true, false);
            }
        });
        // Count buttons rebuild the current person without recentering. Because they pass
        // _isReadHistory false, any newer entries ahead of index are dropped, and CurHuman, now
        // first, is not inserted again.
        btnPrevMaxShowGenealogyCount.onClick.AddListener(() =>
        {
            CurShowGenealogyCount = Mathf.Max(CurShowGenealogyCount - 1, 0);
            Refresh(CurHuman, false, false);
        });
        btnNextMaxShowGenealogyCount.onClick.AddListener(() =>
        {
            CurShowGenealogyCount = Mathf.Max(CurShowGenealogyCount + 1, 0);
            Refresh(CurHuman, false, false);
        });
        btnPrevMaxShowLoverCount.onClick.AddListener(() =>
        {
            CurShowLoverCount = Mathf.Max(CurShowLoverCount - 1, 0);
            Refresh(CurHuman, false, false);
        });
        btnNextMaxShowLoverCount.onClick.AddListener(() =>
        {
            CurShowLoverCount = Mathf.Max(CurShowLoverCount + 1, 0);
            Refresh(CurHuman, false, false);
        });
        CurShowGenealogyCount = maxShowGenealogyCount;
        CurShowLoverCount = maxShowLoverCount;
    }
    protected override void OnOpenInternal()
    {
        // Each opening starts a fresh history with the requested target and recenters the content.
        histories.Clear();
        index = 0;
        Refresh(Request.Target, false, true);
    }
    /// <summary>
    /// 可以打开任意角色的族谱界面
    /// </summary>
    public Human CurHuman { get; set; }
    /// <summary>
    /// 刷新角色族谱
    /// </summary>
    /// <param name="_isReset"> recenter the genealogyRoot </param>
    public void Refresh(Human _human, bool _isReadHistory, bool _isReset)
    {
        //存储角色历史记录
        if (!_isReadHistory)
        {
            // Opening a new person discards entries newer than the current one. Example: histories
            // [C, B, A] with index 1 shows B; opening D removes C, giving [B, A], then inserts D,
            // giving [D, B, A] with index 0.
            if (index > 0)
            {
                histories.RemoveRange(0, index);
                index = 0;
            }

            // Insertion is skipped when the person is already at the front, so refreshing the same
            // person adds no duplicate.
            if (_human != histories.FirstOrDefault())
            {
                histories.Insert(0, _human);
            }
        }

        CurHuman = _human;
        genealogyNodes.Clear();

        // Column counters shared by the recursive builders; they must be zeroed before each build.
        m_maxDownX = 0;
        m_maxUpX = 0;

        //初始化族谱信息
        var rootNode = new GenealogyNode( _human, Vector2Int.zero);
        //节点更新
        genealogyNodes.Add(rootNode.point, rootNode);
        //递归获取角色族谱
        //top to buttom
        GetDownPart(rootNode, 0);
        // Runs after GetDownPart because root-row siblings are placed past m_maxDownX, to the
        // right of every spouse and descendant column.
        GetUpPart(rootNode, 0);

        // The root gets the self title; each configured rule then walks outward from the root to
        // tag matching relatives.
        rootNode.titles.Add(Config_Level.I.selfRelationTitle);

        foreach (var script in Config_Level.I.specialRelationshipTitles)
        {
            SetRelationshipTitle(rootNode.human, rootNode.human, 0, script);
        }

        #region 重置图片尺寸
        // Every column is zero or more, since both counters start at 0 and only grow, so only the
        // largest x matters; the height takes the deeper of the ancestor and descendant
        // generations.
        int maxCoupleWidth = 0; //族谱最大宽度
        int maxPositiveChildHeight = 0; //族谱正向最大高度
        int maxReverseChildHeight = 0; //族谱反向最大高度
        foreach (var genealogyNode in genealogyNodes.Keys)
        {
            if (genealogyNode.x > maxCoupleWidth)
            {
                maxCoupleWidth = genealogyNode.x;
            }
            if (genealogyNode.y > maxPositiveChildHeight)
            {
                maxPositiveChildHeight = genealogyNode.y;
            }
            if (genealogyNode.y < maxReverseChildHeight)
            {
                maxReverseChildHeight = genealogyNode.y;
            }
        }
        //获取最大宽度和最大高度
        float maxWidth = maxCoupleWidth;
        float maxHeight = Mathf.Max(maxPositiveChildHeight, Mathf.Abs(maxReverseChildHeight));
        if (_isReset)
        {
            content.anchoredPosition = Vector2.zero;
        }
        // Example: with a largest x of 4, intervalWidth 200 and paddingX 500, width is 4 * 2 * 200
        // + 2 * 500 = 2600; height is doubled the same way from the larger of the up and down
        // depths.
        content.sizeDelta = new Vector2(maxWidth * 2 * intervalWidth + paddingX * 2, maxHeight * 2 * intervalHeight + paddingY * 2);
        #endregion

        Offset = Vector2.zero;
        RefreshGenealogyTree();
    }
    int m_maxDownX = 0;
    int m_maxUpX = 0;
    private void GetDownPart(GenealogyNode _node, int _layer)
    {
        // Adds the node's partners to the right on its own row, chained by connectRight, and their
        // shared children one row below, recursing into each child. Partners are the recorded
        // Couples plus, up to CurShowLoverCount, other parents of the node's children. Example
        // with m_maxDownX 0: a spouse goes to (1, 0), and two shared children go to (1, -1) and
        // (2, -1).
        List<Human> newOtherParents = new List<Human>();
        List<Human> couples = _node.human.Couples.ToList();
        //获取配偶信息
        foreach (var child in _node.human.Children)
        {
            foreach (var parent in child.Parents)
            {
                // The check runs before every add, so although break only leaves the inner loop,
                // the number of extra partners never exceeds CurShowLoverCount; with 0 only
                // Couples appear.
                if (newOtherParents.Count >= CurShowLoverCount)
                {
                    break;
                }
                // Adding each extra parent to couples as well means a co-parent of several
                // children is added only once.
                if (parent != _node.human && !couples.Contains(parent))
                {
                    newOtherParents.Add(parent);
                    couples.Add(parent);
                }
            }
        }

        GenealogyNode pastNode = null;
        for (int i = 0; i < couples.Count; ++i)
        {
            Human newCouple = couples[i];

            m_maxDownX += 1;
            //将配偶加入树状表
            GenealogyNode newCoupleApp = new GenealogyNode(newCouple, new Vector2Int(m_maxDownX, _node.point.y));
            genealogyNodes.Add(newCoupleApp.point, newCoupleApp);
            // Partners form a chain: the first links from the node and each later one from the
            // previous partner, so couple lines run left to right.
            if (i == 0)
            {
                _node.connectRight.Add(newCoupleApp);
            }
            else
            {
                pastNode.connectRight.Add(newCoupleApp);
            }
            pastNode = newCoupleApp;

            //如果下一层数还在程序范围内
            if (_layer < CurShowGenealogyCount)
            {
                //检查子女
                List<Human> newChilds = newCouple.Children.Where(a => a.Parents.Contains(_node.human)).ToList();
                for (int n = 0; n < newChilds.Count; ++n)
                {
                    // The first child takes the partner's column and later children take new ones.
                    // The recursion below advances m_maxDownX past each child's own descendants,
                    // so siblings do not overlap them.
                    if (n > 0)
                    {
                        m_maxDownX += 1;
                    }
                    //将子女加入树状表
                    GenealogyNode newChildApp = new GenealogyNode(newChilds[n], new Vector2Int(m_maxDownX, _node.point.y - 1));
                    // The child links up to the blood parent, but it is the partner's node that
                    // lists the child in connectDown, so the drawn line starts at the partner's
                    // widget.
                    newChildApp.connectUp.Add(_node);
                    genealogyNodes.Add(newChildApp.point, newChildApp);
                    newCoupleApp.connectDown.Add(newChildApp);

                    GetDownPart(newChildApp, _layer + 1);
                }
            }
        }
    }
    private void GetUpPart(GenealogyNode _node, int _layer)
    {
        // Places the node's two parents one row up and recurses into each, then adds the node's
        // full siblings beside it on its row. Parent_0 reuses the current m_maxUpX column while
        // Parent_1 takes the next one, so the root's Parent_0 sits directly above it at (0, 1).
        // Depth follows the same layer rule as GetDownPart.
        GenealogyNode newParentApp_0 = null;
        if (_node.human.Parent_0 != null && _layer < CurShowGenealogyCount)
        {
            newParentApp_0 = new GenealogyNode(_node.human.Parent_0, new Vector2Int(m_maxUpX, _node.point.y + 1));
            genealogyNodes.Add(newParentApp_0.point, newParentApp_0);
            _node.connectUp.Add(newParentApp_0);
            newParentApp_0.connectDown.Add(_node);
            GetUpPart(newParentApp_0, _layer + 1);
        }
        GenealogyNode newParentApp_1 = null;
        if (_node.human.Parent_1 != null && _layer < CurShowGenealogyCount)
        {
            m_maxUpX += 1;
            newParentApp_1 = new GenealogyNode(_node.human.Parent_1, new Vector2Int(m_maxUpX, _node.point.y + 1));
            genealogyNodes.Add(newParentApp_1.point, newParentApp_1);
            _node.connectUp.Add(newParentApp_1);
            newParentApp_1.connectDown.Add(_node);
            GetUpPart(newParentApp_1, _layer + 1);
        }
        // Siblings are added only when both parents were placed; they are the children of Parent_0
        // who also list Parent_1, excluding the node itself.
        if (newParentApp_0 != null && newParentApp_1 != null)
        {
            List<Human> newBrothers = _node.human.Parent_0.Children.Where(a => a.Parents.Contains(_node.human.Parent_1) && a != _node.human).ToList();
            // Above the root row, siblings take the columns right after the node and push m_maxUpX
            // forward, so later ancestors start past them.
            if (_node.point.y != 0)
            {
                for (int brotherIndex = 0; brotherIndex < newBrothers.Count; ++brotherIndex)
                {
                    GenealogyNode newBrother = new GenealogyNode(newBrothers[brotherIndex], new Vector2Int(_node.point.x + brotherIndex + 1, _node.point.y));
                    genealogyNodes.Add(newBrother.point, newBrother);
                    newBrother.connectUp.Add(newParentApp_0);
                    newBrother.connectUp.Add(newParentApp_1);
                    newParentApp_0.connectDown.Add(newBrother);
                    newParentApp_1.connectDown.Add(newBrother);
                    if (newBrother.point.x > m_maxUpX)
                    {
                        m_maxUpX = newBrother.point.x;
                    }
                }
            }
            else
            {
                // On the root row, siblings go after m_maxDownX, which GetDownPart has already
                // finalized. Example: a spouse at column 1 and children reaching column 2 put two
                // siblings at (3, 0) and (4, 0).
                for (int brotherIndex = 0; brotherIndex < newBrothers.Count; ++brotherIndex)
                {
                    GenealogyNode newBrother = new GenealogyNode(newBrothers[brotherIndex], new Vector2Int(m_maxDownX + brotherIndex + 1, _node.point.y));
                    genealogyNodes.Add(newBrother.point, newBrother);
                    newBrother.connectUp.Add(newParentApp_0);
                    newBrother.connectUp.Add(newParentApp_1);
                    newParentApp_0.connectDown.Add(newBrother);
                    newParentApp_1.connectDown.Add(newBrother);
                }
            }
        }
    }
    /// <summary>
    /// 为了方位与range的界限，移除多余节点
    /// </summary>
    public void GetLimitPart()
    {
        // Iterating a copy lets nodes be removed from genealogyNodes inside the loop. Nodes beyond
        // CurShowGenealogyCount generations are dropped. So are nodes at or above the root row
        // that have no downward links, are not CurHuman and hang from a parent beyond the limit.
        // The removed columns are grouped by row in dic.
        List<GenealogyNode> nodes = genealogyNodes.Values.ToList();

        Dictionary<int, List<int>> dic = new Dictionary<int, List<int>>();
        for (int n = 0; n < nodes.Count; ++n)
        {
            GenealogyNode node = nodes[n];
            //清除边界节点线
            if (Mathf.Abs(node.point.y) > CurShowGenealogyCount)
            {
                genealogyNodes.Remove(node.point);
                if (!dic.ContainsKey(node.point.y))
                {
                    dic[node.point.y] = new List<int>();
                }
                dic[node.point.y].Add(node.point.x);
                continue;
            }
            else if (node.point.y >= 0)
            {
                bool clear = false;
                foreach (var up in node.connectUp)
                {
                    if (Mathf.Abs(up.point.y) > CurShowGenealogyCount && node.human != CurHuman && node.connectDown.Count == 0)
                    {
                        clear = true;
                        break;
                    }
                }
                if (clear)
                {
                    genealogyNodes.Remove(node.point);
                    if (!dic.ContainsKey(node.point.y))
                    {
                        dic[node.point.y] = new List<int>();
                    }
                    dic[node.point.y].Add(node.point.x);
                    continue;
                }
            }
        }
    }
    /// <summary>
    /// 检查双方关系的特殊标题
    /// </summary>
    /// <param name="_root"></param>
    /// <param name="_target"></param>
    /// <param name="_index"></param>
    /// <param name="_setting"></param>
    private void SetRelationshipTitle(Human _root, Human _target, int _index, RelationshipSetting _setting)
    {
        // Follows one step of the rule's chain from _target; each step is a Parent, Child or
        // Couple relation with an optional gender key, where null means any gender. Matches other
        // than the root recurse to the next step. At the last step they get the rule's title on
        // every node showing them, unless IsRelationship finds them directly tied to the root.
        // Example: steps [Parent, Child] reach the parents' other children.
        var currSetting = _setting.relationships[_index];
        switch (currSetting.value)
        {
            case SpecialRelationship.Parent:
                foreach (var child in _target.Parents)
                {
                    if (currSetting.key == null || child.Gender == currSetting.key)
                    {
                        if (child != _root)
                        {
                            if (_index == _setting.relationships.Count - 1)
                            {
                                if (!IsRelationship(child, _root, _setting.noRelationshipWithSelf))
                                {
                                    // titles is a HashSet, so a person reached by several paths
                                    // gets the title only once.
                                    genealogyNodes.Values.Where(a => a.human == child).ForEach(a => a.titles.Add(_setting.title));
                                }
                            }
                            else
                            {
                                SetRelationshipTitle(_root, child, _index + 1, _setting);
                            }
                        }
                    }
                }
                break;
            case SpecialRelationship.Child:
                foreach (var child in _target.Children)
                {
                    if (currSetting.key == null || child.Gender == currSetting.key)
                    {
                        if (child != _root)
                        {
                            if (_index == _setting.relationships.Count - 1)
                            {
                                if (!IsRelationship(child, _root, _setting.noRelationshipWithSelf))
                                {
                                    genealogyNodes.Values.Where(a => a.human == child).ForEach(a => a.titles.Add(_setting.title));
                                }
                            }
                            else
                            {
                                SetRelationshipTitle(_root, child, _index + 1, _setting);
                            }
                        }
                    }
                }
                break;
            case SpecialRelationship.Couple:
                foreach (var child in _target.Couples)
                {
                    if (currSetting.key == null || child.Gender == currSetting.key)
                    {
                        if (child != _root)
                        {
                            if (_index == _setting.relationships.Count - 1)
                            {
                                if (!IsRelationship(child, _root, _setting.noRelationshipWithSelf))
                                {
                                    genealogyNodes.Values.Where(a => a.human == child).ForEach(a => a.titles.Add(_setting.title));
                                }
                            }
                            else
                            {
                                SetRelationshipTitle(_root, child, _index + 1, _setting);
                            }
                        }
                    }
                }
                break;
            default:
                // Any other relation value ends the walk without a title.
                return;
        }
    }

    public bool IsRelationship(Human _self, Human _target, List<SerializableKeyValue<Config_Gender, SpecialRelationship>> _ships)
    {
        // Returns true when _self is directly a parent, child or partner of _target for any listed
        // entry whose gender key is null or matches _self; an empty list gives false.
        foreach (var setting in _ships)
        {
            switch (setting.value)
            {
                case SpecialRelationship.Parent:
                    if (_target.Parents.Contains(_self))
                    {
                        if (setting.key == null || _self.Gender == setting.key)
                        {
                            return true;
                        }
                    }
                    break;
                case SpecialRelationship.Child:
                    if (_target.Children.Contains(_self))
                    {
                        if (setting.key == null || _self.Gender == setting.key)
                        {
                            return true;
                        }
                    }
                    break;
                case SpecialRelationship.Couple:
                    if (_target.Couples.Contains(_self))
                    {
                        if (setting.key == null || _self.Gender == setting.key)
                        {
                            return true;
                        }
                    }
                    break;
            }
        }
        return false;
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        // Runs the request's close callback, if one was supplied, after the base close logic.
        Request.OnClose?.Invoke();
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();


        // The UIExit input closes the view in the same way as btnClose.
        if (UIManager.Instance.IsButtonDown("UIExit"))
        {
            UIManager.Instance.UnstackView<UI_Genealogy>();
        }

        // History buttons are hidden, not just disabled, when there is nothing further in that
        // direction.
        lastButton.interactable = index < histories.Count - 1;
        lastButton.gameObject.SetActive(lastButton.interactable);

        nextButton.interactable = index > 0;
        nextButton.gameObject.SetActive(nextButton.interactable);

        // The labels are refreshed every frame so they follow the counter changes made by the
        // buttons.
        maxShowGenealogyCountText.text = CurShowGenealogyCount.ToString();
        maxShowLoverCountText.text = CurShowLoverCount.ToString();
    }
    /// <summary>
    /// 更新族谱数据
    /// </summary>
    private void RefreshGenealogyTree()
    {
        // Widgets are pooled by index: entry n shows node n, clones are added when the pool runs
        // short, and surplus entries are hidden below.
        genealogyUIs.Clear();
        List<GenealogyNode> appList = genealogyNodes.Values.ToList();
        for (int n = 0; n < appList.Count; ++n)
        {
            if (n >= genealogyRoleUIs.Count)
            {
                genealogyRoleUIs.Add(Instantiate(genealogyRole, genealogyRole.transform.parent));
            }

            var node = appList[n];

            var role = genealogyRoleUIs[n];

            role.gameObject.SetActive(true);
            role.Setup(node);
            // The tooltip's name and description are read from the node's human only when the
            // detail is requested.
            role.eventTrigger.SetDetail(() =>
            {
                var text = node.human.unitLinker.GetDescription().Text;
                return new Detail()
                {
                    title = node.human.unitLinker.GetFullName(),
                    description = text
                };
            });
            // Clicking a person rebuilds the tree around them, recording history and recentering,
            // and also calls StartRead on the level HUD for that person.
            role.eventTrigger.OnPointerClick = (a) =>
            {
                Refresh(node.human, false, true);
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(node.human, false, false);
            };

            //设置族谱中的角色节点位置
            role.rect.anchoredPosition = (new Vector2(node.point.x * intervalWidth, node.point.y * intervalHeight) + Offset);
            genealogyUIs.Add(node, role);
        }
        for (int n = appList.Count; n < genealogyRoleUIs.Count; ++n)
        {
            genealogyRoleUIs[n].gameObject.SetActive(false);
        }

        // All lines are hidden first so GetLineRenderer, which takes the first inactive one,
        // reuses the pool from the start on each redraw.
        foreach (var lineApp in genealogyLineUIs)
        {
            lineApp.gameObject.SetActive(false);
        }
        //绘制族谱线
        foreach (var node in genealogyUIs.Keys)
        {
            // Anchor positions are read only after every widget is placed, and all of them are
            // converted into content space so the start and end points share one frame.
            Vector2 startDownPoint = GetRelativelyPos(genealogyUIs[node].downPoint, content);
            Vector2 startRightPoint = GetRelativelyPos(genealogyUIs[node].rightPoint, content);
            foreach (var child in node.connectDown)
            {
                if (genealogyUIs.ContainsKey(child))//只加载视口中的节点
                {
                    // Points are offsets from the line's origin, which is moved to the parent's
                    // down anchor, so the start is always zero.
                    var newLineApp = GetLineRenderer();
                    newLineApp.transform.position = genealogyUIs[node].downPoint.position;
                    newLineApp.points.Clear();
                    newLineApp.color = bloodLineColor;
                    var endUpPoint = GetRelativelyPos(genealogyUIs[child].upPoint, content);

                    var p1 = Vector2.zero;          //起点
                    var p2 = endUpPoint - startDownPoint;   //终点
                    var p3 = Vector2.zero;  //第二个控制点
                    var p4 = Vector2.zero;  //第三个控制点


                    // A parent and child in different columns get an elbow with two bend points
                    // halfway down. Example: an end offset of (200, -300) gives bends at (0, -150)
                    // and (200, -150); in the same column the line drops straight.
                    if (node.point.x != child.point.x)  //如果两个节点不处于同一Y轴，用四个点来绘制曲线
                    {
                        p3 = new Vector2(p1.x, p2.y + (p1.y - p2.y) / 2);
                        p4 = new Vector2(p2.x, p2.y + (p1.y - p2.y) / 2);
                    }


                    newLineApp.AddPoint(p1);

                    if (node.point.x != child.point.x)
                    {
                        newLineApp.AddPoint(p3);
                        newLineApp.AddPoint(p4);
                    }
                    newLineApp.AddPoint(p2);
                }


            }
            foreach (var couple in node.connectRight)
            {
                // Partner lines run straight from this widget's right anchor to the partner's left
                // anchor.
                var newLineApp = GetLineRenderer();
                newLineApp.transform.position = genealogyUIs[node].rightPoint.position;
                newLineApp.points.Clear();

                newLineApp.color = coupleLineColor;

                var endLeftPoint = GetRelativelyPos(genealogyUIs[couple].leftPoint, content);


                Vector2 p1 = Vector2.zero; //起点
                Vector2 p2 = endLeftPoint - startRightPoint; //终点

                newLineApp.AddPoint(p1);
                newLineApp.AddPoint(p2);
            }
        }
    }
    /// <summary>
    /// 获取连线
    /// </summary>
    /// <returns></returns>
    public UIPart_LineRenderer GetLineRenderer()
    {
        // Reuses the first hidden pooled line, or else clones the template under its parent and
        // adds it to the pool; the returned line is always activated.
        UIPart_LineRenderer line = genealogyLineUIs.Find(a => !a.gameObject.activeSelf);
        if (line == null)
        {
            line = Instantiate(genealogyLine, genealogyLine.transform.parent);
            genealogyLineUIs.Add(line);
        }
        line.gameObject.SetActive(true);
        return line;
    }
    /// <summary>
    /// 查找目标节点在面板content中的坐标
    /// </summary>
    /// <param name="_target"></param>
    /// <param name="_parent"></param>
    /// <returns></returns>
    public Vector2 GetRelativelyPos(Transform _target, RectTransform _parent)
    {
        // Projects the target's world position to the screen through the UI camera, then back into
        // _parent's local rectangle space, so anchors under different parents can be compared.
        Vector3 worldPos = _target.position;
        Vector3 viewPos = UIManager.Instance.ViewCamera.WorldToScreenPoint(worldPos);
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_parent, viewPos, UIManager.Instance.ViewCamera, out pos);
        return pos;
    }
}

/// <summary>
/// One placed person in the tree: its grid cell, the link sets used for drawing (connectDown,
/// connectRight) and by GetLimitPart (connectUp), and its titles. The class defines no equality
/// members, so nodes are compared by reference as dictionary keys, and the HashSets keep links and
/// titles free of duplicates.
/// </summary>
public class GenealogyNode
{
    public Human human;//角色数据
    /// <summary>
    /// Grid cell: x is the column, and y is the generation relative to the root, positive for
    /// ancestors.
    /// </summary>
    public Vector2Int point;
    public HashSet<GenealogyNode> connectUp = new HashSet<GenealogyNode>();
    public HashSet<GenealogyNode> connectDown = new HashSet<GenealogyNode>();
    public HashSet<GenealogyNode> connectRight = new HashSet<GenealogyNode>();
    public HashSet<Config_Text> titles = new HashSet<Config_Text>();//角色称谓
    public GenealogyNode(Human _human, Vector2Int _point)
    {
        human = _human;
        point = _point;
    }
}
