/// <summary>
/// The scene the loading screen goes on to, and the scenes it then adds to it.
/// </summary>
public static class T6SceneManager
{
    public static string TargetSceneName;

    public static string[] AdditiveScenesToLoad;
}
