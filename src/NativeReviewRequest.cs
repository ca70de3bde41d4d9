/*
 * Only writes a log line when debug messages are active; this method opens no review screen.
 */
using UnityEngine;


public class NativeReviewRequest
{
    public static void RequestReview()
    {
        if (GameController.debugMessagesActive)
        {
            Debug.Log("Requested new IOS 10.3+ app review screen");
        }
    }

}
