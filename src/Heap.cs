/*
 * Keeps items in an array-backed binary heap in which the item that CompareTo ranks highest sits
 * in slot 0. Each item stores its own slot in Index, and Swap keeps that field in step with the
 * array, so Contains and UpdateItem need no search. Add sifts a new item up from the end; Shift
 * takes slot 0, moves the last item there and sifts it down.
 */
using System;
public partial class Heap<T> where T : IHeapItem<T>
{
    private T[] Items;
    private int ItemCount;

    public Heap(int Size)
    {
        // Capacity is fixed at Size, so adding past it throws IndexOutOfRangeException.
        Items = new T[Size];
    }

    public void Add(T Item)
    {
        Item.Index = ItemCount;
        Items[ItemCount] = Item;
        SortUp(Item);
        ItemCount++;
    }

    public int Count
    {
        get {
            return ItemCount;
        }
    }

    public T Shift()
    {
        T First = Items[0];
        ItemCount--;
        Items[0] = Items[ItemCount];
        Items[0].Index = 0;
        Sortdown(Items[0]);
        return First;
    }

    private void Swap(T a, T b)
    {
        // The slots are written with the old indices first and the Index fields exchanged after;
        // the other order would put both items in one slot.
        Items[a.Index] = b;
        Items[b.Index] = a;
        int HoldIndex = a.Index;
        a.Index = b.Index;
        b.Index = HoldIndex;
    }

    public void UpdateItem(T Item)
    {
        SortUp(Item);
    }

    public bool Contains(T Item)
    {
        return Equals(Items[Item.Index], Item);
    }

    private void Sortdown(T Item)
    {
        while (true)
        {
            // Children of slot i are 2i + 1 and 2i + 2; the item swaps with the child that ranks higher.
            int Left = Item.Index * 2 + 1;
            int Right = Left + 1;
            if (Left >= ItemCount)
            {
                break;
            }
            int Swapindex = Left;
            if (Right < ItemCount && Items[Left].CompareTo(Items[Right]) < 0)
            {
                Swapindex = Right;
            }
            if (Item.CompareTo(Items[Swapindex]) < 0)
            {
                Swap(Item, Items[Swapindex]);
            }
            else
            {
                break;
            }
        }
    }

    private void SortUp(T Item)
    {
        while (true)
        {
            // For the root, (0 - 1) / 2 truncates to 0, so the item is compared with itself, and
            // the loop stops unless that comparison is positive.
            int Index = (Item.Index - 1) / 2;
            T Other = Items[Index];
            if(Item.CompareTo(Other) > 0)
            {
                Swap(Item, Other);
            }
            else
            {
                break;
            }
        }
    }
}
