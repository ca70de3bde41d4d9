// Stand-in for the TSGUI framework's TSBackPressHandler: while BlockBackFunctionality is set the navigation
// controllers leave the back key (Escape) alone (a popup handles it then).
namespace TSGUI
{
    public static class TSBackPressHandler
    {
        public static bool BlockBackFunctionality { get; set; }
    }
}
