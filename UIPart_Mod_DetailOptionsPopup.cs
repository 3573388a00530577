/*
 * Manages a two-list picker of Config_Detail entries. One list shows the current selection, and
 * the other shows the available options filtered by a search keyword. Open copies the supplied
 * collections into Selects and Options and rebuilds both lists. Each toggle change edits Selects
 * and calls Refresh again, so the two lists stay in step. Rows are pooled toggles cloned from the
 * two templates, reused by index and hidden when surplus. The back button hides the popup and then
 * runs the callback given to Open, which can read Selects for the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Mod_DetailOptionsPopup : MonoBehaviour
{
    public TMPro.TMP_InputField searchInput;
    public Button btnFind;
    
    public Toggle selectToggle;
    public Toggle optionToggle;
    /// <summary>
    /// Row pools are reused by index across refreshes; Awake seeds each with its template so the
    /// template itself becomes the first row.
    /// </summary>
    private List<Toggle> m_selectDetails = new List<Toggle>();
    private List<Toggle> m_optionDetails = new List<Toggle>();


    public Button btnBack;
    public Action OnBack { get; set; }

    private void Awake()
    {
        btnBack.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            OnBack?.Invoke();
        });
        
        // The option list is filtered only here or on another Refresh; typing in the search field
        // alone does not update it.
        btnFind.onClick.AddListener(() =>
        {
            Refresh();
        });
        
        
        m_selectDetails.Add(selectToggle);
        m_optionDetails.Add(optionToggle);
    }


    public List<Config_Detail> Selects { get; } = new List<Config_Detail>();
    public List<Config_Detail> Options { get; } = new List<Config_Detail>();

    public void Open(IEnumerable<Config_Detail> _selects, IEnumerable<Config_Detail> _options, Action _onBack)
    {
        OnBack = _onBack;
        // Both lists are cleared before copying, so reopening replaces earlier contents rather
        // than appending to them.
        Selects.Clear();
        Selects.AddRange(_selects);
        Options.Clear();
        Options.AddRange(_options);

        Refresh();
    }


    public void Refresh()
    {
        for (int i = 0; i < Selects.Count; i++)
        {
            if (i >= m_selectDetails.Count)
            {
                m_selectDetails.Add(Instantiate(selectToggle, selectToggle.transform.parent));
            }

            var detail = Selects[i];
            var toggle = m_selectDetails[i];
            toggle.gameObject.SetActive(true);
            // Setting the state without notify keeps the old handler from firing during the
            // rebuild; every selected row starts checked.
            toggle.SetIsOnWithoutNotify(true);
            toggle.transform.Find("Label").GetComponent<TMPro.TextMeshProUGUI>().text = detail.DisplayName.Text;
            toggle.GetComponent<UIPart_EventTrigger>().SetDetail(() => detail.GetMainDetail(),
                () => detail.GetSecDetails());
            // Clearing listeners first stops a reused row from also running handlers bound to the
            // detail it showed before.
            toggle.onValueChanged.RemoveAllListeners();
            toggle.onValueChanged.AddListener((a) =>
            {
                if (!a)
                {
                    Selects.Remove(detail);
                    Refresh();
                }
            });
        }

        for (int i = Selects.Count; i < m_selectDetails.Count; i++)
        {
            m_selectDetails[i].gameObject.SetActive(false);
        }

        // An empty or whitespace-only keyword shows every option; otherwise matching is a
        // case-insensitive substring test on the display name, so "fi" matches "Fire".
        var keyword = searchInput.text.Trim().ToLower();
        var options = Options.Where(item=>string.IsNullOrEmpty(keyword) || item.DisplayName.Text.ToLower().Contains(keyword)).ToList();
        for (int i = 0; i < options.Count; i++)
        {
            if (i >= m_optionDetails.Count)
            {
                m_optionDetails.Add(Instantiate(optionToggle, optionToggle.transform.parent));
            }

            var detail = options[i];
            var toggle = m_optionDetails[i];
            toggle.gameObject.SetActive(true);
            // An option row is checked only when its detail is already in Selects, so checking
            // adds it, unchecking removes it, and both lists then rebuild.
            toggle.SetIsOnWithoutNotify(Selects.Contains(detail));
            toggle.transform.Find("Label").GetComponent<TMPro.TextMeshProUGUI>().text = detail.DisplayName.Text;
            toggle.GetComponent<UIPart_EventTrigger>().SetDetail(() => detail.GetMainDetail(),
                () => detail.GetSecDetails());
            toggle.onValueChanged.RemoveAllListeners();
            toggle.onValueChanged.AddListener((a) =>
            {
                if (a)
                {
                    Selects.Add(detail);
                }
                else
                {
                    Selects.Remove(detail);
                }

                Refresh();
            });
        }

        for (int i = options.Count; i < m_optionDetails.Count; i++)
        {
            m_optionDetails[i].gameObject.SetActive(false);
        }
    }
}
