using System.Linq;
using Facebook.Unity;

/// <summary>
/// Checks on the Facebook SDK's answers.
/// </summary>
public static class FBAPIUtil
{
    /// <summary>
    /// A request dialog counts when it ended without error or cancel and went to someone.
    /// </summary>
    public static bool IsValidResult(IAppRequestResult result)
    {
        return result != null && string.IsNullOrEmpty(result.Error) && !result.Cancelled && result.To != null && result.To.Any();
    }
}
