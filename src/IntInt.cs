/*
 * Plain pair of two ints whose ToString prints "(first, second)".
 */
using UnityEngine;

public struct IntInt
{
    public int value01;
    public int value02;

    public override string ToString()
    {
        return "(" + value01.ToString() + ", " + value02.ToString() + ")";
    }
}
