/*
 * Two ints and a bool; unlike the field order, ToString puts the bool first, as "(bool: first,
 * second)".
 */
using UnityEngine;

public struct IntIntBool
{
    public int intValue01;
    public int intValue02;
    public bool boolValue;

    public override string ToString()
    {
        return "(" + boolValue.ToString() + ": " + intValue01.ToString() + ", " + intValue02.ToString() + ")";
    }
}
