/*
 * Hands out yield instructions for coroutines. One shared instance is reused for end of frame, for
 * fixed update and for each WaitForSeconds duration, so repeated waits do not allocate, while
 * realtime waits are created fresh on every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoroutineUtil
{
    private static WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
    private static WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();

    public static WaitForEndOfFrame WaitForEndOfFrame
    {
        get { return endOfFrame; }
    }

    public static WaitForFixedUpdate WaitForFixedUpdate
    {
        get { return fixedUpdate; }
    }

    /// <summary>
    /// Int and float durations have separate caches, so WaitForSeconds(1) and WaitForSeconds(1f)
    /// return different objects; each new duration adds an entry that is never removed.
    /// </summary>
    private static Dictionary<int, WaitForSeconds> WaitForSecondsICache = new Dictionary<int, WaitForSeconds>();
    private static Dictionary<float, WaitForSeconds> WaitForSecondsFCache = new Dictionary<float, WaitForSeconds>();

    public static WaitForSeconds WaitForSeconds(int seconds)
    {
        if (WaitForSecondsICache.ContainsKey(seconds))
        {
            return WaitForSecondsICache[seconds];
        }

        WaitForSeconds waitSec = new WaitForSeconds(seconds);
        WaitForSecondsICache.Add(seconds, waitSec);
        return waitSec;
    }

    public static WaitForSeconds WaitForSeconds(float seconds)
    {
        // Float keys must match exactly, so 0.1f and a computed 0.1000001f get separate entries.
        if (WaitForSecondsFCache.ContainsKey(seconds))
        {
            return WaitForSecondsFCache[seconds];
        }

        WaitForSeconds waitSec = new WaitForSeconds(seconds);
        WaitForSecondsFCache.Add(seconds, waitSec);
        return waitSec;
    }

    public static WaitForSecondsRealtime WaitForSecondsRealtime(int seconds)
    {
        WaitForSecondsRealtime waitSec = new WaitForSecondsRealtime(seconds);
        return waitSec;
    }

    public static WaitForSecondsRealtime WaitForSecondsRealtime(float seconds)
    {
        WaitForSecondsRealtime waitSec = new WaitForSecondsRealtime(seconds);
        return waitSec;
    }
}
