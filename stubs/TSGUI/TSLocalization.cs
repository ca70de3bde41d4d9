// Stand-in for the TSGUI framework's own TSLocalization class. src only names it in one
// `using TSLocalization = TSGUI.TSLocalization;` alias and calls nothing on it: every translation in src goes
// to the game's global TSLocalization (a global type is found before one imported with `using TSGUI;`).
namespace TSGUI
{
    public static class TSLocalization
    {
    }
}
