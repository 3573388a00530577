/*
 * Puts an icon sprite on a toggle and attaches a detail popup to it through an event-trigger
 * component. The trigger comes from the EventTrigger property, which creates one on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Toggle : MonoBehaviour
{
    public Toggle toggle;
    public Image iconImage;
    public UIPart_EventTrigger eventTrigger;

    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            // If no trigger is assigned, one is added on first access and kept in the field, so
            // later reads reuse it.
            if (eventTrigger == null)
            {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }
            return eventTrigger;
        }
    }

    public void Setup(Sprite _sprite, Func<Detail> _getMainDetail, Func<List<Detail>> _getSecDetails)
    {
        iconImage.sprite = _sprite;
        iconImage.gameObject.SetActive(true);
        EventTrigger.SetDetail(
            _getMainDetail,
            _getSecDetails,
            DetailDirection.Up,
            _space: 2,
            _mainDesTextAlignmentOptions: TMPro.TextAlignmentOptions.Center
        );
    }
}
