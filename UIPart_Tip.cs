using TMPro;
using UnityEngine;

/// <summary>
/// Short message that hides itself after showTime seconds of real time, so a tip shown while the
/// game is paused still goes away.
/// </summary>
public class UIPart_Tip : MonoBehaviour
{
    public TextMeshProUGUI tipText;
    public float showTime = 2f;

    private float hideTimer;

    /// <summary>
    /// A new tip replaces the shown one and restarts the countdown.
    /// </summary>
    public void ShowTip(string _tipText)
    {
        tipText.text = _tipText;
        hideTimer = showTime;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        hideTimer -= Time.unscaledDeltaTime;
        if (hideTimer <= 0)
        {
            Hide();
        }
    }
}
