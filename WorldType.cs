/*
 * World kinds as bit flags; All ORs the four of them, giving 15.
 */
using System;

[Flags]
public enum WorldType
{
    None = 0,
    Main = 1,
    Dead = 2,
    God = 4,
    Empty = 8,
    All = Empty | God | Dead | Main
}
