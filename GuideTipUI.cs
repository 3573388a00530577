/*
 * Serializable record pairing a GuideType with a UI object and an isAlwaysShow flag.
 */
using System;
using UnityEngine;

[Serializable]
public class GuideTipUI
{
    public GuideType guideType;
    public GameObject uiObj;
    public bool isAlwaysShow;
}
