using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One node of the research tree: icon, name, progress and the anchors that the tree's lines start
/// from and end at. Each up or down anchor takes one line per Setup.
/// </summary>
public class UIPart_TechNode : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public Image iconImage;
    public TextMeshProUGUI nameText;
    public Image progressImage;
    public GameObject activeObj;
    public TextMeshProUGUI prob;
    public GameObject order;
    public Image disable;

    public RectTransform inMiddlePoint;
    public RectTransform outMiddlePoint;
    public List<RectTransform> inUpPoints;
    public List<RectTransform> inDownPoints;
    public List<RectTransform> outUpPoints;
    public List<RectTransform> outDownPoints;

    // Anchors already taken by a line.
    public HashSet<RectTransform> inNodeDict = new HashSet<RectTransform>();
    public HashSet<RectTransform> outNodeDict = new HashSet<RectTransform>();

    public TechNode TechNode { get; private set; }

    /// <summary>
    /// Frees all anchors, since the tree redraws every line after setting up its nodes.
    /// </summary>
    public void Setup(TechNode _techNode)
    {
        TechNode = _techNode;
        inNodeDict.Clear();
        outNodeDict.Clear();
        iconImage.sprite = TechNode.config.icon;
        nameText.text = TechNode.config.DisplayName.Text;
        Refresh();
    }

    /// <summary>
    /// The tree's root widget stands for no node and has nothing to show.
    /// </summary>
    public void Refresh()
    {
        if (TechNode == null) return;
        activeObj.SetActive(TechNode.isActive);
        progressImage.fillAmount = TechNode.currentProgress / TechNode.config.CostTime;
    }

    // Each returns the first free anchor of its side, or null when all are taken.
    public RectTransform GetOutUpNodePoint() => GetFreePoint(outUpPoints, outNodeDict);
    public RectTransform GetOutDownNodePoint() => GetFreePoint(outDownPoints, outNodeDict);
    public RectTransform GetInUpNodePoint() => GetFreePoint(inUpPoints, inNodeDict);
    public RectTransform GetInDownNodePoint() => GetFreePoint(inDownPoints, inNodeDict);

    /// <summary>
    /// The chance label goes to the first out anchor, up side first, that no line leaves from, so it
    /// never covers a line; null when every one is taken.
    /// </summary>
    public RectTransform GetProbPos() => GetFreePoint(outUpPoints.Concat(outDownPoints), outNodeDict);

    private static RectTransform GetFreePoint(IEnumerable<RectTransform> _points, HashSet<RectTransform> _takenPoints)
    {
        return _points.FirstOrDefault(a => !_takenPoints.Contains(a));
    }
}
