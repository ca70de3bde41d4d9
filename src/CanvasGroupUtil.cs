/*
 * Fades a CanvasGroup in or out over 0.1 seconds of unscaled time, so fades still run when the
 * time scale is zero. Show and Hide record the start alpha, target and start time and set a flag.
 * Update then lerps alpha each frame until the duration passes, snaps to the target, and
 * deactivates the object when the target is 0. Hide turns raycast blocking off at once, while a
 * fade toward 1 turns it back on.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupUtil : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    private const float fadeDuration = 0.1f;
    private bool isSwitchingAlphaState;
    private float startAlpha;
    private float targetAlpha;
    private float startFadeTime;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        if (!isSwitchingAlphaState)
        {
            return;
        }

        var timeSinceStartFade = Time.unscaledTime - startFadeTime;
        if (timeSinceStartFade < fadeDuration)
        {
            // Progress runs from 0 up to just under 1; for example, 0.05 s into a fade from 0 to 1
            // gives 0.5, so alpha becomes 0.5.
            var newAlpha = timeSinceStartFade / fadeDuration;
            var alphaLerp = Mathf.Lerp(startAlpha, targetAlpha, newAlpha);
            canvasGroup.alpha = alphaLerp;

            if (targetAlpha > 0.8 && !canvasGroup.blocksRaycasts)
            {
                canvasGroup.blocksRaycasts = true;
            }
        }
        else
        {
            canvasGroup.alpha = targetAlpha;
            isSwitchingAlphaState = false;
            if (targetAlpha > 0.8 && !canvasGroup.blocksRaycasts)
            {
                canvasGroup.blocksRaycasts = true;
            }

            if (targetAlpha == 0)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void Hide()
    {
        isSwitchingAlphaState = true;
        startAlpha = canvasGroup.alpha;
        targetAlpha = 0;
        startFadeTime = Time.unscaledTime;
        canvasGroup.blocksRaycasts = false;
    }

    public void Show()
    {
        // Reads canvasGroup before activating the object, so Awake must already have run once.
        isSwitchingAlphaState = true;
        startAlpha = canvasGroup.alpha;
        targetAlpha = 1;
        startFadeTime = Time.unscaledTime;
        gameObject.SetActive(true);
    }
}
