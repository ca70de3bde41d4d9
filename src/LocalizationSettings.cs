using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Settings for the available languages and their fonts
/// </summary>
[Serializable]
[CreateAssetMenu(menuName = "TSLocalization/Test", fileName = "LocalizationTest")]
public class LocalizationSettings : ScriptableObject
{
	/// <summary>
	/// Order matters: TSLocalization uses the first entry as the default when the device language
	/// has no match, so the list must not be empty.
	/// </summary>
	public List<LanguageSetting> languageSettings = new List<LanguageSetting>();
}

/// <summary>
/// LanguageSetting
/// Collection of direct settings for a language
/// </summary>
[Serializable]
public class LanguageSetting
{
	public string name;
	public string languageString;
	public Font font;
	/// <summary>
	/// This is matched against Application.systemLanguage. Entries left as Unknown can only be
	/// reached through an explicit language string.
	/// </summary>
	public SystemLanguage unityRepresentative = SystemLanguage.Unknown;

	//Platform defaults, if the selected platform does not have the font available fallback on the standard font
	public List<string> useDefaultAndroidFonts = new List<string>();
	public List<string> useDefaultiOSFonts = new List<string>();
	public List<string> useDefaultStandard = new List<string>();

	//Loaded fonts when available, stores intended font either font asset or created from system
	[HideInInspector]
	public Dictionary<int, Font> loadedFonts = new Dictionary<int, Font>();
}
