using System;

/// <summary>
/// One segment of a prize wheel: a reward type ("gold", "diamond", a character...) and amount.
/// </summary>
[Serializable]
public class PrizeWheelOptionData
{
    public string type;
    public int amount;
    public float chance;
}
