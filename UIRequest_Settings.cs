/*
 * Extends UIRequest with one settable Action property, OnClose, which defaults to null.
 */
using System;

public class UIRequest_Settings : UIRequest
{
    public Action OnClose { get; set; }
}
