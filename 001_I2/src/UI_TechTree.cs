using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIRequest_TechTree : UIRequest
{
    public Action OnClose { get; set; }
}

/// <summary>
/// 科技树
/// </summary>
public class UI_TechTree : UI_Base<UIRequest_TechTree>
{
    
    public HorizontalLayoutGroup horizontalLayoutGroup;
    public Text numText;
    public ContentSizeFitter sizeFitter;
    public GameObject itemPrefab;
    public ScrollRect scrollRect;

    protected override void OnInitInternal()
    {
        
    }

    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();

    }
    public void Refresh()
    {
    }

    /// <summary>
    /// Builds one row: child 0 decreases, 2 adds 1, 3 adds 5; children 1 to 6 each hold a level
    /// marker whose first child is shown.
    /// </summary>
    void CreateTechItem(int _lv, string _name,System.Action<int> _resultAction,bool _newLine)
    {
        var item = Game.I.InstantiateGameObject(itemPrefab, transform);
        item.GetChild(0).GetComponent<UIBtnTwo>().title.text = _name;
        // Child 2 switches to the super label from level 2, child 3 from level 1.
        item.GetChild(2).GetComponent<UIBtnTwo>().title.text = (_lv >= 2? Config_LocalizedText.I.uiSuperAdd :Config_LocalizedText.I.uiAdd).Text.Text;
        item.GetChild(3).GetComponent<UIBtnTwo>().title.text = _lv >= 1? Config_LocalizedText.I.uiSuperAdd.Text.Text : Config_LocalizedText.I.uiAdd.Text.Text;

        item.GetChild(0).GetComponent<UIBtnTwo>().onClickEvent.AddListener(()=>
        {
            // Decrease does nothing at level 0 or below, so the callback never receives -1 then.
            if (_lv <= 0)
                return;
            _resultAction.Invoke(-1);
        });

        item.GetChild(2).GetComponent<UIBtnTwo>().onClickEvent.AddListener(() =>
        {
            _resultAction.Invoke(1);
        });
        item.GetChild(3).GetComponent<UIBtnTwo>().onClickEvent.AddListener(() =>
        {
            _resultAction.Invoke(5);
        });


        // Lights markers on children 1..6 for the first _lv levels, e.g. _lv 3 shows children 1, 2
        // and 3; levels above 6 show all six. Markers are only switched on, never off.
        for (int i = 1; i < 7; i++)
        {
            if (i - 1 < _lv)
                item.GetChild(i).GetChild(0).gameObject.SetActive(true);
        }
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        Request.OnClose?.Invoke();
    }
   
}
