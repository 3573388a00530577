/*
 * Holds inspector-assigned lists of UI, panel and overlay GameObjects as a reusable asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/UIRef")]
public class Config_UIRefs : ScriptableObject
{
    public List<GameObject> uiRefs;
    public List<GameObject> panelRefs;
    public List<GameObject> overlayRefs;
}
