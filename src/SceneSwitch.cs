using UnityEngine;

public class SceneSwitch
{
	public string[] ScenesToUnload;
	/// <summary>
	/// ScenesToLoad[0] is used as the active scene and passed to Callback.
	/// </summary>
	public string[] ScenesToLoad;
	public string[] AssetBundlesToLoad;
	public string[] AssetBundlesToUnload;
	public bool ShowLoadingPopup;

	//Called with the first scene in the list (which is set to be the active scene) once the switch has finished
	public System.Action<string> Callback;
}
