/*
 * A foldout section with a title, a count text and a pool of two-text rows, with the prefab itself
 * as the first row. UpdateValue refreshes the header and makes a click toggle isFoldout. When
 * folded, every row is hidden. When open, rows are built from _getInfos, cloning the prefab as
 * needed, and each row's index and UIPart_EventTrigger are passed to _onTrigger.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UIPart_FoldoutGroup : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI count;

    public UIPart_EventTrigger eventTrigger;

    public GameObject prefab;

    public List<GameObject> items = new List<GameObject>();

    public bool isFoldout;

    private void Awake()
    {
        items.Add(prefab);
        prefab.SetActive(false);
    }

    public void ResetFoldout()
    {
        isFoldout = false;
    }

    public void UpdateValue(string _label, string _text, System.Func<List<(string, string)>> _getInfos,
        System.Action<int, UIPart_EventTrigger> _onTrigger)
    {
        // A null label keeps the current title text.
        if (_label != null)
            title.text = _label;
        count.text = _text;
        // A click only flips the flag; rows change on the next UpdateValue call.
        eventTrigger.OnPointerClick = _ => isFoldout = !isFoldout;

        if (!isFoldout)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].gameObject.SetActive(false);
            }
        }
        else
        {
            var infos = _getInfos();
            for (int i = 0; i < infos.Count; i++)
            {
                var (l, r) = infos[i];
                if (i >= items.Count)
                    items.Add(Instantiate(prefab, prefab.transform.parent));
                var item = items[i];
                item.gameObject.SetActive(true);
                var texts = item.GetComponentsInChildren<TextMeshProUGUI>();
                // Each row needs at least two TextMeshProUGUI children, filled in hierarchy order:
                // left text first, right text second.
                texts[0].text = l;
                texts[1].text = r;
                _onTrigger(i, item.GetComponentInChildren<UIPart_EventTrigger>());
            }

            for (int i = infos.Count; i < items.Count; i++)
            {
                items[i].gameObject.SetActive(false);
            }
        }
    }
}
