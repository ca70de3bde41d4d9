/*
 * Sets target's active state to toActiveState in Awake, using the same two opposite checks as
 * SceneObjectDestroyer, so with both flags set the target is always changed and with neither it is
 * left alone.
 */
using UnityEngine;

public class SceneObjectEnabler : MonoBehaviour
{
	[SerializeField]
	private GameObject target;

	[Space]
	[SerializeField]
    private bool triggerIfStartingFromScene = false;
	[SerializeField]
	private bool triggerIfSceneLoadedElsewhere = false;
	[SerializeField]
	string startingSceneName = string.Empty;
	/// <summary>
	/// Setting this to false lets the same checks disable target instead of enabling it.
	/// </summary>
	[SerializeField]
	private bool toActiveState = true;

    void Awake()
    {
        if(triggerIfStartingFromScene && !LoadSceneLoader.IsLoadingFromOtherScene && TSSceneManager.IsActiveScene(startingSceneName))
            target.SetActive(toActiveState);

		if (triggerIfSceneLoadedElsewhere)
		{
			if (LoadSceneLoader.IsLoadingFromOtherScene || !TSSceneManager.IsActiveScene(startingSceneName))
				target.SetActive(toActiveState);
		}
	}
}
