/*
 * Multicast callbacks tied to an owner's lifetime. Add subscribes a callback and registers a
 * destroyed hook with the IT6MonoInterface context, and that hook unsubscribes the callback again.
 * Invoke calls whatever is still subscribed, and does nothing when the list is empty. The generic
 * version does the same with one argument.
 */
using UnityEngine;
using UnityEngine.Events;

public class T6SafeAction
{
    private UnityAction Action;

    public T6SafeAction()
    {
    }

    public void Add(IT6MonoInterface Context, UnityAction Callback)
    {
        Action += Callback;
        Context.AddDestroyedCallback(
            () => {
                Action -= Callback;
            }
        );
    }

    public void Invoke()
    {
        if (Action != null)
        {
            Action();
        }
    }
}

public class T6SafeAction<T>
{
    private UnityAction<T> Action;

    public T6SafeAction()
    {
    }

    public void Add(IT6MonoInterface Context, UnityAction<T> Callback)
    {
        Action += Callback;
        Context.AddDestroyedCallback(
            () => {
                Action -= Callback;
            }
        );
    }

    public void Invoke(T Arg)
    {
        if (Action != null)
        {
            Action(Arg);
        }
    }
}
