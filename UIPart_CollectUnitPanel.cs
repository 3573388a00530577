/*
 * Shows the player's collected readables as a pooled list of widgets. The scene prefab serves as
 * the first slot, and clones are made for any extra entries. A left click starts reading the entry
 * in the level HUD, and a right click removes it from PlayerControl.I.collectReadables. Either
 * click redraws the panel from that list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_CollectUnitPanel : MonoBehaviour
{
    public UIPart_Readable unitPrefab;

    public List<UIPart_Readable> readableUIs = new List<UIPart_Readable>();

    public Image border;

    private void Awake()
    {
        border.GetComponent<Image>();
        // The prefab itself is pool slot 0, so it starts hidden and is only shown again when at
        // least one readable exists.
        readableUIs.Add(unitPrefab);
        unitPrefab.gameObject.SetActive(false);
    }

    public void RefreshView(List<IReadable> _readables)
    {
        border.enabled = _readables.Count > 0;

        for (var i = 0; i < _readables.Count; i++)
        {
            var unit = _readables[i];
            // Grows by one clone per missing slot; e.g. 3 readables with 1 pooled widget adds 2
            // clones under the prefab's parent.
            if (i >= readableUIs.Count)
                readableUIs.Add(Instantiate(unitPrefab, unitPrefab.transform.parent));

            var readableUI = readableUIs[i];
            readableUI.gameObject.SetActive(true);
            readableUI.Setup(unit);
            // Assigned with =, so each refresh replaces the previous click handler rather than
            // stacking another.
            readableUI.eventTrigger.OnPointerClick = _a =>
            {
                if (_a.button == PointerEventData.InputButton.Left)
                {
                    UIManager.Instance.GetView<UI_LevelHud>().StartRead(unit, true);
                }
                else if (_a.button == PointerEventData.InputButton.Right)
                {
                    PlayerControl.I.collectReadables.Remove(unit);
                }

                RefreshView(PlayerControl.I.collectReadables);
            };

            readableUI.eventTrigger.SetDetail(() => new Detail()
            {
                title = unit.DisplayName, description = unit.Description.Text
            }, null, DetailDirection.Left);
        }

        // Surplus widgets are only hidden, never destroyed, so the pool keeps its largest size.
        for (var i = _readables.Count; i < readableUIs.Count; i++)
        {
            readableUIs[i].gameObject.SetActive(false);
        }

        foreach (var readableUI in readableUIs)
        {
            readableUI.SetSelectStatus(PlayerControl.I.CurrentReadable == readableUI.readable);
        }
    }
}
