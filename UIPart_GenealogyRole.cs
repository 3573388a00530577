/*
 * Displays one genealogy node as a role card with the human's sprite and a name label. The four
 * exposed RectTransforms give fixed points on the card. Awake fills rect and eventTrigger from
 * this GameObject.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;

public class UIPart_GenealogyRole : MonoBehaviour
{
    public Image roleRenderer;
    public Text roleName;
    public RectTransform rect;

    public GenealogyNode GenealogyNode { get; set; }

    public UIPart_EventTrigger eventTrigger;
    public RectTransform downPoint;
    public RectTransform upPoint;
    public RectTransform leftPoint;
    public RectTransform rightPoint;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        eventTrigger = GetComponent<UIPart_EventTrigger>();
    }

    public void Setup(GenealogyNode _node)
    {
        GenealogyNode = _node;
        roleRenderer.sprite = GenealogyNode.human.unitLinker.Sprite;
        var level = GenealogyNode.human.World;
        string title = "";
        title = GenealogyNode.human.DisplayName;
        foreach (var titleItem in GenealogyNode.titles)
        {
            // Each title is added on its own line in parentheses; e.g. name "A" with titles X and
            // Y gives "A\n(X)\n(Y)".
            title += "\n(" + titleItem.Text.Text + ")";
        }

        roleName.text = title;
    }
}
