/*
 * Shows a toggle as pressed or idle by shifting a kernel rect vertically and swapping two optional
 * state objects.
 */
using UnityEngine;

public class UIPart_ToggleAnim : MonoBehaviour
{
    public RectTransform kernel;
    public int idleHeight;
    public int clickHeight = 2;
    public GameObject idleObj;
    public GameObject clickObj;

    public void SetStatus(bool _isClick)
    {
        // A t of 1 or 0 picks clickHeight or idleHeight exactly; x is kept.
        kernel.anchoredPosition = new Vector2(kernel.anchoredPosition.x, Mathf.LerpUnclamped(idleHeight, clickHeight, _isClick ? 1 : 0));
        if (idleObj != null)
        {
            idleObj.SetActive(!_isClick);
        }
        if (clickObj != null)
        {
            clickObj.SetActive(_isClick);
        }
    }
}
