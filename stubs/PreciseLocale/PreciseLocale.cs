// Stand-in for the device-locale plugin (PreciseLocale): the region comes from the system culture.
using System.Globalization;

public static class PreciseLocale
{
    /// <summary>The two-letter region code of the system culture, e.g. "NL"; empty for the invariant culture.</summary>
    public static string GetRegion()
    {
        string name = CultureInfo.CurrentCulture.Name;
        if (string.IsNullOrEmpty(name) || !name.Contains("-"))
        {
            return string.Empty;
        }
        return new RegionInfo(name).TwoLetterISORegionName;
    }
}
