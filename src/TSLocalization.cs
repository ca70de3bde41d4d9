/*
 * Singleton that loads one language's translation rows from a JSON text resource, looks up
 * translations by key and hands out fonts per size for the active language. Awake starts
 * InitLocalization, which loads the settings asset if none is assigned and picks a language from a
 * stored identifier or the device language. LoadLocalization then reads and indexes the rows. Each
 * successful load fires OnLocalizationUpdated, which labels use to refresh. The language index
 * helpers step through the settings list by display name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TSLocalization : Singleton<TSLocalization>
{
	public delegate void TSLocalizationUpdateHandler();
	/// <summary>
	/// Raised after a new language's rows are indexed and before the load callback runs. It is not
	/// raised when the requested language is already active.
	/// </summary>
	public event TSLocalizationUpdateHandler OnLocalizationUpdated;

	private LanguageSetting activeLanguageSetting;
	/// <summary>
	/// Keys are stored with spaces removed and lower-cased, and the comparer also ignores case, so
	/// "Main Menu" and "mainmenu" hit the same row.
	/// </summary>
	private Dictionary<string, ParsedLocalizationRow> activeLocalizationRows = new Dictionary<string, ParsedLocalizationRow>(System.StringComparer.OrdinalIgnoreCase);

	public bool isInitialized { get; private set; }

	public bool IsFallbackLanguage { get; private set; }

    public LocalizationSettings settings;
    public string localizationFileName = "Localization/";
    /// <summary>
    /// Static, so it is shared by all instances and read directly by labels; when it is false,
    /// labels show their raw keys.
    /// </summary>
    public static bool IsLocalizationEnabled = true;

    /// <summary>
    /// Static, so a language chosen by a successful load outlives this instance and is reused by
    /// the next InitLocalization.
    /// </summary>
    private static string currentLocalizationIdentifier;
    private static bool useTestLocalization;

	#region Functionality methods

	private void Awake()
	{
		// Initialize if not already initialized
		if (activeLanguageSetting == null || string.IsNullOrEmpty(activeLanguageSetting.name) || activeLocalizationRows == null)
		{
			StartCoroutine(InitLocalization());
		}
	}

    internal void SetLocalization(string languageString)
    {
        currentLocalizationIdentifier = languageString;
    }

    private IEnumerator InitLocalization()
    {
        IsFallbackLanguage = false;
        if (settings == null)
        {
            // The settings asset is loaded asynchronously and polled once per frame until it is
            // done.
            TRResourceRequest resourceLoad = TRResources.LoadAsync("Localization/LocalizationSettings", typeof(LocalizationSettings));

            while (!resourceLoad.isDone)
            {
                yield return null;
            }

            settings = resourceLoad.asset as LocalizationSettings;
        }

        if (settings == null)
        {
            Debug.LogError("The localization settings script object is not set");
            yield break;
        }

        string languageString = currentLocalizationIdentifier;

        if (!string.IsNullOrEmpty(languageString))
		{
            // A stored identifier takes priority over the device language, and the callback for
            // this load ignores the success result.
            StartCoroutine(LoadLocalization(languageString, succes => { }));
            yield break;
		}

        SystemLanguage systemLanguage = Application.systemLanguage;

        //Generic Chinese is treated as simplified Chinese
        if (systemLanguage == SystemLanguage.Chinese)
        {
            systemLanguage = SystemLanguage.ChineseSimplified;
        }

        //Focus on the first language so we have a fallback when the users language is not supported
        LanguageSetting languageToLoad = settings.languageSettings[0];

        //Only search if the language is not "default"
        if (systemLanguage != SystemLanguage.Unknown)
        {
            // The first entry with a matching Unity language wins. When none matches, the first
            // entry is loaded and IsFallbackLanguage is set. An Unknown device language also uses
            // the first entry but is not flagged as a fallback.
            LanguageSetting systemLanguageSetting = settings.languageSettings.Find(l => l.unityRepresentative == systemLanguage);

            if (systemLanguageSetting != null)
            {
                languageToLoad = systemLanguageSetting;
            }
            else
            {
                IsFallbackLanguage = true;
            }
        }

        //If not found the fallbak will be used
        if (languageToLoad != null)
        {
            languageString = languageToLoad.languageString;

            StartCoroutine(LoadLocalization(languageString, succes =>
            {
                if (succes)
                {
                    // Only a successful load stores the identifier, so after a failed load the
                    // next init picks a language again.
                    SetLocalization(languageString);
                }
            }));
        }
    }

    public IEnumerator LoadLocalization(string languageString, System.Action<bool> callback)
    {
        if (string.IsNullOrEmpty(languageString))
        {
            Debug.LogError("No language string has been set in the localization!");
            callback(false);
            yield break;
        }

        if (settings == null)
        {
            Debug.LogError("The localization setting script object is not set");
            callback(false);
            yield break;
        }

        //If we want to load the same localization skip the rest of the loading process
        if (activeLanguageSetting != null && activeLanguageSetting.languageString == languageString)
        {
            // Reloading the active language succeeds at once, without rereading the file or
            // raising the event.
            callback(true);
            yield break;
        }

        LanguageSetting languageSetting = settings.languageSettings.Find(l => l.languageString == languageString);

        if (languageSetting == null)
        {
            Debug.LogError("Could not load language settings for given language string: " + languageString);
            callback(false);
            yield break;
        }

        // The file name is the folder prefix plus the language code without dashes, lower-cased:
        // "en-US" becomes "Localization/enus".
        string fileName = localizationFileName + languageString.Replace("-", string.Empty).ToLower();

        TRResourceRequest localizationLoadingRequest = TRResources.LoadAsync<TextAsset>(fileName);

        while (!localizationLoadingRequest.isDone)
        {
            yield return null;
        }

        TextAsset localizationAsset = localizationLoadingRequest.asset as TextAsset;

        if (localizationAsset == null)
        {
            Debug.LogError("LocalizationData: Could not load localization data. Name: " + fileName);
            callback(false);
            yield break;
        }

        SpilLocalizationData currentLocalization = null;

        try
        {
            // A parse exception is logged and leaves the result null, so it is reported as a
            // failed load below.
            currentLocalization = JsonUtility.FromJson<SpilLocalizationData>(localizationAsset.text);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        if (currentLocalization == null)
        {
            Debug.LogError("Could not convert the asset text to SpilLocalizationData");
            callback(false);
            yield break;
        }

        // The active language and rows change only after parsing succeeds, so a failed load keeps
        // the previous language.
        activeLanguageSetting = languageSetting;

        activeLocalizationRows.Clear();

        for (int i = 0; i < currentLocalization.CONTENT.Count; ++i)
        {
            ParsedLocalizationRow localizationRow = currentLocalization.CONTENT[i];

            if (string.IsNullOrEmpty(localizationRow.translationKey))
            {
                Debug.LogWarning("TSLocalization: data row has null \"stringName\"! Skipping entry");
                continue;
            }

            // Rows are normalized the same way as lookups, and when two keys normalize to the same
            // value only the first is kept.
            string key = localizationRow.translationKey.Replace(" ", string.Empty).ToLower();

            if (activeLocalizationRows.ContainsKey(key))
            {
                continue;
            }

            activeLocalizationRows.Add(key, localizationRow);
        }

        if (OnLocalizationUpdated != null)
        {
            OnLocalizationUpdated();
        }

        callback(true);
        // isInitialized is set after the listeners and the callback have run, so they still see it
        // as false on the first load.
        isInitialized = true;

        yield break;
    }

    #endregion

    #region Localization methods

    private string GetTranslationInternal(string key, bool emptyStringIfNotExists = false)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        // Example: "Play Now" is looked up as "playnow". When no row exists, the normalized key
        // itself is returned unless an empty result was requested.
        string keySearch = key.Replace(" ", string.Empty).ToLower();

        string translation = emptyStringIfNotExists ? string.Empty : keySearch;

        if (IsLanguagesSet)
        {
            if (activeLocalizationRows.ContainsKey(keySearch))
                translation = activeLocalizationRows[keySearch].Get(emptyStringIfNotExists);
            else
                UnityEngine.Debug.LogWarning("Localization: No translation found for key '" + keySearch + "'");
        }

        // In test mode every translation is replaced by asterisks, one per character of the
        // unnormalized key, so "Play Now" shows eight.
        if (useTestLocalization)
        {
            char[] gibberishArray = new char[key.Length];
            for (int i = 0; i < gibberishArray.Length; i++)
                gibberishArray[i] = '*';

            translation = new string(gibberishArray);
        }

        return translation;
    }

    public static string GetTranslation(string key, bool emptyStringIfNotExists = false)
    {
        TSLocalization localizationManager = TSLocalization.Instance;
        // Static entry point that forwards the lookup to the singleton instance.
        return localizationManager.GetTranslationInternal(key, emptyStringIfNotExists);
    }

	public Font GetFont(int fontSize)
	{
		if (!IsLanguagesSet)
		{
			return null;
		}

        //Check if the font has already been created, because creating new fonts is resource intensive
        if (activeLanguageSetting.loadedFonts.ContainsKey(fontSize))
        {
            // Fonts are cached per font size on the active language setting, so each language
            // keeps its own cache and each size is resolved only once.
            return activeLanguageSetting.loadedFonts[fontSize];
        }

		//Get the operating system desired fonts, if the operating system can not be trusted use the device specific list
		List<string> useFontsOS = new List<string>();

		if (Application.platform == RuntimePlatform.Android)
		{
			useFontsOS = activeLanguageSetting.useDefaultAndroidFonts;
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			useFontsOS = activeLanguageSetting.useDefaultiOSFonts;
		}
		else
		{
			useFontsOS = activeLanguageSetting.useDefaultStandard;
		}

		string useFont = string.Empty;

		//Search if we have a device fallback font, if true break
		if (useFontsOS != null && useFontsOS.Count > 0)
		{
			// The first name in the platform list that is installed on the device wins, so the
			// list order is the order of preference.
			List<string> installedFonts = new List<string>(Font.GetOSInstalledFontNames());

			for (int i = 0; i < useFontsOS.Count; i++)
			{
				if (installedFonts.Contains(useFontsOS[i]))
				{
					useFont = useFontsOS[i];
					break;
				}
			}
		}

		//Search if the operating system does not have a an appropriate font available, if not use the fallback
		if (!string.IsNullOrEmpty(useFont))
		{
			Font fontOSDynamic = Font.CreateDynamicFontFromOSFont(useFont, fontSize);
			activeLanguageSetting.loadedFonts.Add(fontSize, fontOSDynamic);
		}
		else
		{
			// Without an installed match, the language's own font asset is cached for this size,
			// even if that asset is null.
			activeLanguageSetting.loadedFonts.Add(fontSize, activeLanguageSetting.font);
		}

		return activeLanguageSetting.loadedFonts[fontSize];
	}

	/// <summary>
	/// Returns collection of all LanguageNames
	/// </summary>
	public List<LanguageSetting> AllLanguagesNames
	{
		get
		{
			if(settings == null)
			{
				return new List<LanguageSetting>();
			}
			// Returns the settings' own list, so changes to the returned list change the settings.
			return settings.languageSettings;
		}
	}

	/// <summary>
	/// Get the current LanguageName
	/// </summary>
	public LanguageSetting CurrentLanguage
	{
		get
		{
			if (activeLanguageSetting == null)
			{
				return null;
			}

			return activeLanguageSetting;
		}
	}

	/// <summary>
	/// Get the localization system initialized status
	/// </summary>
	public bool IsLanguagesSet
	{
		get
		{
			if (settings == null)
			{
				return false;
			}

			if (activeLanguageSetting == null)
			{
				return false;
			}

			// Also false when no rows are loaded, so a language file with no usable rows counts as
			// not set.
			if (activeLocalizationRows == null || activeLocalizationRows.Count == 0)
			{
				return false;
			}

			return true;
		}
    }

	public int GetLanguageIndex(string languageName)
	{
		List<LanguageSetting> languages = AllLanguagesNames;

		for (int i = 0; i < languages.Count; i++)
		{
			// Matches on the display name field, not the language code.
			if (languages[i].name == languageName)
			{
				return i;
			}
		}

		return -1;
	}

	public string GetNextLanguage(int currentLanguage)
	{
		List<LanguageSetting> languages = AllLanguagesNames;

		if (currentLanguage >= languages.Count - 1)
		{
			// Wraps past the last entry: with three languages, index 2 becomes -1 and then 0,
			// returning the first name.
			currentLanguage = -1;
		}

		currentLanguage++;
		
		return languages[currentLanguage].name;
	}

	public string GetPreviousLanguage(int currentLanguage)
	{
		List<LanguageSetting> languages = AllLanguagesNames;

		if (currentLanguage <= 0)
		{
			// Wraps before the first entry: with three languages, index 0 becomes 3 and then 2,
			// returning the last name.
			currentLanguage = languages.Count;
		}

		currentLanguage--;

		return languages[currentLanguage].name;
	}
	#endregion
}
