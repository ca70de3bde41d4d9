/*
 * Static helpers for copying lists and arrays, formatting times, making shuffled copies, and
 * timing with coroutines that run on a caller's MonoBehaviour. It also gives the screen aspect
 * ratio and depth-first searches of a transform hierarchy by keywords in names.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Common methods
/// </summary>
public class T6Utils
{
    static public void AppendList<T>(ref List<T> List1, List<T> List2)
    {
        // A null List1 is replaced with a new list, which is why it is passed by ref. A null List2
        // makes the foreach throw.
        if (List1 == null)
        {
            List1 = new List<T>();
        }

        foreach (T E in List2)
        {
            List1.Add(E);
        }
    }

    static public List<T> ArrayToList<T>(ref T[] Arr)
    {
        // Builds a new list in array order and leaves the array unchanged.
        var List = new List<T>();
        foreach (T E in Arr)
        {
            List.Add(E);
        }

        return List;
    }

    static public string FormatSecondsToString(float Time)
    {
        TimeSpan ts = TimeSpan.FromSeconds(Time);
        // Only minutes, seconds and milliseconds are shown, so hours are dropped: 3725.5 seconds
        // gives 02:05.500.
        return string.Format("{0:00}:{1:00}.{2:000}", ts.Minutes, ts.Seconds, ts.Milliseconds);
    }

    static public bool ArrayContains<T>(ref T[] Arr, T Obj)
    {
        for (int i = 0; i < Arr.Length; ++i)
        {
            // Calls Equals on each element, so reaching a null element throws.
            if (Arr[i].Equals(Obj))
            {
                return true;
            }
        }

        return false;
    }

    static public List<T> ShuffleList<T>(List<T> Original, int Seed = 123456)
    {
        var List = new List<T>();
        for (int i = 0; i < Original.Count; i++)
        {
            // Each element is inserted at a random index from 0 to List.Count inclusive, using the
            // inclusive T6Random.Range. The first element goes at 0, and the third at 0, 1 or 2.
            List.Insert(T6Random.Range(0, List.Count), Original[i]);
        }

        return List;
    }

    #region Mono

    static public int FixedFrameCount
    {
        get
        {
            // Fixed updates per second, rounded down: a fixedDeltaTime of 0.02 gives 50.
            return Mathf.FloorToInt(1 / Time.fixedDeltaTime);
        }
    }

    static public Coroutine DelayedCall(T6MonoBehaviour Context, float Time, UnityAction Callback)
    {
        // The coroutine runs on Context, so it stops if Context is destroyed or its GameObject is
        // deactivated before the delay ends. The returned handle can be passed to StopCoroutine.
        return Context.StartCoroutine(
            DelayedCall_Internal(Time, Callback)
        );
    }

    static public Coroutine DelayedCall(MonoBehaviour Context, float Time, UnityAction Callback)
    {
        return Context.StartCoroutine(
            DelayedCall_Internal(Time, Callback)
        );
    }

    static private IEnumerator DelayedCall_Internal(float Time, UnityAction Callback)
    {
        // WaitForSeconds uses scaled time, so the delay stretches with Time.timeScale and does not
        // end while it is 0.
        yield return new WaitForSeconds(Time);

        Callback();
    }

    static public IEnumerator MoveTo(GameObject Object, Vector3 Start, Vector3 Target, float Duration, Func<float, float> Smoothing = null)
    {
        if(Smoothing == null) {
            Smoothing = T6Math.SineSmooth;
        }
        
        // Duration is counted in fixed steps and not in seconds, so it takes Duration + 1 steps.
        // Because Vector3.Lerp is used, z is interpolated along with x and y.
        for(int i = 0; i <= Duration; ++i) {
            float Progress = i / Duration;
            // Sets localPosition, so Start and Target are in the parent's space. With Duration 4,
            // the progress passed to Smoothing runs 0, 0.25, 0.5, 0.75 and 1.
            Object.transform.localPosition = Vector3.Lerp(Start, Target, Smoothing(Progress));
            yield return new WaitForFixedUpdate();
        }
    }

    #endregion

    static public float AspectRatio
    {
        get
        {
            // The float cast avoids integer division, so 1920 by 1080 gives about 1.78.
            return (float)Screen.width / Screen.height;
        }
    }

	/////////////////////////////////////////////////////////////
	// Search children
	static public Transform FindTransformByKeyword(Transform Base, bool IgnoreCase, params string[] Keywords) {
        // Check is current node all matches keywords, before children
        bool AllMatch = true;
        // Only the name is lowered, so with IgnoreCase the keywords must already be lowercase to
        // match.
        string Name = IgnoreCase ? Base.name.ToLower() : Base.name;
        // Every keyword must appear in the name. With no keywords, Base itself matches and is
        // returned.
        foreach (string Keyword in Keywords) {
            if (!Name.Contains(Keyword)) {
                AllMatch = false;
                break;
            }
        }

        if (AllMatch) {
            return Base;
        }

        // Pass, Goto children, prefix order
        foreach (Transform t in Base) {
            // Depth-first search: the first match in an earlier child's subtree wins over any
            // later sibling.
            Transform GotTransform = FindTransformByKeyword(t, IgnoreCase, Keywords);
            if (GotTransform != null) {
                return GotTransform;
            }
        }

        return null;
    }

	/////////////////////////////////////////////////////////////
	// Search Components
    static public T FindComponentByKeyword<T>(Transform Base, bool IgnoreCase, params string[] Keywords) where T : Component {
        // Check is current node all matches keywords, before children
        bool AllMatch = true;
        string Name = IgnoreCase ? Base.name.ToLower() : Base.name;
        foreach (string Keyword in Keywords) {
            if (!Name.Contains(Keyword)) {
                AllMatch = false;
                break;
            }
        }

        // A node whose name matches but has no T is passed over, and the search goes on into its
        // children.
        if (AllMatch && Base.GetComponent<T>() != null) {
            return Base.GetComponent<T>();
        }

        // Component check in Children
        foreach (Transform t in Base) {
            
            T ComponentInChildren = FindComponentByKeyword<T>(t, IgnoreCase, Keywords);
            if (ComponentInChildren != null) {
                return ComponentInChildren;
            }
        }

        return null;
    }
}
