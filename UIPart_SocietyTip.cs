using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Map marker of a society: its name, population and colour.
/// </summary>
public class UIPart_SocietyTip : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI countText;
    public Image colorImage;

    public void UpdateView(string _name, int _humanCount, Color _color)
    {
        nameText.text = _name;
        countText.text = _humanCount.ToString();
        colorImage.color = _color;
    }
}
