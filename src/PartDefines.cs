/// <summary>
/// Enums for choosing an accelerometer axis, for how audio sub-items are picked, and for whether a
/// sub-item is a clip or an item.
/// </summary>
public enum AcceleromterAxis
{
    x,
    y,
    z
}

public enum AudioPickSubItemMode
{
    Disabled,
    Random,
    RandomNotSameTwice,
    Sequence,
    SequenceWithRandomStart,
    AllSimultaneously,
    TwoSimultaneously,
    StartLoopSequenceWithFirst,
    RandomNotSameTwiceOddsEvens
}

public enum AudioSubItemType
{
    Clip,
    Item
}
