// Stand-in for the engine's audio (UnityEngine, UnityEngine.Audio): AudioListener and AudioMixer.
// Nothing is heard; a mixer holds its exposed parameters.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }
    }
}
