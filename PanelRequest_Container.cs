/*
 * Callbacks the container panel polls on each refresh for its position and count.
 */
using System;
using UnityEngine;

public class PanelRequest_Container : UIRequest
{
    public Func<Vector3> GetPos { get; set; }
    public Func<int> GetCount { get; set; }
}
