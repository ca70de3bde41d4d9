/*
 * Logs an error naming the kind of cheat whenever either public handler is invoked.
 */
using UnityEngine;

public class HackDetector : MonoBehaviour
{
    public void ObscuredCheatingDetected()
    {
        Debug.LogError("CHEATER: ObscuredCheatingDetected");
    }

    public void SpeedHackDetected()
    {
        Debug.LogError("CHEATER: SpeedHackDetected");
    }
}
