using System;

/// <summary>
/// A breakable object: the score for breaking it and the strength needed.
/// </summary>
[Serializable]
public class DataDestructable
{
    public string identifier;
    public int score;
    public int strengthToBreak;
}
