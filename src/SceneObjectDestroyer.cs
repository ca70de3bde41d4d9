/*
 * Destroys its own GameObject in Awake depending on how startingSceneName was reached: the first
 * flag covers the scene being opened directly, and the second covers a LoadSceneLoader switch or
 * another active scene. The two conditions are exact opposites, so with both flags set the object
 * is always destroyed.
 */
using UnityEngine;

public class SceneObjectDestroyer : MonoBehaviour
{
	[SerializeField]
    private bool destroyIfStartingFromScene = false;
	[SerializeField]
	private bool destroyIfSceneLoadedElsewhere = false;
	[SerializeField]
	string startingSceneName = string.Empty;

    void Awake()
    {
        if(destroyIfStartingFromScene && !LoadSceneLoader.IsLoadingFromOtherScene && TSSceneManager.IsActiveScene(startingSceneName))
            GameObject.Destroy(this.gameObject);

		if (destroyIfSceneLoadedElsewhere)
		{
			if (LoadSceneLoader.IsLoadingFromOtherScene || !TSSceneManager.IsActiveScene(startingSceneName))
				GameObject.Destroy(this.gameObject);
		}
	}
}
