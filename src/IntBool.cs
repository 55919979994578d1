/*
 * Plain int and bool pair whose ToString prints "(int, bool)".
 */
using UnityEngine;

public struct IntBool
{
    public int intValue;
    public bool boolValue;

    public override string ToString()
    {
        return "(" + intValue.ToString() + ", " + boolValue.ToString() + ")";
    }
}
