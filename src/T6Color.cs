/*
 * Static colour helpers built on Unity's Color: a blend of hue only, and copies with the alpha
 * replaced or the RGB scaled.
 */
using UnityEngine;
    
/// <summary>
/// Ixvotor color methods
/// </summary>
public class T6Color
{
    /// <summary>
    /// Only the hues of a and b are blended, and the result is fully saturated, fully bright and
    /// opaque. The hue lerp does not wrap, so blending hue 0.9 to 0.1 at t 0.5 gives 0.5.
    /// </summary>
    public static Color HLerp(Color a, Color b, float t)
    {
        float H1, H2, UnUsed;
        Color.RGBToHSV(a, out H1, out UnUsed, out UnUsed);
        Color.RGBToHSV(b, out H2, out UnUsed, out UnUsed);
        return Color.HSVToRGB(
            Mathf.Lerp(H1, H2, t),
            1, 1
        );
    }

    public static Color WithAlpha(Color c, float Alpha)
    {
        return new Color(c.r, c.g, c.b, Alpha);
    }

    /// <summary>
    /// Alpha is kept, and RGB can go above 1 when Brightness is greater than 1.
    /// </summary>
    public static Color WithBrightness(Color c, float Brightness)
    {
        return new Color(
            c.r * Brightness,
            c.g * Brightness,
            c.b * Brightness,
            c.a
        );
    }
}
