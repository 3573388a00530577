/*
 * Stretches a UI line between two RectTransforms: Setup stores the endpoints, shows the normal or
 * active graphic, and places the line immediately, then Update re-centres it each frame and sets
 * its height from the endpoints' vertical gap.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;


public class UIPart_ConnectLine : MonoBehaviour
{
    [SerializeField] public RectTransform rectTransform;
    [SerializeField] public GameObject normalLine;
    [SerializeField] public GameObject activeLine;

    [SerializeField] public RectTransform start;
    [SerializeField] public RectTransform end;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void Setup(bool _isActive,RectTransform _start, RectTransform _end) {
        start = _start;
        end = _end;
        normalLine.SetActive(!_isActive);
        activeLine.SetActive(_isActive);
        // Placed now so the line is correct before the next frame.
        Update();
    }

    private void Update()
    {
        Vector3 mid = (start.position + end.position) / 2;
        rectTransform.position = mid;
        // Start y 100 and end y -50 give height 150; width is unchanged.
        float height = start.anchoredPosition.y - end.anchoredPosition.y;
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
    }

}
