/*
 * List entry for a guide that shows its name, a check mark when it is completed, and a hover
 * detail.
 */
using TMPro;
using UnityEngine;

public class UIPart_GuideTip : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public GameObject check;
    public TextMeshProUGUI text;

    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            if (!eventTrigger)
            {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    public void Setup(Config_Guide _guide, bool _isCompleted)
    {
        text.text = _guide.DisplayName.Text;
        // Unlike the other parts, this detail passes DetailDirection.Down plus the extra 3f and
        // (5, 0) arguments.
        EventTrigger.SetDetail(() => _guide.GetMainDetail(), () => _guide.GetSecDetails(), DetailDirection.Down, 3f,
            new Vector2(5, 0));
        check.SetActive(_isCompleted);
    }
}
