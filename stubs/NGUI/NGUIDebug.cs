// Stands in for NGUI's NGUIDebug: lines logged for the screen are kept in Lines (and logged).
using System.Collections.Generic;
using UnityEngine;

public static class NGUIDebug
{
    public static List<string> Lines = new List<string>();

    public static void Log(string text)
    {
        Lines.Add(text);
        Debug.Log(text);
    }
}
