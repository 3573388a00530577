/*
 * Shows a floating detail panel beside a target RectTransform. It has a main title/description box
 * and a horizontal row of secondary detail columns. On open, both parts are hidden and filled from
 * the request's callbacks. IsMain and IsSec record which parts got data. RefreshPos then places
 * the present parts next to Request.Follow in Request.Dir, keeps them inside the canvas bounds and
 * makes them visible. Secondary details are spread over the row's columns, and a new column starts
 * whenever one grows taller than the canvas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_Detail : UI_Base<UIRequest_Detail>
{
    public Canvas canvas;
    public RectTransform mainDetailRect;
    public UIPart_Detail mainDetailUI;
    /// <summary>
    /// Each child of this row is a column, and each column's children are UIPart_Detail slots that
    /// Show fills in order.
    /// </summary>
    public RectTransform secHorRect;
    /// <summary>
    /// Half of this rect's size on each side of zero gives the clamping bounds used by RefreshPos.
    /// </summary>
    public RectTransform canvasRectTransform;

    /// <summary>
    /// mainDetailRect must already be assigned, because the main part is looked up beneath it.
    /// </summary>
    protected override void OnInitInternal()
    {
        canvas = this.GetComponent<Canvas>();
        mainDetailUI = mainDetailRect.GetComponentInChildren<UIPart_Detail>();
        canvasRectTransform = this.GetComponent<RectTransform>();
    }
    /// <summary>
    /// Set on open from whether each callback returned data; RefreshPos branches on them, and with
    /// both false it places nothing and both panels stay transparent.
    /// </summary>
    public bool IsMain { get; set; }
    public bool IsSec { get; set; }

    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        // Both panels start transparent and only become visible once RefreshPos has positioned
        // them, so they never show at an old position.
        mainDetailRect.GetComponent<CanvasGroup>().alpha = 0;
        secHorRect.GetComponent<CanvasGroup>().alpha = 0;
        // A missing callback and a callback that returns null both leave IsMain false and the main
        // box unfilled.
        var _mainDetail = Request.GetMainDetails?.Invoke();
        if(_mainDetail != null)
        {
            // Each text object is active only when its string is non-empty.
            mainDetailUI.titleText.gameObject.SetActive(!string.IsNullOrEmpty(_mainDetail.title));
            mainDetailUI.descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(_mainDetail.description));
            mainDetailUI.titleText.text = _mainDetail.title;
            mainDetailUI.descriptionText.text = _mainDetail.description;
            mainDetailUI.descriptionText.alignment = Request.MainDesTextAlignmentOptions;
        }
        // Secondary details are read only here; the update hook does not read them again.
        var _secDetails = Request.GetSecDetails?.Invoke();
        IsMain = _mainDetail != null;
        IsSec = _secDetails != null;
        Show(_secDetails);
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        // Positioning runs before the text refresh below, so it uses the main box's size from the
        // previous content.
        RefreshPos();
        var _mainDetail = Request.GetMainDetails?.Invoke();
        if (_mainDetail != null)
        {
            mainDetailUI.titleText.gameObject.SetActive(!string.IsNullOrEmpty(_mainDetail.title));
            mainDetailUI.descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(_mainDetail.description));
            mainDetailUI.titleText.text = _mainDetail.title;
            mainDetailUI.descriptionText.text = _mainDetail.description;
            mainDetailUI.descriptionText.alignment = Request.MainDesTextAlignmentOptions;
        }

    }

    /// <summary>
    /// Fills column slots left to right, one detail per slot. It needs secHorRect to hold enough
    /// columns, each with enough UIPart_Detail children, for every detail passed in.
    /// </summary>
    void Show(List<Detail> _secDetails){
        int _intui = 0;
        int _childnum = 0;
        // Deactivates every column and every slot first, so nothing left over from an earlier open
        // stays visible.
        for (int i = 0; i < secHorRect.childCount; i++)
        {
            secHorRect.GetChild(i).gameObject.SetActive(false);
            for(int j = 0; j<secHorRect.GetChild(i).childCount;j++)
            {
                secHorRect.GetChild(i).GetChild(j).gameObject.SetActive(false);
            }
        }
        if (_secDetails != null)
        {
            foreach (var detail in _secDetails)
            {
                var detailPartROOT = secHorRect.GetChild(_intui);
                detailPartROOT.gameObject.SetActive(true);
                // _intui selects the column and _childnum selects the next free slot inside it.
                var detailPart = detailPartROOT.GetChild(_childnum).GetComponent<UIPart_Detail>();
                
                detailPart.gameObject.SetActive(true);
                detailPart.titleText.gameObject.SetActive(!string.IsNullOrEmpty(detail.title));
                detailPart.descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(detail.description));
                detailPart.titleText.text = detail.title;
                detailPart.descriptionText.text = detail.description;
                _childnum +=1;
                // Rebuilds the column layout at once, so its sizeDelta reflects the text just set
                // before the height check.
                LayoutRebuilder.ForceRebuildLayoutImmediate(detailPartROOT.GetComponent<RectTransform>());
                // If the column is now taller than the canvas, the detail moves to slot 0 of the
                // next column. For example, with a canvas height of 1080 and a column measuring
                // 1200 after its third detail, that detail is hidden there, shown in column 1, and
                // _childnum becomes 1.
                if (detailPartROOT.GetComponent<RectTransform>().sizeDelta.y > canvas.GetComponent<RectTransform>().sizeDelta.y)
                {
                    detailPart.gameObject.SetActive(false);
                    _intui += 1;
                    _childnum = 0;
                    var detail2PartRight = secHorRect.GetChild(_intui);
                    detail2PartRight.gameObject.SetActive(true);
                    detailPart = detail2PartRight.GetChild(_childnum).GetComponent<UIPart_Detail>();
                    detailPart.gameObject.SetActive(true);
                    detailPart.titleText.gameObject.SetActive(!string.IsNullOrEmpty(detail.title));
                    detailPart.descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(detail.description));
                    detailPart.titleText.text = detail.title;
                    detailPart.descriptionText.text = detail.description;
                    _childnum += 1;
                }
            }
        }
    }

    public void RefreshPos()
    {
        // Without a follow target, nothing is positioned and the panels keep their current alpha.
        if (Request.Follow == null)
        {
            return;
        }
        // Bounds are centred on zero; a 1920x1080 canvas gives x in [-960, 960] and y in [-540,
        // 540], compared directly against anchoredPosition.
        float _boundLeft = -this.canvasRectTransform.sizeDelta.x / 2;
        float _boundRight = this.canvasRectTransform.sizeDelta.x / 2;
        float _boundBot = -this.canvasRectTransform.sizeDelta.y / 2;
        float _boundUp = this.canvasRectTransform.sizeDelta.y / 2;
        if (IsMain)
        {
            mainDetailRect.position = Request.Follow.position;
            //跟随目标中心点
            Vector2 _followOffset = new Vector2(0.5f, 0.5f) - Request.Follow.pivot;
            // Moves from the target's pivot to its centre. A pivot of (0, 1) and a size of (100,
            // 40) give (0.5, -0.5) * (100, 40) = (50, -20).
            mainDetailRect.anchoredPosition += _followOffset * Request.Follow.sizeDelta;

            Vector2 _selfOffset = Vector2.zero;
            if (Request.Dir == DetailDirection.Up)
            {
                // Half the target's height, plus half the box's height, plus Space. A height of
                // 40, a box of 200 and a Space of 10 lift the box by 20 + 100 + 10 = 130.
                _selfOffset += new Vector2(0, Request.Follow.sizeDelta.y / 2 + mainDetailRect.sizeDelta.y / 2 + Request.Space);
            }
            else if (Request.Dir == DetailDirection.Down)
            {
                _selfOffset += new Vector2(0, -Request.Follow.sizeDelta.y / 2 - mainDetailRect.sizeDelta.y / 2 - Request.Space);
            }
            else if (Request.Dir == DetailDirection.Left)
            {
                _selfOffset += new Vector2(-Request.Follow.sizeDelta.x / 2 - mainDetailRect.sizeDelta.x / 2 - Request.Space, 0);
            }
            else if (Request.Dir == DetailDirection.Right)
            {
                _selfOffset += new Vector2(Request.Follow.sizeDelta.x / 2 + mainDetailRect.sizeDelta.x / 2 + Request.Space, 0);
            }
            //转向偏移
            mainDetailRect.anchoredPosition += _selfOffset;
            mainDetailRect.anchoredPosition += Request.Offset;

            // The edges treat anchoredPosition as the box's centre.
            float _theLeft = mainDetailRect.anchoredPosition.x - mainDetailRect.sizeDelta.x / 2;
            float _theRight = mainDetailRect.anchoredPosition.x + mainDetailRect.sizeDelta.x / 2;
            float _theBot = mainDetailRect.anchoredPosition.y - mainDetailRect.sizeDelta.y / 2;
            float _theUp = mainDetailRect.anchoredPosition.y + mainDetailRect.sizeDelta.y / 2;
            // Edges are measured once, before any shift. A left edge at -1000 against a bound of
            // -960 moves the box right by 40.
            if(_theLeft < _boundLeft)
            {
                mainDetailRect.anchoredPosition += new Vector2(_boundLeft - _theLeft, 0);
            }
            if (_theRight > _boundRight)
            {
                mainDetailRect.anchoredPosition += new Vector2(_boundRight - _theRight, 0);
            }
            if (_theBot < _boundBot)
            {
                mainDetailRect.anchoredPosition += new Vector2(0, _boundBot - _theBot);
            }
            if(_theUp > _boundUp)
            {
                mainDetailRect.anchoredPosition += new Vector2(0, _boundUp - _theUp);
            }
            mainDetailRect.GetComponent<CanvasGroup>().alpha = 1;
            if (IsSec)
            {
                bool _reDo = false;
                int _passes = 0;
                // The row starts on the left of the main box for Up, Down and Left, and on the
                // right only for Right.
                bool _isLeft = Request.Dir == DetailDirection.Up || Request.Dir == DetailDirection.Down || Request.Dir == DetailDirection.Left;
                // Flips sides until the row fits horizontally. If it fits on neither side, the loop
                // stops after trying both and keeps the second side. Vertical overflow is clamped on each pass.
                while (!_reDo && _passes++ < 2)
                {
                    // Resetting to the main box's position on every pass keeps side offsets from
                    // adding up across passes; Request.Offset reaches the row only through the
                    // main box's position.
                    secHorRect.position = mainDetailRect.position;
                    _selfOffset = Vector2.zero;
                    if (_isLeft)
                    {
                        _selfOffset += new Vector2(-mainDetailRect.sizeDelta.x / 2 - Request.Space - secHorRect.sizeDelta.x / 2, 0);
                    }
                    else
                    {
                        _selfOffset += new Vector2(mainDetailRect.sizeDelta.x / 2 + Request.Space + secHorRect.sizeDelta.x / 2, 0);
                    }
                    //转向偏移
                    secHorRect.anchoredPosition += _selfOffset;

                    _theLeft = secHorRect.anchoredPosition.x - secHorRect.sizeDelta.x / 2;
                    _theRight = secHorRect.anchoredPosition.x + secHorRect.sizeDelta.x / 2;
                    _theBot = secHorRect.anchoredPosition.y - secHorRect.sizeDelta.y / 2;
                    _theUp = secHorRect.anchoredPosition.y + secHorRect.sizeDelta.y / 2;
                    if (_theLeft < _boundLeft)
                    {
                        _isLeft = false;
                    }
                    if (_theRight > _boundRight)
                    {
                        _isLeft = true;
                    }
                    // Fitting on both horizontal edges ends the loop with the row where it is.
                    if (_theLeft >= _boundLeft && _theRight <= _boundRight)
                    {
                        _reDo = true;
                    }
                    if (_theBot < _boundBot)
                    {
                        secHorRect.anchoredPosition += new Vector2(0, _boundBot - _theBot);
                    }
                    if (_theUp > _boundUp)
                    {
                        secHorRect.anchoredPosition += new Vector2(0, _boundUp - _theUp);
                    }
                }
                // The choice follows Request.Dir, not the side the loop ended on; reversing puts
                // the first column at the right end of the row.
                if (Request.Dir == DetailDirection.Up || Request.Dir == DetailDirection.Down || Request.Dir == DetailDirection.Left)
                {
                    secHorRect.GetComponent<HorizontalLayoutGroup>().reverseArrangement = true;
                }
                else
                {
                    secHorRect.GetComponent<HorizontalLayoutGroup>().reverseArrangement = false;
                }
                secHorRect.GetComponent<CanvasGroup>().alpha = 1;
                return;
            }
        }
        else if (IsSec)
        {
            // With no main box, the row itself is placed against the target using the same centre,
            // direction, offset and clamping steps as the main box.
            secHorRect.position = Request.Follow.position;
            //跟随目标中心点
            Vector2 _followOffset = new Vector2(0.5f, 0.5f) - Request.Follow.pivot;
            secHorRect.anchoredPosition += _followOffset * Request.Follow.sizeDelta;

            Vector2 _selfOffset = Vector2.zero;
            if (Request.Dir == DetailDirection.Up)
            {
                _selfOffset += new Vector2(0, Request.Follow.sizeDelta.y / 2 + secHorRect.sizeDelta.y / 2 + Request.Space);
            }
            else if (Request.Dir == DetailDirection.Down)
            {
                _selfOffset += new Vector2(0, -Request.Follow.sizeDelta.y / 2 - secHorRect.sizeDelta.y / 2 - Request.Space);
            }
            else if (Request.Dir == DetailDirection.Left)
            {
                _selfOffset += new Vector2(-Request.Follow.sizeDelta.x / 2 - secHorRect.sizeDelta.x / 2 - Request.Space, 0);
            }
            else if (Request.Dir == DetailDirection.Right)
            {
                _selfOffset += new Vector2(Request.Follow.sizeDelta.x / 2 + secHorRect.sizeDelta.x / 2 + Request.Space, 0);
            }
            //转向偏移
            secHorRect.anchoredPosition += _selfOffset;
            secHorRect.anchoredPosition += Request.Offset;

            float _theLeft = secHorRect.anchoredPosition.x - secHorRect.sizeDelta.x / 2;
            float _theRight = secHorRect.anchoredPosition.x + secHorRect.sizeDelta.x / 2;
            float _theBot = secHorRect.anchoredPosition.y - secHorRect.sizeDelta.y / 2;
            float _theUp = secHorRect.anchoredPosition.y + secHorRect.sizeDelta.y / 2;
            if (_theLeft < _boundLeft)
            {
                secHorRect.anchoredPosition += new Vector2(_boundLeft - _theLeft, 0);
            }
            if (_theRight > _boundRight)
            {
                secHorRect.anchoredPosition += new Vector2(_boundRight - _theRight, 0);
            }
            if (_theBot < _boundBot)
            {
                secHorRect.anchoredPosition += new Vector2(0, _boundBot - _theBot);
            }
            if (_theUp > _boundUp)
            {
                secHorRect.anchoredPosition += new Vector2(0, _boundUp - _theUp);
            }
            // Here only Left reverses the column order.
            if (Request.Dir == DetailDirection.Left)
            {
                secHorRect.GetComponent<HorizontalLayoutGroup>().reverseArrangement = true;
            }
            else
            {
                secHorRect.GetComponent<HorizontalLayoutGroup>().reverseArrangement = false;
            }
            secHorRect.GetComponent<CanvasGroup>().alpha = 1;
        }
    }

}
