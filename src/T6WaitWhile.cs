using UnityEngine;

/// <summary>
/// Suspends a coroutine while the predicate answers true.
/// </summary>
public class T6WaitWhile : CustomYieldInstruction
{
    private readonly System.Func<bool> predicate;

    public T6WaitWhile(System.Func<bool> predicate)
    {
        this.predicate = predicate;
    }

    public override bool keepWaiting
    {
        get { return predicate(); }
    }
}
