// Stand-in for the TSGUI framework's ImageNumberTimer (TSGUI.Mobile): shows a time with digit images.
// Headless it holds the time it shows.
using UnityEngine;

namespace TSGUI.Mobile
{
    public class ImageNumberTimer : MonoBehaviour
    {
        private float shownTime;

        public void SetToTime(float time)
        {
            shownTime = time;
        }
    }
}
