/*
 * Shows or hides a highlight object on every enabled instance from one static flag. Update applies
 * a change only when the flag differs from the last value this instance applied.
 */
using UnityEngine;

public class PackHighlightEffect : MonoBehaviour
{
    [SerializeField]
    private GameObject objectHighlightEffect;

    private static bool shouldHighlight = false;

    private bool prevHighlighEffect;

    public static void SetHighlightEffect(bool enabled = false)
    {
        shouldHighlight = enabled;
    }

    private void Update()
    {
        if (prevHighlighEffect != shouldHighlight)
        {
            objectHighlightEffect.SetActive(shouldHighlight);
            prevHighlighEffect = shouldHighlight;
        }
    }

    private void OnEnable()
    {
        objectHighlightEffect.SetActive(shouldHighlight);
        prevHighlighEffect = shouldHighlight;
    }

    /// <summary>
    /// Disabling always hides the effect; OnEnable restores it from the flag.
    /// </summary>
    private void OnDisable()
    {
        objectHighlightEffect.SetActive(false);
    }
}
