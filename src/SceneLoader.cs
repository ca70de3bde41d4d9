/*
 * Loads one extra scene when this object wakes, unless that scene is already loaded. With
 * onlyWhenStartingFromCurrentScene set, it loads only when startingSceneName was opened directly
 * rather than through LoadSceneLoader. While the load runs, it holds its SceneInitializer open
 * under an identifier, which the load callback releases.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
	[SerializeField]
	private SceneInitializer sceneInitializer;
	[SerializeField]
	private LoadSceneMode LoadSceneMode;
	[SerializeField]
	private string startingSceneName;
	[SerializeField]
	private bool onlyWhenStartingFromCurrentScene = false;
	[SerializeField]
	private string Scene = "Debug";
	[SerializeField]
	private bool LoadAsync = true;

	private void Awake()
	{
		Scene startingScene = default(Scene);
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			Scene loadedScene = SceneManager.GetSceneAt(i);
			if(loadedScene.name == startingSceneName)
			{
				startingScene = loadedScene;
			}
			// Returns as soon as the target is found among the loaded scenes, so it is never
			// loaded twice.
			if(loadedScene.name == Scene)
			{
				return;
			}
		}

		//This would only load the scene from the debug mode!
		if(onlyWhenStartingFromCurrentScene)
		{
			if (!LoadSceneLoader.IsLoadingFromOtherScene && SceneManager.GetActiveScene() == startingScene)
				LoadScene();
		}
		else
			LoadScene();	
	}

	private void LoadScene()
	{
		// For example, an object named "Loader" with Scene "Debug" registers "LoaderDebug", and
		// OnSceneLoaded removes that same string.
		if (sceneInitializer != null)
			sceneInitializer.WaitForCompletion(this.name + Scene);

		TSSceneManager.LoadScene(Scene, LoadAsync, LoadSceneMode, OnSceneLoaded);
	}

	private void OnSceneLoaded()
	{
		if (sceneInitializer != null)
			sceneInitializer.Complete(this.name + Scene);
	}

}
