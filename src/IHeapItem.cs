/// <summary>
/// A heap element that can be compared with others and stores its own heap position.
/// </summary>
public interface IHeapItem<T> : System.IComparable<T>
{
    int Index
    {
        get;
        set;
    }
}
