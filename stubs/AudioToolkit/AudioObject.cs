// Stand-in for the audio toolkit's AudioObject (global namespace): one playing sound made by
// AudioController. It holds its settings; a sound effect ends after its first frame, music when stopped.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
    public float pitch = 1f;

    internal string audioID;
    internal bool isMusic;
    internal AudioController controller;

    private void Update()
    {
        if (!isMusic)
        {
            Stop();
        }
    }

    internal void Stop()
    {
        if (controller != null)
        {
            controller.Finished(this);
        }
        Destroy(gameObject);
    }
}
