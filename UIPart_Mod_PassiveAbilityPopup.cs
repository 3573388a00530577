/*
 * Shows a caller's List<PassiveAbility> as rows of UIPart_Mod_PassiveAbilityItem, adding and
 * deleting directly on that list. Open must come before the New button is used, because it assigns
 * the list that button adds to.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Mod_PassiveAbilityPopup : MonoBehaviour
{
    #region UIPart_PassiveAbilityItem組み込み

    //=========================================================================
    // UIの参照

    public List<PassiveAbility> PassiveAbilities { get; set; }
    public Button btnNew;
    public Button btnBack;

    public UIPart_Mod_PassiveAbilityItem uiPrefab;
    public List<UIPart_Mod_PassiveAbilityItem> uis = new List<UIPart_Mod_PassiveAbilityItem>();


    //=========================================================================
    // UnityEvent

    private void Awake()
    {
        // The scene's template row becomes the first reusable row and stays hidden until Refresh
        // has an ability for it.
        this.uis.Add(uiPrefab);
        this.uiPrefab.gameObject.SetActive(false);

        this.btnNew.onClick.AddListener(() =>
        {
            this.PassiveAbilities.Add(new PassiveAbility());
            Refresh();
        });
        this.btnBack.onClick.AddListener(() =>
        {
            this.gameObject.SetActive(false);
        });
    }

    //UIの初期化
    public void Open(List<PassiveAbility> _passiveAbilities)
    {
        PassiveAbilities = _passiveAbilities;
        Refresh();
    }

    //UIの更新
    public void Refresh()
    {
        for (int i = 0; i < PassiveAbilities.Count; i++)
        {
            if (i >= uis.Count)
            {
                // Clones go under the template's parent. Activating before Setup lets a clone of
                // the hidden template run Awake and wire its controls first.
                uis.Add(Instantiate(this.uiPrefab, this.uiPrefab.transform.parent));
            }

            var ui = uis[i];
            ui.gameObject.SetActive(true);
            ui.Setup(PassiveAbilities[i]);
            // Reassigned on every Refresh, replacing the previous handler. A delete removes the
            // ability from the shared list and redraws.
            ui.OnDelete = ( (a) =>
            {
                PassiveAbilities.Remove(a);
                Refresh();
            });
        }
        // Extra rows are hidden and kept for reuse.
        for (int i = PassiveAbilities.Count; i < uis.Count; i++)
        {
            uis[i].gameObject.SetActive(false);
        }
    }
    #endregion
}
