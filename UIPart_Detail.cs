/*
 * Holds the title and description text fields of a detail display.
 */
using TMPro;
using UnityEngine;

public class UIPart_Detail : MonoBehaviour
{
    public TextMeshProUGUI titleText;

    public TextMeshProUGUI descriptionText;
}
