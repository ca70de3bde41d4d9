// Stand-in for the TSGUI framework's TSEffectsGroup: a group of UI tweens played together. Headless the
// tweens take no time: a played group is done on its next Update, which raises onFinished (so a listener
// added right after Play still hears it).
using UnityEngine;
using UnityEngine.Events;

namespace TSGUI
{
    public class TSEffectsGroup : MonoBehaviour
    {
        public UnityEvent onFinished = new UnityEvent();

        private bool playing;

        /// <summary>Readies the group for its first play: its tweens stand at the beginning.</summary>
        public void Init()
        {
            ResetTweensManual();
        }

        public void Play(bool forward = true)
        {
            playing = true;
        }

        public void ResetTweensManual()
        {
            playing = false;
        }

        private void Update()
        {
            if (playing)
            {
                playing = false;
                onFinished.Invoke();
            }
        }
    }
}
