/*
 * Random helpers built on Unity's Random, with an inclusive integer range.
 */
using UnityEngine;
using System.Collections.Generic;

public static class T6Random
{
    public static T RandomInList<T>(List<T> List)
    {
        int Index = Random.Range(0, List.Count);
        return List[Index];
    }

    public static T RandomInArray<T>(T[] Arr)
    {
        int Index = Random.Range(0, Arr.Length);
        return Arr[Index];
    }

    public static int Range(int Min, int Max)
    {
        // Unity's integer Range excludes Max, so adding 1 makes Max inclusive: Range(1, 6) returns
        // 1 to 6.
        return Random.Range(Min, Max + 1);
    }

    public static float Range(float Min, float Max)
    {
        return Random.Range(Min, Max);
    }
}
