/*
 * Shows a credits view with four toggles, each switching its own panel on or off through
 * onValueChanged. Closing the view calls the request's OnClose. Both initialisation and every open
 * return to the development panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

using Rewired;
using Sirenix.OdinInspector;
using System;

public class UIRequest_Staff : UIRequest
{
    public Action OnClose { get; set; }
}

/// <summary>
/// 制作人员
/// </summary>
public class UI_Staff : UI_Base<UIRequest_Staff>
{
    
    public Toggle developmentBtn;
    public Toggle localizationBtn;
    public Toggle publishBtn;
    public Toggle otherBtn;

    public GameObject developmentObj;
    public GameObject localizationObj;
    public GameObject publishObj;
    public GameObject otherObj;

    protected override void OnInitInternal()
    {
        // 添加事件监听器
        developmentBtn.onValueChanged.AddListener(a =>
        {
            developmentObj.SetActive(a);
        });
        localizationBtn.onValueChanged.AddListener(a =>
        {
            localizationObj.SetActive(a);
        });
        publishBtn.onValueChanged.AddListener(a =>
        {
            publishObj.SetActive(a);
        });
        otherBtn.onValueChanged.AddListener(a =>
        {
            otherObj.SetActive(a);
        });

        // Setting isOn fires the listener only when the value changes. The panel is therefore also
        // activated directly, for the case where the toggle was already on.
        developmentBtn.isOn = true;
        developmentObj.SetActive(true);
    }

    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        developmentBtn.isOn = true;
        developmentObj.SetActive(true);
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        Request.OnClose?.Invoke();

    }
}
