/*
 * Carries the settings for a detail popup: content callbacks, the rect to follow, spacing, text
 * alignment, direction and offset. Detail is a serializable title and description pair.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UIRequest_Detail : UIRequest
{
    public Func<Detail> GetMainDetails { get; set; }
    public Func<List<Detail>> GetSecDetails { get; set; }
    public RectTransform Follow { get; set; }
    public float Space { get; set; }
    public TextAlignmentOptions MainDesTextAlignmentOptions { get; set; }
    public DetailDirection Dir { get; set; }
    public Vector2 Offset { get; set; }
}

[System.Serializable]
public class Detail
{
    public string title;
    public string description;
}
