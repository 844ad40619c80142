/*
 * Holds a name and an integer index in a serializable data record.
 */
using System;

[System.Serializable]
public class ThemeData
{
    public string Name;
    public int Index;
}
