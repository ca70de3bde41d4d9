using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the screen cover over Duration seconds of real time: FadeIn clears it, FadeOut covers
/// the screen. The callback runs when the fade is done.
/// </summary>
public class T6ScreenFade : MonoBehaviour
{
    public float Duration = 0.5f;
    public CanvasGroup Cover;

    private Coroutine fadeRoutine;

    public void FadeIn(System.Action onDone)
    {
        StartFade(0f, onDone);
    }

    public void FadeOut(System.Action onDone)
    {
        StartFade(1f, onDone);
    }

    private void StartFade(float targetAlpha, System.Action onDone)
    {
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
        }
        fadeRoutine = StartCoroutine(Fade(targetAlpha, onDone));
    }

    private IEnumerator Fade(float targetAlpha, System.Action onDone)
    {
        float startAlpha = Cover != null ? Cover.alpha : 1f - targetAlpha;
        float elapsed = 0f;
        while (elapsed < Duration)
        {
            elapsed += Time.unscaledDeltaTime;
            if (Cover != null)
            {
                Cover.alpha = Mathf.Lerp(startAlpha, targetAlpha, elapsed / Duration);
            }
            yield return null;
        }
        if (Cover != null)
        {
            Cover.alpha = targetAlpha;
        }
        fadeRoutine = null;
        if (onDone != null)
        {
            onDone();
        }
    }
}
