/*
 * Each frame, copies this object's world position and/or rotation, as the two flags choose, onto
 * the listener returned by AudioListenerUtil.Get, and does nothing while no listener is found.
 */
using UnityEngine;

public class AudioListenerMover : MonoBehaviour
{
    [SerializeField]
    private bool copyPosition = true;

    [SerializeField]
    private bool copyRotation = true;

    private void Update()
    {
        var listener = AudioListenerUtil.Get();

        if (listener != null)
        {
            // With both flags set, one SetPositionAndRotation call replaces the two separate
            // assignments below.
            if (copyPosition && copyRotation)
            {
                listener.transform.SetPositionAndRotation(transform.position, transform.rotation);
            }
            else
            {
                if (copyPosition)
                {
                    listener.transform.position = transform.position;
                }

                if (copyRotation)
                {
                    listener.transform.rotation = transform.rotation;
                }
            }
        }
    }
}
