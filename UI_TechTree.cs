/*
 * Draws one society's research tree from pooled node and line widgets and lets the player pick a
 * research node for that society. OnInitInternal collects the pools from child components and
 * wires the society toggles and node clicks. OnOpenInternal labels the toggles, keeps or picks a
 * selected society and calls RefreshTechTree. RefreshTechTree lays the nodes on a grid, fills
 * their hover text and draws straight and elbow lines, with ConnectNode walking the tree and
 * GetLineRenderer taking lines from the pool. ConnectDict, selectSociety and the pools are shared
 * with OnUpdateInternal, which redraws probabilities, blocked overlays and hints every frame.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameModules.DtAnim;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Carries the callback that OnCloseInternal runs when the tree view closes.
/// </summary>
public class UIRequest_TechTree : UIRequest
{
    public Action OnClose { get; set; }
}

public class UI_TechTree : UI_Base<UIRequest_TechTree>
{
    /// <summary>
    /// Grid spacing, in content units, for one step of a node's config.pos x and y. Node positions,
    /// content size, the ban mask and the line bends are all derived from these.
    /// </summary>
    public float       intervalWidth;
    public float       intervalHeight;
    /// <summary>
    /// Line colours chosen per target node in GetLineRenderer: one for an active target, one for a
    /// target whose in-nodes are all active, and one for every other target.
    /// </summary>
    public Color       activeLineColor;
    public Color       disactiveLineColor;
    public Color       highlightLineColor;
    public TextMeshProUGUI title;
    public TextMeshProUGUI warningText;
    public TextMeshProUGUI processText;
    public Button      btnClose;
    public RectTransform background;
    public RectTransform content;
    public GameObject  treeBottom;
    public TextMeshProUGUI bottomText;
    public List<Toggle>           societyToggles;
    public List<UIPart_TechNode>  techNodeUIs;
    public List<UIPart_LineRenderer> techNodeLineUIs;
    public RectTransform          banMask;

    /// <summary>
    /// Out-node to in-nodes pairs that already have a line in the current build. It is cleared at
    /// the start of RefreshTechTree.
    /// </summary>
    public Dictionary<TechNode, List<TechNode>> ConnectDict { get; } =
        new Dictionary<TechNode, List<TechNode>>();

    public Society selectSociety;
    /// <summary>
    /// Built fresh on each read: living societies ordered by id, limited to IsOlympion ones outside
    /// sandbox mode. Toggle i stands for element i of this list.
    /// </summary>
    public List<Society> Societies =>
        Level.I.societyControl.societies
            .Where(a => a.isAlive && (Level.I.IsSandBox || a.IsOlympion))
            .OrderBy(a => a.id).ToList();

    /// <summary>
    /// Holds the warning fade, so a new click can kill the running one before starting over.
    /// </summary>
    public Sequence sequence;
    /// <summary>
    /// The first widget after the last used node. It is shown as the root that the x = 0 nodes
    /// connect from.
    /// </summary>
    private UIPart_TechNode firstNode;

    protected override void OnInitInternal()
    {
        // The serialized lists are replaced by every matching child component in hierarchy order,
        // so pool sizes and toggle order follow the scene hierarchy.
        this.societyToggles  = GetComponentsInChildren<Toggle>().ToList();
        this.techNodeUIs     = GetComponentsInChildren<UIPart_TechNode>().ToList();
        this.techNodeLineUIs = GetComponentsInChildren<UIPart_LineRenderer>().ToList();

        this.btnClose.onClick.AddListener(() => { UIManager.Instance.UnstackView<UI_TechTree>(); });
        
        for (int i = 0; i < this.societyToggles.Count; i++)
        {
            Toggle toggle = this.societyToggles[i];
            toggle.onValueChanged.AddListener(a =>
            {
                if (a)
                {
                    // Only a toggle turning on changes the selection. Its position in the list
                    // picks the society, and toggles beyond the society count do nothing.
                    int index = this.societyToggles.IndexOf(toggle);
                    if (index < this.Societies.Count)
                    {
                        this.selectSociety = this.Societies[index];
                        this.RefreshTechTree();
                    }
                }
            });
        }
        
        for (int i = 0; i < this.techNodeUIs.Count; i++)
        {
            UIPart_TechNode ui = this.techNodeUIs[i];
            // The click handler is added alongside any handler already on the trigger rather than
            // replacing it.
            ui.eventTrigger.OnPointerClick =
                (Action<PointerEventData>)Delegate.Combine(ui.eventTrigger.OnPointerClick,
                    new Action<PointerEventData>(a =>
                    {
                        // Clicks do nothing on active nodes, on nodes whose config the level bans,
                        // and in sandbox mode.
                        if (ui.TechNode.isActive || Config_Level.I.banTechNodes.Contains(ui.TechNode.config) || Level.I.IsSandBox) return;
                        // A society without an IsOlympion current faith, or not allowed to pick
                        // now, gets the background's DtAnimWrapper replay and the warning instead
                        // of the popup.
                        if (this.selectSociety.currentFaith == null || !this.selectSociety.currentFaith.IsOlympion || !this.selectSociety.isCanSelectTechNode)
                        {
                            background.GetComponent<DtAnimWrapper>().Replay();
                            if (this.sequence != null) this.sequence.Kill();
                            this.sequence = DOTween.Sequence();
                            // The warning fades in over 0.2 s, stays for 2 s and fades out over
                            // 0.5 s. SetUpdate(true) runs it independently of Time.timeScale.
                            this.sequence.Append(warningText.DOFade(1, 0.2f));
                            this.sequence.AppendInterval(2f);
                            this.sequence.Append(warningText.DOFade(0, 0.5f));
                            this.sequence.SetUpdate(true);
                            this.sequence.Play();
                            warningText.text = Config_LocalizedText.I.uiNotReadyToSelect.Text.Text;
                        }
                        else
                        {
                            UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
                            {
                                Content   = Config_LocalizedText.I.uiTechNodeSelectPopup.Text.Text,
                                OnConfirm = () =>
                                {
                                    // Clearing the flag first uses up this pick, so the redraw
                                    // below hides the tip and later clicks show the warning until
                                    // the flag is set again.
                                    selectSociety.isCanSelectTechNode = false;
                                    selectSociety.SelectResearchTechNode(ui.TechNode, 0, new List<TechNode>());
                                    this.RefreshTechTree();
                                    UIManager.Instance.UnstackView<UI_Popup>();
                                    if (Config_Level.I.techNodeSelectSound != null)
                                        SoundManager.Instance.PlaySoundEffect(Config_Level.I.techNodeSelectSound);
                                },
                                OnCancel = () =>
                                {
                                    UIManager.Instance.UnstackView<UI_Popup>();
                                }
                            });
                        }
                    }));
        }
    }

    protected override void OnOpenInternal()
    {
        // Read once, so the toggles, the kept selection and its index all refer to the same list.
        var societies = Societies;
        for (int i = 0; i < this.societyToggles.Count; i++)
        {
            if (i < societies.Count)
            {
                this.societyToggles[i].gameObject.SetActive(true);
                this.societyToggles[i].GetComponentInChildren<TextMeshProUGUI>().text = societies[i].DisplayName;
                // Label colour is the empty-faith colour when there is no faith, the default
                // paganism colour for a faith marked isPaganism, and otherwise the faith's own
                // colour.
                this.societyToggles[i].GetComponentInChildren<TextMeshProUGUI>().color =
                    societies[i].currentFaith != null
                        ? societies[i].currentFaith.isPaganism
                            ? Config_Level.I.defaultPaganismFaith.color
                            : societies[i].currentFaith.color
                        : Config_Level.I.emptyFaith.color;
            }
            else
            {
                this.societyToggles[i].gameObject.SetActive(false);
            }
        }
        // A kept selection that is no longer listed is dropped, and the first society is picked
        // instead. The WithoutNotify setters avoid a second rebuild from the toggle listener,
        // since the tree is rebuilt explicitly below.
        if (selectSociety != null && !societies.Contains(selectSociety)) selectSociety = null;
        if (selectSociety == null)
        {
            if (societies.Count > 0)
            {
                selectSociety = societies[0];
                societyToggles[0].SetIsOnWithoutNotify(true);
            }
        }
        else
        {
            societyToggles[societies.IndexOf(selectSociety)].SetIsOnWithoutNotify(true);
        }

        // With no society the content is hidden, and RefreshTechTree, which needs a selected
        // society, is not run.
        content.gameObject.SetActive(selectSociety!=null);
        if(selectSociety!=null)RefreshTechTree();

        warningText.text = "";
        processText.text = "";
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        Request.OnClose?.Invoke();
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        title.text = selectSociety != null
            ? Config_LocalizedText.I.uiTechTree.Text.Text + "-" + selectSociety.DisplayName
            : Config_LocalizedText.I.uiNoSociety.Text.Text;
        
        if(selectSociety!=null)
        {
            // Probabilities are fetched every frame. A node shows floor(p * 100) capped at 100, so
            // 0.456 shows 45% and 1.2 shows 100%. A node missing from the result shows nothing.
            var probs = selectSociety.GetTechNodeResearchProb();
            for (int i = 0; i < this.techNodeUIs.Count; i++)
            {
                UIPart_TechNode ui = this.techNodeUIs[i];
                if (ui.gameObject.activeInHierarchy)
                {
                    ui.Refresh();
                    if (ui.TechNode!=null && probs.ContainsKey(ui.TechNode))
                        ui.prob.text = Mathf.Min(Mathf.FloorToInt(probs[ui.TechNode] * 100),100).ToString() + "%";
                    else 
                        ui.prob.text = "";
                }
                // The blocked overlay needs a missing resource or building and also needs the node
                // to be in the probability result.
                if (ui.TechNode != null)
                    ui.disable.gameObject.SetActive((selectSociety.IsResearchResourcesNotEnough(ui.TechNode) || selectSociety.IsResearchBuildingNotReady(ui.TechNode))
                                                     && probs.ContainsKey(ui.TechNode));
            }
        }

        if (UIManager.Instance.IsButtonDown("UIExit"))
        {
            UIManager.Instance.UnstackView<UI_TechTree>();
        }

        // The bottom tip shows only while the selected society is IsOlympion and may pick a node.
        treeBottom.SetActive(selectSociety != null && selectSociety.IsOlympion && selectSociety.isCanSelectTechNode);
        if(treeBottom.gameObject.activeSelf)
            bottomText.text = Config_LocalizedText.I.uiTreeSelectTip.Text.Text;

        // Marks every society that may pick a node. The loop expects at least as many toggles as
        // societies and a child named NewTip on each toggle.
        for (int i = 0; i < Societies.Count; i++)
        {
            this.societyToggles[i].transform.Find("NewTip").gameObject.SetActive(Societies[i].IsOlympion&&Societies[i].isCanSelectTechNode);
        }
    }

    /// <summary>
    /// Rebuilds the layout for selectSociety. It hides all lines and places one pooled widget per
    /// node. It then draws lines from the root and along rows, and, through ConnectNode, across
    /// rows. It needs a non-empty techNodes list for Min and Max, plus at least one spare node
    /// widget for the root.
    /// </summary>
    private void RefreshTechTree()
    {
        this.ConnectDict.Clear();
        foreach (UIPart_LineRenderer line in techNodeLineUIs)
        {
            line.gameObject.SetActive(false);
        }
        List<TechNode> techNodes = selectSociety.techNodes;
        int minX = techNodes.Min(a => a.config.pos.x);
        int maxX = techNodes.Max(a => a.config.pos.x);
        int maxY = techNodes.Max(a => a.config.pos.y);
        // Content is sized to the grid and offset centres it. With maxX 4, maxY 3, intervalWidth
        // 200 and intervalHeight 100, content is 1000 by 300 and offset is (-380, -128). A node at
        // (2, 1) then sits at (20, -128) and one at (2, 3) at (20, 72).
        content.sizeDelta = new Vector2((maxX) * intervalWidth+200, maxY * intervalHeight);
        Vector2 offset = new Vector2(-(maxX * intervalWidth) / 2+20, -(maxY * intervalHeight) / 2+22);
        Dictionary<TechNode, UIPart_TechNode> nodeDict = new Dictionary<TechNode, UIPart_TechNode>();
        banMask.gameObject.SetActive(Config_Level.I.banTechNodes.Count > 0);
        // The ban mask width counts the columns after banTechNodeLayer + 1. With maxX 6, layer 2
        // and intervalWidth 200, it is 3 * 200 + 180 = 780.
        banMask.sizeDelta = new Vector2((maxX - Config_Level.I.banTechNodeLayer - 1) * intervalWidth + 180, 400);
        for (int i = 0; i < techNodeUIs.Count; i++)
        {
            UIPart_TechNode ui = techNodeUIs[i];
            if (i < techNodes.Count)
            {
                TechNode node = techNodes[i];
                ui.gameObject.SetActive(true);
                ui.Setup(node);
                ui.order.SetActive(false);
                // Tooltip details are built when requested, so resource lines reflect the society
                // at that moment. Details and refDetails are paired by index, and each resource
                // detail gets the society's own resource description appended.
                ui.GetComponent<UIPart_EventTrigger>().SetDetail(null, (() =>
                {
                    List<Detail> details = node.config.GetSecDetails();
                    List<Config_Detail> refDetails = new List<Config_Detail>();
                    node.config.GetRefDetails(node.config, ref refDetails);
                    for (int j = 0; j < refDetails.Count; j++)
                    {
                        if (refDetails[j] is Config_Resource resource)
                        {
                            var d = details[j];
                            d.description += "\n" + resource.GetSocietyResourceDes(selectSociety);
                        }
                    }
                    return details;
                }));
                UIPart_EventTrigger eventTrigger = ui.GetComponent<UIPart_EventTrigger>();
                // SetDetail above has just replaced the trigger's enter and exit handlers, so each
                // rebuild leaves one detail handler and one of these on the widget.
                eventTrigger.OnPointerEnter =
                    (Action<PointerEventData>)Delegate.Combine(eventTrigger.OnPointerEnter,
                        new Action<PointerEventData>(a =>
                        {
                            processText.gameObject.SetActive(true);
                            this.processText.text = "";
                            // Each required resource shows current/needed stock, green once
                            // current reaches the requirement: needing 5 with 3 held gives a red
                            // 3/5. Each required building counts as met when the society occupies
                            // at least one.
                            if (node.config.needResources.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(this.processText.text)) this.processText.text += "; ";
                                int index = 0;
                                LocalizeText text = new LocalizeText();
                                foreach (var kv in node.config.needResources)
                                {
                                    text.content += "{" + index.ToString() + "}";
                                    text.AddSubText(index.ToString(),kv.key.DisplayName);
                                    index++;
                                    int current = selectSociety.resourceMarkets[kv.key.index].existingQuantity;
                                    if (current >= kv.value) text.content += $"(<color=#00FF00>{current}</color>/{kv.value})";
                                    else text.content += $"(<color=#FF0000>{current}</color>/{kv.value})";
                                    if (index < node.config.needResources.Count)
                                        text.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                                }
                                this.processText.text +=
                                    Config_LocalizedText.I.uiResearchResourcesNotEnough.Text.Text + ":"+text.Text;
                            }

                            if (node.config.needBuilding.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(this.processText.text)) this.processText.text += "; ";

                                int index = 0;
                                LocalizeText text = new LocalizeText();
                                foreach (var building in node.config.needBuilding)
                                {
                                    text.content += "{" + index.ToString() + "}";
                                    text.AddSubText(index.ToString(),building.DisplayName);
                                    index++;
                                    int cur = selectSociety.occupyBuildingDatas.ContainsKey(building)
                                        ? selectSociety.occupyBuildingDatas[building].Count
                                        : 0;
                                    if(cur>0)text.content += $"(<color=#00FF00>{cur}</color>/1)";
                                    else text.content += $"(<color=#FF0000>{cur}</color>/1)";
                                    if (index < node.config.needBuilding.Count)
                                        text.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                                }
                                this.processText.text +=
                                    Config_LocalizedText.I.uiResearchBuildingNotReady.Text.Text + ":"+text.Text;
                            }
                            // Lists the resource of every GetResources effect in the node's
                            // society abilities, taken from parameter 1. Each one is followed by
                            // its stock colour text from Config_Resource.GetStockColor.
                            LocalizeText resource = new LocalizeText();
                            int resourceNumber = 0;
                            foreach (var ability in node.config.societyAbilities)
                            {
                                foreach (var refs in ability.effectEntries.entryRefs)
                                {
                                    foreach (var entry in refs.value.onceEffectToSocietyEntries)
                                    {
                                        if (entry.Type == OnceEffectToSocietyType.GetResources)
                                        {
                                            var defaultResource = entry.parameters[1].Resource;
                                            var text = Config_LocalizedText.I.uiNow.Text;
                                            text.AddSubText("0",defaultResource.DisplayName);
                                            if (!string.IsNullOrEmpty(resource.content)) resource.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                                            resource.content += "{" + resourceNumber.ToString() + "}";
                                            resource.AddSubText(resourceNumber.ToString(), text);
                                            resourceNumber++;
                                            var current = selectSociety.resourceMarkets[defaultResource.index].existingQuantity;
                                            int limit = defaultResource.GetNormalPriceStock(selectSociety.humans.Count);
                                            resource.content += "(" + Config_Resource.GetStockColor(defaultResource, selectSociety.resourceMarkets[defaultResource.index], selectSociety.humans.Count) + ")";
                                        }
                                    }
                                }
                            }
                            // Parts are joined with "; " only when text already precedes them.
                            if (!string.IsNullOrEmpty(this.processText.text)) this.processText.text += "; ";
                            this.processText.text += resource.Text;
                        }));
                UIPart_EventTrigger eventTrigger1 = ui.GetComponent<UIPart_EventTrigger>();
                // Leaving the node hides the text that entering showed.
                eventTrigger1.OnPointerExit =
                    (Action<PointerEventData>)Delegate.Combine(eventTrigger1.OnPointerExit,
                        new Action<PointerEventData>(a => { this.processText.gameObject.SetActive(false); }));
                ui.GetComponent<RectTransform>().anchoredPosition =
                    offset + new Vector2(node.config.pos.x * intervalWidth, (node.config.pos.y - 1) * intervalHeight);
                nodeDict.Add(node, ui);
            }
            else
            {
                ui.gameObject.SetActive(false);
            }
        }

        // The root widget is placed one column left of x 0, at the height of a row-4 node: offset
        // + (-intervalWidth, 3 * intervalHeight).
        this.firstNode = techNodeUIs[techNodes.Count];
        this.firstNode.gameObject.SetActive(true);
        this.firstNode.GetComponent<UIPart_EventTrigger>().SetDetail(null,null,DetailDirection.Up);
        this.firstNode.GetComponent<RectTransform>().anchoredPosition =
            offset + new Vector2(-1 * intervalWidth, 3 * intervalHeight);
        foreach (var node in techNodes)
        {
            if (node.config.pos.x == 0)
            {
                // Root lines pass null as the out node, so they are not entered in ConnectDict.
                UIPart_LineRenderer line = GetLineRenderer(null,node);
                line.transform.position = this.firstNode.outMiddlePoint.position;
                line.points.Clear();
                // Line points are in content-local space relative to the start anchor, where the
                // line object is placed. The first point is therefore zero and the last is the end
                // anchor minus the start.
                var point0 = GetRelativelyPos(this.firstNode.outMiddlePoint, content);
                var point1 = GetRelativelyPos(nodeDict[node].inMiddlePoint, content);
                Vector2 up = Vector3.zero;
                Vector2 end = point1 - point0;
                line.AddPoint(up);
                line.AddPoint(end);
            }

            // A same-row successor gets a straight line here. ConnectNode only walks through such
            // pairs without drawing.
            TechNode nextNode = node.outNodes.Find(a => a.config.pos.y == node.config.pos.y);
            if (nextNode != null)
            {
                var transform0 = nodeDict[node].outMiddlePoint;
                var transform1 = nodeDict[nextNode].inMiddlePoint;
                UIPart_LineRenderer line = GetLineRenderer(node,nextNode);
                line.transform.position = transform0.position;
                line.points.Clear();
                var point0 = GetRelativelyPos(transform0, content);
                var point1 = GetRelativelyPos(transform1, content);
                Vector2 up = Vector3.zero;
                Vector2 end = point1 - point0;
                line.AddPoint(up);
                line.AddPoint(end);
            }
        }

        // Walks from every node in the leftmost column, top row first. Nodes not reachable from
        // that column through outNodes get no cross-row lines.
        for (int i = maxY; i >= 0; i--)
        {
            Vector2Int point = new Vector2Int(minX, i);
            TechNode node = techNodes.Find(a => a.config.pos == point);
            if (node != null)
            {
                ConnectNode(nodeDict[node],nodeDict);
            }
        }

        foreach (var ui in techNodeUIs)
        {
            if (ui.gameObject.activeSelf)
            {
                // The probability label moves to the widget's returned anchor when there is one.
                // This runs after all lines are drawn.
                RectTransform t = ui.GetProbPos();
                if(t!=null)
                    ui.prob.transform.position = t.transform.position;
            }
        }
    }

    /// <summary>
    /// Draws elbow lines from a node to each out-node on another row and recurses into out-nodes,
    /// rightmost first. Shared descendants are visited once per path, and ConnectDict keeps them
    /// from getting repeat lines.
    /// </summary>
    public void ConnectNode(UIPart_TechNode _nodeUI, Dictionary<TechNode, UIPart_TechNode> _nodeDict)
    {
        TechNode rootNode = _nodeUI.TechNode;
        foreach (var node in rootNode.outNodes.OrderByDescending(a=>a.config.pos.x))
        {
            if (rootNode.config.pos.y == node.config.pos.y)
            {
                ConnectNode(_nodeDict[node],_nodeDict);
                continue;
            }

            // An upward target is left from an out-up anchor and entered at the target's in-down
            // anchor; a downward one uses out-down and in-up. upOffset is the chosen out anchor's
            // index plus one.
            int upOffset = 0;
            RectTransform outPoint = null;
            if (node.config.pos.y > rootNode.config.pos.y)
            {
                outPoint = _nodeDict[rootNode].GetOutUpNodePoint();
                upOffset = _nodeDict[rootNode].outUpPoints.IndexOf(outPoint)+1;
            }
            else if (node.config.pos.y < rootNode.config.pos.y)
            {
                outPoint = _nodeDict[rootNode].GetOutDownNodePoint();
                upOffset = _nodeDict[rootNode].outDownPoints.IndexOf(outPoint)+1;
            }

            // When either anchor is missing, the edge is skipped and its target is not walked from
            // here.
            if (outPoint == null) continue;
            Vector2 point0 = GetRelativelyPos(outPoint, content);
            RectTransform inPoint = null;
            if (node.config.pos.y > rootNode.config.pos.y)
            {
                inPoint = _nodeDict[node].GetInDownNodePoint();
            }
            else if (node.config.pos.y < rootNode.config.pos.y)
            {
                inPoint = _nodeDict[node].GetInUpNodePoint();
            }

            if (inPoint == null)
                continue;
            Vector2 point1 = GetRelativelyPos(inPoint, content);
            // ConnectDict keeps a pair that is reached by several paths from getting a second
            // line; its anchors are taken only with the line it draws.
            if (!this.ConnectDict.ContainsKey(rootNode) || !this.ConnectDict[rootNode].Contains(node))
            {
                _nodeDict[rootNode].outNodeDict.Add(outPoint);
                _nodeDict[node].inNodeDict.Add(inPoint);
                UIPart_LineRenderer line = GetLineRenderer(rootNode, node);
                line.transform.position = outPoint.position;
                line.points.Clear();
                Vector2 up = Vector3.zero;
                Vector2 end = point1 - point0;
                // The bend runs along the start row to a point intervalWidth / 4, plus 4 units per
                // upOffset, short of the end, then vertically, then on to the end. With end (200,
                // -100), intervalWidth 200 and upOffset 2, the bend sits at x 142.
                Vector2 middle0 = new Vector2(end.x - up.x - intervalWidth / 4 - upOffset*4, up.y);
                Vector2 middle1 = new Vector2(end.x - up.x - intervalWidth / 4 -upOffset*4, end.y);
                line.AddPoint(up);
                line.AddPoint(middle0);
                line.AddPoint(middle1);
                line.AddPoint(end);
            }
            ConnectNode(_nodeDict[node], _nodeDict);
        }
    }

    /// <summary>
    /// Takes the first inactive pooled line, colours it by the target node and, with a non-null out
    /// node, records the pair in ConnectDict. First throws when every pooled line is active, so the
    /// pool must hold enough lines for a whole tree.
    /// </summary>
    public UIPart_LineRenderer GetLineRenderer(TechNode _outNode, TechNode _inNode)
    {
        UIPart_LineRenderer line = techNodeLineUIs.First(a => !a.gameObject.activeSelf);
        if (line != null)
        {
            line.gameObject.SetActive(true);
            if (_inNode.isActive) line.color = this.activeLineColor;
            else if (_inNode.inNodes.All(a => a.isActive)) line.color = this.highlightLineColor;
            else line.color = this.disactiveLineColor;
            if (_outNode != null)
            {
                if (!this.ConnectDict.ContainsKey(_outNode))
                {
                    this.ConnectDict.Add(_outNode,new List<TechNode>());
                }
                this.ConnectDict[_outNode].Add(_inNode);
            }
        }

        return line;
    }

    /// <summary>
    /// Converts a transform's world position through the view camera into screen space, then into
    /// _parent's local rectangle space, so anchors on different widgets share one coordinate frame.
    /// </summary>
    public Vector2 GetRelativelyPos(Transform _target, RectTransform _parent)
    {
        Vector3 worldPos = _target.position;

        Vector3 screenPos = UIManager.Instance.ViewCamera.WorldToScreenPoint(worldPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_parent, screenPos,
            UIManager.Instance.ViewCamera, out Vector2 localPos);
        return localPos;
    }
}
