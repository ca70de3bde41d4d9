/*
 * Groups input keys by category and routes per-frame processing and listener registration to them.
 * On Awake, every T6InputKey component on each container object is initialized and stored in its
 * group. Each Update then runs ProcessInput on every stored key. Listener calls reach only the
 * keys in groups whose Category matches, so they only work after Awake has filled InputKeys.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct T6InputKeyData
{
    public InputCategory Category;
    public GameObject[] InputKeyContainers;
    [HideInInspector]
    public List<T6InputKey> InputKeys;

    public T6InputKeyData(int Length)
    {
        // The constructor leaves Category as MenuBack, so it must be set for the entry to be found
        // by any other category.
        Category = InputCategory.MenuBack;
        InputKeyContainers = new GameObject[Length];
        InputKeys = new List<T6InputKey>();
    }
}

public class T6Input : Singleton<T6Input>
{
    public List<T6InputKeyData> InputKeyData = new List<T6InputKeyData>();

    protected void Awake()
    {
        OnAwake();
    }

    public void Update()
    {
        OnUpdate();
    }

    protected virtual void OnAwake()
    {
        for(int i = 0; i < InputKeyData.Count; i++)
        {
            // The entries are structs, so this is a copy; the write back to the list at the end of
            // the loop is what keeps the filled InputKeys.
            T6InputKeyData InKeys = InputKeyData[i];
            InKeys.InputKeys = new List<T6InputKey>();
            foreach (GameObject ServiceContainer in InKeys.InputKeyContainers)
            {
                T6InputKey[] Services = ServiceContainer
                    .GetComponents<T6InputKey>();
                foreach (T6InputKey Service in Services)
                {
                    // Init must come before any AddListener, because it creates the lists those
                    // calls add to.
                    Service.Init();
                    InKeys.InputKeys.Add(Service);
                }
            }
            InputKeyData[i] = InKeys;
        }
        
    }

    protected virtual void OnUpdate()
    {
        foreach(T6InputKeyData KeyContainer in InputKeyData)
        {
            foreach(T6InputKey Key in KeyContainer.InputKeys)
            {
                Key.ProcessInput();
            }
        }
    }

    public virtual void AddListener(IT6MonoInterface Context,
        InputCategory Category,
        InputState State,
        System.Func<bool> Callback)
    {
        foreach (T6InputKeyData KeyContainer in InputKeyData)
        {
            if (KeyContainer.Category == Category)
            {
                foreach (T6InputKey Key in KeyContainer.InputKeys)
                {
                    // Each key appends the listener; because Dispatch walks from the end, the
                    // newest added listener is called first and can block the older ones.
                    Key.AddListener(Context, State, Callback);
                }
            }
        }
    }

    public virtual void PushListener(IT6MonoInterface Context,
        InputCategory Category,
        InputState State,
        System.Func<bool> Callback)
    {
        foreach (T6InputKeyData KeyContainer in InputKeyData)
        {
            if (KeyContainer.Category == Category)
            {
                foreach (T6InputKey Key in KeyContainer.InputKeys)
                {
                    // Each key inserts the listener at the front, so it is called after all the
                    // others and only if none of them blocks.
                    Key.PushListener(Context, State, Callback);
                }
            }
        }
    }

    public virtual void RemoveListener(InputCategory Category,IT6MonoInterface Context)
    {
        foreach (T6InputKeyData KeyContainer in InputKeyData)
        {
            if (KeyContainer.Category == Category)
            {
                foreach (T6InputKey Key in KeyContainer.InputKeys)
                {
                    Key.RemoveListener(Context);
                }
            }
        }
    }

    /// <summary>
    /// Unlike RemoveListener, this clears the context from every group whatever its category.
    /// </summary>
    public virtual void RemoveAll(IT6MonoInterface Context)
    {
        foreach (T6InputKeyData KeyContainer in InputKeyData)
        {
            foreach (T6InputKey Key in KeyContainer.InputKeys)
            {
                Key.RemoveListener(Context);
            }
        }
    }

    public float GetPressure(InputCategory Category)
    {
        float Pressure = 0;
        foreach (T6InputKeyData KeyContainer in InputKeyData)
        {
            if (KeyContainer.Category == Category)
            {
                foreach (T6InputKey Key in KeyContainer.InputKeys)
                {
                    // Sums over every matching key and entry, so a key reporting 1 and another
                    // reporting -1 give 0.
                    Pressure += Key.Pressure();
                }
            }
        }
        return Pressure;
    }

    public void PrintListeners(InputCategory Category)
    {
        Debug.Log("Checking listeners for key: " + Category);
        foreach (T6InputKeyData KeyContainer in InputKeyData)
        {
            if (KeyContainer.Category == Category)
            {
                foreach (T6InputKey Key in KeyContainer.InputKeys)
                {
                    Key.PrintListeners();
                }
            }
        }
    }
}
