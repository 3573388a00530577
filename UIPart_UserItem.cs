/*
 * Fills one user row from UserData and limits the editable name to an allowed character set.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_UserItem : MonoBehaviour
{
    public Sprite highlight;
    public Sprite normal;

    public GameObject active;
    public GameObject disActive;

    public TMP_InputField inputField;
    public TextMeshProUGUI dateText;

    public Button btnChoose;
    public Button btnDelete;
    public Button btnActive;

    public void Setup(UserData _userData, bool _isSelected)
    {
        active.GetComponent<Image>().sprite = _isSelected ? highlight : normal;
        // isUsed picks which state object is visible; _isSelected only changes the sprite of the
        // active one.
        active.SetActive(_userData.isUsed);
        disActive.SetActive(!_userData.isUsed);
        inputField.text = _userData.name;
        // date is read as Unix seconds and shown in local time.
        dateText.text = DateTimeOffset.FromUnixTimeSeconds(_userData.date).ToLocalTime().DateTime.ToString("yyyy-MM-dd HH:mm:ss");
        // Clearing first stops repeated Setup calls from stacking Check handlers.
        inputField.onValueChanged.RemoveAllListeners();
        inputField.onValueChanged.AddListener(Check);
    }

    void Check(string text)
    {
        // Keeps ASCII letters, digits, ideographs U+4E00 to U+9FA5, dot, underscore and hyphen; "a
        // b!" becomes "ab".
        var result = Regex.Replace(text, @"[^a-zA-Z0-9\u4e00-\u9fa5._-]", "");
        if (text != result)
        {
            // If this assignment raises onValueChanged again, the cleaned text passes unchanged
            // and no further write happens.
            inputField.text = result;
        }
    }
}
