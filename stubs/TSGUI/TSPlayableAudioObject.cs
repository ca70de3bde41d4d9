// Stand-in for the TSGUI framework's TSPlayableAudioObject: onPlayAudio is the hook through which the GUI's
// sounds are played by name; the game joins it to its audio player.
using System;

namespace TSGUI
{
    public static class TSPlayableAudioObject
    {
        public static Action<string> onPlayAudio;
    }
}
