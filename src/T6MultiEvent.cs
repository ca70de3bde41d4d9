/*
 * Counts pending asynchronous tasks and runs one callback when all of them have reported back. Add
 * raises the count and hands the task a completion action. Wait runs its callback at once if
 * nothing is pending and otherwise stores it. Wrap adds another T6MultiEvent's completion as one
 * task.
 */
using UnityEngine;
using UnityEngine.Events;

public class T6MultiEvent
{
    private int Count;
    private UnityAction Callback;

    public T6MultiEvent()
    {
    }

    public void Add(UnityAction<UnityAction> Function)
    {
        ++Count;

        // Each completion lowers the count, and when it reaches zero the stored callback runs. The
        // callback is never cleared, so it runs again if later tasks are added and then finish.
        Function(() => {
            --Count;
            if (Count == 0 && Callback != null)
            {
                Callback();
            }
        });
    }

    public void Wait(UnityAction Callback)
    {
        if (Count == 0)
        {
            Callback();
        }
        else
        {
            // Only one callback is kept, so a second Wait while tasks are pending replaces the
            // first.
            this.Callback = Callback;
        }
    }

    public void Wrap(T6MultiEvent Event, UnityAction Callback)
    {
        Add(Completed =>
        {
            Event.Wait(() => {
                Callback();
                Completed();
            });
        });
    }

    public bool Completed()
    {
        return Count == 0;
    }
}
