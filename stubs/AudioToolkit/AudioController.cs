// Stand-in for the audio toolkit's AudioController (global namespace): a scene singleton that plays sounds
// and music by audio id. Nothing is heard; it records what is playing. A sound effect is over after the
// frame it starts in; music plays until it is stopped or other music replaces it. With no AudioController in
// the scene nothing plays and Play returns null.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    private readonly List<AudioObject> playing = new List<AudioObject>();
    private AudioObject music;

    public static AudioObject Play(string audioID)
    {
        return Play(audioID, null);
    }

    public static AudioObject Play(string audioID, Transform parentObj)
    {
        AudioController controller = Instance;
        if (controller == null)
        {
            return null;
        }
        return controller.Begin(audioID, parentObj, false);
    }

    public static AudioObject PlayMusic(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
    {
        AudioController controller = Instance;
        if (controller == null)
        {
            return null;
        }
        StopMusic();
        controller.music = controller.Begin(audioID, null, true);
        return controller.music;
    }

    public static void StopMusic(float fadeOut = 0f)
    {
        AudioController controller = Instance;
        if (controller == null || controller.music == null)
        {
            return;
        }
        controller.music.Stop();
        controller.music = null;
    }

    public static void Stop(string audioID)
    {
        AudioController controller = Instance;
        if (controller == null)
        {
            return;
        }
        foreach (AudioObject audioObject in controller.playing.ToArray())
        {
            if (audioObject.audioID == audioID)
            {
                audioObject.Stop();
            }
        }
    }

    public static bool IsPlaying(string audioID)
    {
        AudioController controller = Instance;
        if (controller == null)
        {
            return false;
        }
        controller.playing.RemoveAll(a => a == null);
        return controller.playing.Exists(a => a.audioID == audioID);
    }

    private AudioObject Begin(string audioID, Transform parentObj, bool isMusic)
    {
        GameObject go = new GameObject("AudioObject " + audioID);
        go.transform.SetParent(parentObj != null ? parentObj : transform, false);
        AudioObject audioObject = go.AddComponent<AudioObject>();
        audioObject.audioID = audioID;
        audioObject.isMusic = isMusic;
        audioObject.controller = this;
        playing.Add(audioObject);
        return audioObject;
    }

    internal void Finished(AudioObject audioObject)
    {
        playing.Remove(audioObject);
        if (music == audioObject)
        {
            music = null;
        }
    }
}
