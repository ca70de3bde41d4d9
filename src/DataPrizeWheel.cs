using System;
using System.Collections.Generic;

/// <summary>
/// A prize wheel and the options on its segments.
/// </summary>
[Serializable]
public class DataPrizeWheel
{
    public string identifier;
    public List<PrizeWheelOptionData> options = new List<PrizeWheelOptionData>();
}
