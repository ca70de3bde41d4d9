/*
 * Keeps one AudioListener in a static field: Awake stores its own, and Get searches the scene when
 * the field is empty or destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(AudioListener))]
public class AudioListenerUtil : MonoBehaviour
{
    private static AudioListener audioListener;

    private void Awake()
    {
        audioListener = GetComponent<AudioListener>();
    }

    public static AudioListener Get()
    {
        if (audioListener == null)
        {
            audioListener = FindObjectOfType<AudioListener>();
        }

        return audioListener;
    }
}
