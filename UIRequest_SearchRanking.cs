/*
 * Request object for the search ranking screen, carrying an optional close callback.
 */
using System;

public class UIRequest_SearchRanking : UIRequest
{
    public System.Action OnClose { get; set; }
}
