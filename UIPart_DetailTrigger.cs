/*
 * Connects an assigned Config_Detail to hover popups when the object wakes, adding a
 * UIPart_EventTrigger if none is set. With no detail assigned, nothing is wired.
 */
using TMPro;
using UnityEngine;

public class UIPart_DetailTrigger : MonoBehaviour
{
    public Config_Detail detail;
    public DetailDirection direction;
    public Vector2 offset;
    public float space = 2;

    public UIPart_EventTrigger eventTrigger;

    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            if (eventTrigger == null) eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            return eventTrigger;
        }
    }

    private void Awake()
    {
        if (detail != null)
            EventTrigger.SetDetail(() => detail.GetMainDetail(), () => detail.GetSecDetails(), direction, space, offset);
    }
}
