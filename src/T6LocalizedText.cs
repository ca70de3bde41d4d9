/*
 * Treats the Text component's starting string as a key and replaces it with its localized value on
 * Awake; SetText does the same for any key.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class T6LocalizedText : T6MonoBehaviour
{
    private Text _Text;

    public Text Text
    {
        get
        {
            // The lookup is cached on first use, so Awake can use it before anything else sets it.
            if (!_Text) {
                _Text = GetComponent<Text>();
            }
            return _Text;
        }
    }

    public virtual void Awake()
    {
        SetText(Text.text);
    }

    public void SetText(string Key)
    {
        Text.text = T6Localization.Localize(Key);
    }
}
