/*
 * Shows one option per god in the request, hides any extra option views, and on a click closes
 * itself and passes the god to OnSelect. Option views are gathered once, at init.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class UI_GodChoose : UI_Base<UIRequest_GodChoose>
{
    public List<UIPart_GodOption> godOptions;

    protected override void OnInitInternal()
    {
        godOptions = GetComponentsInChildren<UIPart_GodOption>(true).ToList();
    }

    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        for(int i = 0; i < godOptions.Count; i++)
        {
            if (i < Request.Gods.Count)
            {
                var god = Request.Gods[i];
                godOptions[i].gameObject.SetActive(true);
                godOptions[i].Setup(god);
                // Clearing listeners first stops a reopened window from keeping the clicks of an
                // earlier open.
                godOptions[i].button.onClick.RemoveAllListeners();
                godOptions[i].button.onClick.AddListener(() =>
                {
                    UIManager.Instance.UnstackView<UI_GodChoose>(this);
                    Request.OnSelect?.Invoke(god);
                });
            }
            else
            {
                godOptions[i].gameObject.SetActive(false);
            }
        }
    }
}
public class UIRequest_GodChoose : UIRequest
{
    public List<Config_God> Gods { get; set; }
    public Action<Config_God> OnSelect { get; set; }
}
