/*
 * Yieldable handle for an asset delivered later: a coroutine that yields it waits until
 * CompleteInternal stores the asset, marks it done and raises completed once.
 */
using UnityEngine;
using UnityEngine.Events;

public class TRResourceRequest : CustomYieldInstruction
{
    public bool isDone { get; private set; }
    public UnityEngine.Object asset { get; private set; }

    public event UnityAction<TRResourceRequest> completed;

    public override bool keepWaiting
    {
        get
        {
            return !isDone;
        }
    }

    public TRResourceRequest()
    {
        isDone = false;
    }

    public void CompleteInternal(UnityEngine.Object Asset)
    {
        // Only the first completion counts; later calls cannot replace the asset or fire the event
        // again.
        if (!isDone)
        {
            asset = Asset;
            isDone = true;

            if (completed != null)
            {
                completed (this);
            }
        }
    }
}
