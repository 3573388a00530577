/*
 * A browser popup for artifact mods. It loads every saved artifact from ModManager, filters by the
 * search text, sorts, and shows one page on a fixed pool of item rows. Awake builds
 * m_pageItemCount rows and wires the buttons and sort toggles. OnEnable and every change call
 * RefreshPage, which reloads from storage each time and then gives each visible row its item and
 * callbacks. Creating and deleting go straight to ModManager, and then the page is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

public class UIPart_Mod_ArtifactPopup : MonoBehaviour
{
    public enum SortType
    {
        Id, TimeUp, TimeDown, Name
    }
    
    public List<ArtifactModItem> items = new List<ArtifactModItem>();
    public List<UIPart_Mod_ArtifactItem> uis = new List<UIPart_Mod_ArtifactItem>();
    /// <summary>
    /// The filtered and sorted subset that the pages are cut from.
    /// </summary>
    public List<ArtifactModItem> ShowItems { get; set; } = new List<ArtifactModItem>();
    [SerializeField] int m_pageItemCount;
    [SerializeField] TMP_InputField m_searchField;
    [SerializeField] Button m_btnFind;
    [SerializeField] Button m_btnBack;
    [SerializeField] Button m_btnCreate;
    [SerializeField] Button m_btnPrev;
    [SerializeField] Button m_btnNext;
    [SerializeField] TextMeshProUGUI m_page;
    [SerializeField] UIPart_Mod_ArtifactItem m_uiItem;
    [SerializeField] Toggle m_sortId;
    [SerializeField] Toggle m_sortTimeUp;
    [SerializeField] Toggle m_sortTimeDown;
    [SerializeField] Toggle m_sortName;
    [SerializeField] UIPart_Mod_DetailOptionsPopup m_refDetailsPopup;
    [SerializeField] UIPart_Mod_PassiveAbilityPopup m_passiveAbilityPopup;
    public SortType CurSortType { get; set; }
    public int pageIndex;
    /// <summary>
    /// Example: 23 items at 10 per page gives 3 pages, and 0 items gives 0; m_pageItemCount must be
    /// positive.
    /// </summary>
    public int PageCount => Mathf.CeilToInt(ShowItems.Count * 1f / m_pageItemCount); 
    void Awake()
    {
        m_btnBack.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });

        m_btnCreate.onClick.AddListener(() =>
        {
            // The new id is one more than the highest, so ids 0, 2 and 5 give 6, and an empty list
            // gives 0.
            ArtifactModItem _item = new ArtifactModItem(items.Count == 0 ? 0 : items.Max(a => a.id) + 1);
            _item.config.displayName = "Name";
            _item.config.description = "Description";
            _item.config.raity = ConfigTables.I.rarities[0];
            // Saved right away so that the reload in RefreshPage picks it up.
            ModManager.Instance.SaveArtifact(_item.Key, _item.Serialize());
            RefreshPage();
        });

        m_btnPrev.onClick.AddListener(() =>
        {
            if (PageCount <= 1)
            {
                return;
            }
            // Clamped to the last page index, so Prev on page 0 stays on page 0.
            pageIndex = Mathf.Clamp(pageIndex - 1, 0, Mathf.CeilToInt(ShowItems.Count * 1f / m_pageItemCount) - 1);
            RefreshPage();
        });
        m_btnNext.onClick.AddListener(() =>
        {
            if (PageCount <= 1)
            {
                return;
            }
            pageIndex = Mathf.Clamp(pageIndex + 1, 0, Mathf.CeilToInt(ShowItems.Count * 1f / m_pageItemCount) - 1);
            RefreshPage();
        });
        
        // Acts only when a toggle turns on, so a group switch, which also turns another toggle
        // off, refreshes once.
        m_sortId.onValueChanged.AddListener(_v =>
        {
            if (_v)
            {
                CurSortType = SortType.Id;
                RefreshPage();
            }
        });
        m_sortTimeUp.onValueChanged.AddListener(_v =>
        {
            if (_v)
            {
                CurSortType = SortType.TimeUp;
                RefreshPage();
            }
        });
        m_sortTimeDown.onValueChanged.AddListener(_v =>
        {
            if (_v)
            {
                CurSortType = SortType.TimeDown;
                RefreshPage();
            }
        });
        m_sortName.onValueChanged.AddListener(_v =>
        {
            if (_v)
            {
                CurSortType = SortType.Name;
                RefreshPage();
            }
        });
        m_btnFind.onClick.AddListener(() =>
        {
            RefreshPage();
        });
        
        pageIndex = 0;
        // The template row is used as the first slot and the clones share its parent, so uis has
        // exactly m_pageItemCount entries, as RefreshPage's loop needs.
        uis.Add(m_uiItem);
        for (int i = 1; i < m_pageItemCount; i++)
        {
            uis.Add(Instantiate(m_uiItem, m_uiItem.transform.parent));
        }
    }

    void OnEnable()
    {
        RefreshPage();
    }

    public void RefreshPage()
    {
        items = ModManager.Instance.LoadAllArtifacts();
        // Trimmed and lowercased for a case-insensitive substring match; an empty keyword lets
        // every item through.
        string keyword = m_searchField.text.Trim().ToLower();

        ShowItems = items.Where(item => 
            string.IsNullOrEmpty(keyword) || 
            item.config.displayName.ToLower().Contains(keyword)
        ).ToList();
        
        switch (CurSortType)
        {
            case SortType.Id:
                ShowItems = ShowItems.OrderBy(a => a.id).ToList();
                break;
            case SortType.Name:
                ShowItems = ShowItems.OrderBy(a => a.config.displayName).ToList();
                break;
            case SortType.TimeUp:
                ShowItems = ShowItems.OrderBy(a => a.updateTime).ToList();
                break;
            case SortType.TimeDown:
                ShowItems = ShowItems.OrderByDescending(a => a.updateTime).ToList();
                break;
        }
        
        // Clamped again because filtering or deleting can shrink the list; Max(…, 0) keeps the
        // index at 0 when there are no pages, and the label then reads "1/0".
        pageIndex = Mathf.Clamp(pageIndex, 0, Mathf.Max(PageCount - 1, 0));
        m_page.text = $"{pageIndex + 1}/{PageCount}"; 
        for (int i = 0; i < m_pageItemCount; i++)
        {
            var _ui = uis[i];
            // The index into ShowItems; page index 2 with 10 per page puts row 3 at item 23.
            var _key = pageIndex * m_pageItemCount + i;
            if (_key >= ShowItems.Count)
            {
                // Rows past the end of the list are hidden instead of being destroyed, so the pool
                // can be reused.
                _ui.gameObject.SetActive(false);
            }
            else
            {
                _ui.gameObject.SetActive(true);
                _ui.Setup(ShowItems[_key]);
                // The callbacks are assigned, not added, so each refresh replaces the previous
                // ones instead of stacking them.
                _ui.OnDelete = (_item) =>
                {
                    ModManager.Instance.DeleteArtifact(_item.Key);
                    RefreshPage();
                };
                _ui.OnSave = (_item) =>
                {
                    // Saving does not refresh, so the list order is only updated on the next
                    // RefreshPage.
                    ModManager.Instance.SaveArtifact(_item.Key, _item.Serialize());
                };
                _ui.OnEditRefDetails = _item =>
                {
                    m_refDetailsPopup.gameObject.SetActive(true);
                    // Offers every Config_Detail key in guidDict except the listed setting and
                    // system types; on confirm, refDetails is cleared and refilled from the
                    // popup's Selects, keeping the same list instance.
                    m_refDetailsPopup.Open(_item.config.refDetails, ConfigTables.I.guidDict.Keys.Where(_a =>
                        _a is Config_Detail &&
                        !(_a is Config_NodeSetting_MapSize) &&
                        !(_a is Config_NodeSetting_Duration) &&
                        !(_a is Config_NodeSetting_InitalHuman) &&
                        !(_a is Config_NodeSetting_InvadeIntensity) &&
                        !(_a is Config_NodeSetting_Frequency_Temperature) &&
                        !(_a is Config_NodeSetting_Amplitude_Temperature) &&
                        !(_a is Config_NodeSetting_Frequency_Fertility) &&
                        !(_a is Config_NodeSetting_Amplitude_Fertility) &&
                        !(_a is Config_NodeSetting_Frequency_Altitude) &&
                        !(_a is Config_NodeSetting_Amplitude_Altitude) &&
                        !(_a is Config_GodTask) &&
                        !(_a is Config_Supply) &&
                        !(_a is Config_SocietyPlanningArea) &&
                        !(_a is Config_GraphicsQuality) &&
                        !(_a is Config_SpriteSheetAnim) &&
                        !(_a is Config_TechNode)
                        ).Select(_a => _a as Config_Detail).ToList(), () =>
                    {
                        _item.config.refDetails.Clear();
                        _item.config.refDetails.AddRange(m_refDetailsPopup.Selects);
                    });
                };
                _ui.OnEditEffect = (_item) =>
                {
                    m_passiveAbilityPopup.gameObject.SetActive(true);
                    // Passes the item's own passiveAbilities list, and no completion callback is
                    // given here.
                    m_passiveAbilityPopup.Open(_item.config.passiveAbilities);
                };
            }
        }
    }
}
