/*
 * Edits a flags-style enum value through one toggle per nonzero enum member. Open boxes the
 * starting value in CurrentFlag and builds rows for T. Each toggle change sets or clears that
 * member's bits, writes the result back to CurrentFlag and rebuilds the rows, so Refresh must be
 * called with the same T that Open used. The back button hides the panel and runs the callback,
 * which can read CurrentFlag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Mod_EnumFlag : MonoBehaviour
{
    public Toggle optionToggle;
    private List<Toggle> m_optionDetails = new List<Toggle>();

    public Button btnBack;
    private Action OnBack { get; set; }

    private void Awake()
    {
        btnBack.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            OnBack?.Invoke();
        });

        m_optionDetails.Add(optionToggle);
    }

    public object CurrentFlag { get; set; }

    public void Open<T>(T _flag, Action _onBack) where T : Enum
    {
        CurrentFlag = _flag;
        OnBack = _onBack;
        Refresh<T>();
    }

    public void Refresh<T>() where T : Enum
    {
        var currentValue = (T) CurrentFlag;
        // Members whose integer value is zero, such as a None member, are skipped because HasFlag
        // reports them set for every value.
        var dicValues = Enum.GetValues(typeof(T)).Cast<T>().Where(v => Convert.ToInt32(v) != 0).ToArray();
        for (int i = 0; i < dicValues.Length; i++)
        {
            if (i >= m_optionDetails.Count)
            {
                m_optionDetails.Add(Instantiate(optionToggle, optionToggle.transform.parent));
            }

            var value = dicValues[i];
            var toggle = m_optionDetails[i];
            toggle.gameObject.SetActive(true);

            // HasFlag tests all of the member's bits, so a combined member shows checked only when
            // each of its bits is set.
            toggle.SetIsOnWithoutNotify(currentValue.HasFlag(value));

            toggle.transform.Find("Label").GetComponent<TMPro.TextMeshProUGUI>().text = value.ToString();
            toggle.onValueChanged.RemoveAllListeners();
            toggle.onValueChanged.AddListener((a) =>
            {
                if (a)
                {
                    // For example, from 5 (1|4), checking member 2 gives 7, and unchecking 4 from
                    // 7 gives 3; Convert.ToInt32 throws for values outside the Int32 range.
                    currentValue = (T) Enum.ToObject(typeof(T), Convert.ToInt32(currentValue) | Convert.ToInt32(value));
                }
                else
                {
                    currentValue = (T) Enum.ToObject(typeof(T), Convert.ToInt32(currentValue) & ~Convert.ToInt32(value));
                }

                CurrentFlag = currentValue;

                Refresh<T>();
            });
        }

        for (int i = dicValues.Length; i < m_optionDetails.Count; i++)
        {
            m_optionDetails[i].gameObject.SetActive(false);
        }
    }
}
