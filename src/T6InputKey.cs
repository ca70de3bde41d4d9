/*
 * Gives every input key three listener lists indexed by InputState, which Init creates.
 * ProcessInput asks the subclass for Down and Up edges and dispatches the Pressed or Released
 * list. Each listener is tied to a context, and registering one asks that context to remove it
 * again through AddDestroyedCallback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public struct T6InputListener
{
    public IT6MonoInterface Context;
    public System.Func<bool> Callback;

    public T6InputListener(IT6MonoInterface Context, System.Func<bool> Callback)
    {
        this.Context = Context;
        this.Callback = Callback;
    }
}

[System.Serializable]
public abstract class T6InputKey : T6MonoBehaviour
{
    protected List<T6InputListener>[] Listeners = new List<T6InputListener>[3];
    /// <summary>
    /// Sign applied to pressure by subclasses that use it, such as T6UnityKey.
    /// </summary>
    public int Direction = 1;

    public virtual void ProcessInput()
    {
        if (Down())
        {
            Dispatch( Listeners[(int)InputState.Pressed]);
        }
        if (Up())
        {
            Dispatch(Listeners[(int)InputState.Released]);
        }
    }

    public virtual void Init()
    {
        for(int i = 0; i < Listeners.Length; i++)
        {
            Listeners[i] = new List<T6InputListener>();
        }
    }

    public void AddListener(IT6MonoInterface Context, InputState State, System.Func<bool> Callback)
    {
        Listeners[(int)State].Add(
            new T6InputListener(Context, Callback)
            );
        // Each registration adds a further destroyed callback; RemoveListener drops every listener
        // of the context in one call, so the repeats find nothing more to remove.
        Context.AddDestroyedCallback(delegate () {
            RemoveListener(Context);
        });
    }

    public void PushListener(IT6MonoInterface Context, InputState State, System.Func<bool> Callback)
    {
        Listeners[(int)State].Insert(0,
            new T6InputListener(Context, Callback)
            );
        Context.AddDestroyedCallback(delegate () {
            RemoveListener(Context);
        });
    }

    public void Dispatch(List<T6InputListener> Callbacks)
    {
        if (Callbacks == null)
            return;
        // The walk runs from the last listener to the first, and a callback returning true stops
        // the rest. The bounds check covers callbacks that remove listeners: with three listeners,
        // if the one at index 2 removes two entries, the count falls to 1, index 1 is skipped and
        // index 0 still runs.
        for (int i = Callbacks.Count-1; i >= 0; i--)
        {
            if (i >= Callbacks.Count)
                continue;
            bool ShouldBlock =
                Callbacks[i].Callback();
            if (ShouldBlock)
                break;
        }
    }

    public void RemoveListener(IT6MonoInterface Context)
    {
        foreach (List<T6InputListener> Callbacks in Listeners)
        {
            // The walk runs backwards so that each removal only shifts entries that have already
            // been visited.
            for(int i = Callbacks.Count-1; i >= 0; i--)
            {
                T6InputListener Listener = Callbacks[i];
                if (Listener.Context == Context)
                {
                    Callbacks.Remove(Listener);
                }
            }
        }
    }

    public abstract bool Down();
    public abstract bool Up();
    public abstract bool Pressed();
    public abstract float Pressure();

    public void PrintListeners()
    {
        foreach (List<T6InputListener> Callbacks in Listeners)
        {
            for (int i = Callbacks.Count - 1; i >= 0; i--)
            {
                T6InputListener Listener = Callbacks[i];
            }
        }
    }
}
