/*
 * Orders dotted version strings by their numeric parts, either through the static method or as an
 * IComparer<string> for sorting.
 */
using System;
using System.Collections.Generic;

public class VersionComparer : IComparer<string>
{
    public static int CompareVersions(string primary, string secondary)
    {
        // Returns 1 when either side is null, even when both are.
        if(primary == null || secondary == null)
        {
            return 1;
        }

        string[] primaryParts = primary.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
        string[] secondaryParts = secondary.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

        // Only the shared parts are compared, so "1.2" and "1.2.5" compare equal, while "1.10"
        // beats "1.9" since 10 > 9.
        for (int i = 0; i < primaryParts.Length && i < secondaryParts.Length; ++i)
        {
            int primaryPart = 0;
            int secondaryPart = 0;

            // A part that fails to parse counts as 0.
            int.TryParse(primaryParts[i], out primaryPart);
            int.TryParse(secondaryParts[i], out secondaryPart);

            if (primaryPart > secondaryPart)
                return 1;
            
            if (primaryPart < secondaryPart)
                return -1;
        }
        return 0;
    }

    public int Compare(string primary, string secondary)
    {
        return CompareVersions(primary, secondary);
    }
}
