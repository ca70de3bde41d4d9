/*
 * Starts any coroutine on one shared singleton object, so callers do not need a MonoBehaviour of
 * their own.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class T6GlobalCoroutines : Singleton<T6GlobalCoroutines>
{
    public void Add(IEnumerator Numerator)
    {
        StartCoroutine(Numerator);
    }
}
