/*
 * Keeps a static lookup from each container's startingSceneName to its GameObject, filled in Awake
 * and emptied in OnDestroy, so other code can reach a scene's container through GetReference even
 * after that container has been disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneContainerObject : MonoBehaviour
{
	private static Dictionary<string, GameObject> ContainerReferences = new Dictionary<string, GameObject>();

	[SerializeField]
	private bool disableIfLoadingFromElsewhere = false;
	[SerializeField]
	private bool disableOnAwake = false;
	[SerializeField]
	string startingSceneName = string.Empty;

	private void Awake()
	{
		if(string.IsNullOrEmpty(startingSceneName))
		{
			Debug.LogError("No starting scene name defined. this is required!");
			return;
		}

		// Dictionary.Add throws if another container with the same name is still registered;
		// registration comes before any disabling, so disabled containers stay reachable.
		ContainerReferences.Add(startingSceneName, this.gameObject);

		if(disableIfLoadingFromElsewhere)
		{
			if(LoadSceneLoader.IsLoadingFromOtherScene || !TSSceneManager.IsActiveScene(startingSceneName))
				this.gameObject.SetActive(false);
		}

		if (disableOnAwake)
			this.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		ContainerReferences.Remove(startingSceneName);
	}

	/// <summary>
	/// Returns null for names with no live container.
	/// </summary>
	public static GameObject GetReference(string param)
	{
		GameObject output = null;
		ContainerReferences.TryGetValue(param, out output);
		return output;
	}

}
