// Stand-in for the TSGUI framework's AnimationType: src only names it in `using AnimEnum = TSGUI.AnimationType;`
// aliases and uses no member, so it has none here.
namespace TSGUI
{
    public enum AnimationType
    {
    }
}
