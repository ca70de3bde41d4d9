// Stand-in for the TSGUI framework's UITweener: one UI tween. Headless it takes no time: Play jumps to the
// end it plays towards, ResetToBeginningManual back to the beginning.
using UnityEngine;

namespace TSGUI
{
    public class UITweener : MonoBehaviour
    {
        /// <summary>0 at the beginning of the tween, 1 at its end.</summary>
        private float factor;

        public void Play(bool forward)
        {
            factor = forward ? 1f : 0f;
        }

        public void ResetToBeginningManual(bool sample = true)
        {
            factor = 0f;
        }
    }
}
