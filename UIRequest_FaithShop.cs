/*
 * Request data for opening the faith shop, carrying a callback to run when it closes.
 */
using System;
using UnityEngine;

public class UIRequest_FaithShop : UIRequest
{
    public Action OnClose { get; set; }
}
