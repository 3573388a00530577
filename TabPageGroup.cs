/*
 * Links tab toggles to their pages inside an info panel. Init must be given the owner before the
 * tabs are used. It attaches a listener to each toggle, starts every page hidden and off, and puts
 * all toggles in one ToggleGroup. Turning a tab on shows its page and plays its panel animations
 * with staggered durations. Turning it off hides the page once every animation callback has
 * returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using Sirenix.Utilities;

[Serializable]
public class TabPageGroup
{
    public UIPart_InfoPanel owner;
    public ToggleGroup toggleGroup;

    public List<PageData> pageDatas;
    public void Init(UIPart_InfoPanel _owner)
    {
        owner = _owner;
        foreach (var pageData in pageDatas)
        {
            pageData.tabToggle.onValueChanged.AddListener(_isOn =>
            {
                // Counts animations that have not yet called back, so the page is hidden only
                // after the last one ends.
                int counter = 0;
                if (_isOn)
                {
                    pageData.page.SetActive(_isOn);
                }
                pageData.page.GetComponentsInChildren<UIPart_PanelAnim>(true).ForEach(_panelAnim =>
                {
                    counter ++;
                    // The stagger grows with position; with duration 0.3, the third animation gets
                    // 0.3 + 3 × 0.3 × 0.2 = 0.48 seconds, while hiding uses 0.
                    _panelAnim.SetStatus(_isOn, _isOn ? _panelAnim.duration + counter * _panelAnim.duration * 0.2f : 0, () =>
                    {
                        counter --;
                        if (counter <= 0 && !_isOn)
                        {
                            pageData.page.SetActive(_isOn);
                        }
                    });
                });
                // Covers pages with no UIPart_PanelAnim children, where no callback would ever
                // hide the page.
                if (counter <= 0 && !_isOn)
                {
                    pageData.page.SetActive(_isOn);
                }
                owner.RefreshView();
            });
            pageData.page.SetActive(false);
            // The listener is already attached, so a toggle that was on runs its hide path here.
            pageData.tabToggle.isOn = false;
            pageData.tabToggle.group = toggleGroup;
        }
    }
}
[Serializable]
public class PageData
{
    public TabPageType type;
    public Toggle tabToggle;
    public GameObject page;
}
