/// <summary>
/// Reads a localization key as its translation in the current language.
/// </summary>
public static class TranslationExtension
{
    public static string GetTranslation(this string key)
    {
        return TSLocalization.GetTranslation(key);
    }
}
