/*
 * Holds a number and its text together as one serializable pair.
 */
using System;

[Serializable]
public class IntStringCombo
{
    public int number;
    public string text;
}
