/*
 * Defines a UI request type that carries an optional close callback.
 */
using System;

public class UIRequest_GodAbility : UIRequest
{
    public Action OnClose { get; set; }
}
