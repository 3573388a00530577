/*
 * Request data for the genealogy view: a target human and a close callback.
 */
using System;
using UnityEngine;

public class UIRequest_Genealogy : UIRequest
{
    public Human Target { get; set; }
    public Action OnClose { get; set; }
}
