/*
 * Plays the AudioController sound named by Audio when triggered and stops that same sound when the
 * trigger stops.
 */
using UnityEngine;

public class TriggerableAudio : Triggerable
{
    public string Audio;

    public override void OnStart()
    {
        AudioController.Play(Audio);
    }

    public override void OnStop()
    {
        AudioController.Stop(Audio);
    }
}
