/*
 * Data shapes for localization text read from JSON: a wrapper holding a list of rows, a
 * single-language row used by the loader, and a multi-language row that picks its text by language
 * code. Both row types fall back to their key when text is missing and cut text to a positive
 * length limit.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SpilLocalizationData
{
	/// <summary>
	/// JsonUtility matches this field to the top-level JSON key by name, so the name must stay as
	/// it is.
	/// </summary>
	public List<ParsedLocalizationRow> CONTENT;
}

[Serializable]
public class ParsedLocalizationRow
{
	public string translationKey;
	public int lengthRestriction;
	public string value;

	public string Get(bool emptyStringIfNotExists = false)
	{
		string r = value;

		// A missing value returns the key so that untranslated text stays visible, unless the
		// caller asked for an empty result.
		if (string.IsNullOrEmpty(r) && !emptyStringIfNotExists)
		{
			return translationKey;
		}

		// A restriction of 0 or less means no limit; with a limit of 5, "Hello world" becomes
		// "Hello".
		if (lengthRestriction > 0 && r.Length > lengthRestriction)
		{
			r = r.Substring(0, lengthRestriction);
		}

		return r;
	}
}


[Serializable]
public class SpilLocalizationRow
{
	public string stringName;
	public int lengthRestriction;
	public string enus;
	public string engb;
	public string nlnl;
	public string frfr;
	public string dede;
	public string eses;
	public string ptbr;
	public string itit;
	public string svse;
	public string plpl;
	public string ruru;
	public string enid;
	public string jpjp;
	public string koko;
	public string chinesecn;
	public string trtr;
	public string zhtw;

	public string Get(LanguageSetting activeLanguageSetting, bool emptyStringIfNotExists = false)
	{
		string r = string.Empty;
		string languageString = activeLanguageSetting.languageString;

		if (languageString != null)
		{
			switch (languageString) {
				case ("en-US"):
				{
					r = enus;
					break;
				}
				case ("en-GB"):
				{
					r = engb;
					break;
				}
				case ("nl-NL"):
				{
					r = nlnl;
					break;
				}
				case ("fr-FR"):
				{
					r = frfr;
					break;
				}
				case ("de-DE"):
				{
					r = dede;
					break;
				}
				case ("es-ES"):
				{
					r = eses;
					break;
				}
				case ("pt-BR"):
				{
					r = ptbr;
					break;
				}
				case ("it-IT"):
				{
					r = itit;
					break;
				}
				case ("sv-SE"):
				{
					r = svse;
					break;
				}
				case ("pl-PL"):
				{
					r = plpl;
					break;
				}
				case ("ru-RU"):
				{
					r = ruru;
					break;
				}
				case ("en-ID"):
				{
					r = enid;
					break;
				}
				case ("jp-JP"):
				{
					r = jpjp;
					break;
				}
				case ("ko-KO"):
				{
					r = koko;
					break;
				}
				case ("CHINESE-CN"):
				{
					r = chinesecn;
					break;
				}
				case ("tr-TR"):
				{
					r = trtr;
					break;
				}
				case ("zh-TW"):
				{
					r = zhtw;
					break;
				}
				default:
				{
					// A language code with no matching field returns the key instead of text.
					return stringName;
				}
			}
		}
		else
		{
			return stringName;
		}

		// Only null counts as missing here; an empty field is returned as an empty string.
		if (r == null)
		{
			if (emptyStringIfNotExists == true)
			{
				return string.Empty;
			}

			return stringName;
		}

		if (lengthRestriction > 0 && r.Length > lengthRestriction)
		{
			r = r.Substring(0, lengthRestriction);
		}

		return r;
	}
}
