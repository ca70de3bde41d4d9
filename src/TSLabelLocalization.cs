/*
 * Sets a UI Text from a localization key and applies a per-size font from the TSLocalization
 * singleton. It re-applies both each time that singleton reports a language load. Start caches the
 * singleton and subscribes, and OnDestroy unsubscribes through the same cached reference.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Localize LocalizeLabels Script
/// 
/// This script is attached to any gameObject with a text component.
/// </summary>
[RequireComponent(typeof(Text))]
public class TSLabelLocalization : MonoBehaviour
{
    [SerializeField] private int fontIndex;
    [SerializeField] private string key = string.Empty;
    [SerializeField] private bool localizeAutomatically = true;
    [SerializeField] private bool automagicallyGetTextComponent = true;
    [SerializeField] private int maxCharacters;
    [SerializeField] private bool forceUppercase;
    [SerializeField] private Text text;
	/// <summary>
	/// Cached in Start and used by OnDestroy, so unsubscribing is skipped when Start never ran.
	/// </summary>
	private TSLocalization TSLocalization;

    private void Start()
    {
        TSLocalization = TSLocalization.Instance;
        // If localization is not ready at Start, the label keeps its authored text until the
        // next localization update.
        if (!TSLocalization.IsLocalizationEnabled || !TSLocalization.IsLanguagesSet)
        {
            if (text == null)
            {
                text = gameObject.GetComponent<Text>();
            }
            TSLocalization.OnLocalizationUpdated += UpdateText;
            return;
        }

        if (text == null)
        {
            text = gameObject.GetComponent<Text>();
        }

        if (text == null)
        {
            Debug.LogError("Could not find Text component on object named: " + name);
            return;
        }
        if (!string.IsNullOrEmpty(key))
        {
            SetText(text, key);
        }

        // With the default of 0 this always runs; SetLabelFont does not use the index value
        // itself.
        if (fontIndex > -1)
        {
            SetLabelFont(text);
        }

        TSLocalization.OnLocalizationUpdated += UpdateText;
    }

    /// <summary>
    /// Called when inspector values are changed
    /// </summary>
    private void OnValidate()
    {
        if (automagicallyGetTextComponent && text == null)
        {
            text = GetComponent<Text>();
        }
    }

    void OnDestroy()
    {
        if (TSLocalization != null)
        {
            TSLocalization.OnLocalizationUpdated -= UpdateText;
        }
    }

    private void UpdateText()
    {
        if (!TSLocalization.IsLocalizationEnabled) return;

        // The font is looked up by the label's current font size, so labels of different sizes get
        // separately cached fonts.
        SetLabelFont(text);

        if (text != null && !string.IsNullOrEmpty(key))
        {
            SetText(text, key);   
        }
    }



    void SetText(Text text, string key)
    {
        if (!TSLocalization.IsLocalizationEnabled)
        {
            // With localization disabled the raw key is shown, cut to maxCharacters. For example,
            // maxCharacters 4 turns the key "settings" into "sett" and logs a warning.
            string newKey = ClampText(key);
            if (forceUppercase) newKey = newKey.ToUpper();
            text.text = newKey;
            return;
        }

        // When localization is enabled but localizeAutomatically is off, the text is left as it
        // is.
        if (localizeAutomatically)
        {
            string label = TSLocalization.GetTranslation(key);
            if (forceUppercase) label = label.ToUpper();
            text.text = label;
        }
    }

    string ClampText(string text)
    {
        if (text.Length > maxCharacters)
        {
            Debug.LogWarning("Translation is larger than the maximum amount of characters! Cutting off text, the key = " + key);
            text = text.Substring(0, maxCharacters);
        }
        return text;
    }

    void SetLabelFont(Text text)
    {
        Font fontAsset = TSLocalization.GetFont(text.fontSize);

        // GetFont returns null before a language is loaded, and the label then keeps its current
        // font.
        if (fontAsset == null)
        {
            return;
        }

        text.font = fontAsset;
    }
}
