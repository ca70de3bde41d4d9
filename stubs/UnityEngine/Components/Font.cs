// Stand-in for the engine's Font (UnityEngine): a font asset by name. A headless device has no
// operating-system fonts installed.
namespace UnityEngine
{
    public class Font : Object
    {
        public static string[] GetOSInstalledFontNames() => new string[0];

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }
}
