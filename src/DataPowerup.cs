using System;

/// <summary>
/// A powerup: its type, price, how many one purchase gives and whether a race uses it up.
/// </summary>
[Serializable]
public class DataPowerup
{
    public string identifier;
    public string type;
    public string nameTranslationKey;
    public int diamondCost;
    public int amount;
    public bool isConsumable;
    public string saleBanner;
}
