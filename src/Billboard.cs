/*
 * Each frame after all Update calls, turns this object so its forward axis points at the level's
 * main camera, keeping world up. Does nothing while there is no level manager or camera.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private void LateUpdate()
	{
        if (SingleSceneSingleton<LevelManager>.Instance && SingleSceneSingleton<LevelManager>.Instance.MainCamera != null)
		{
            Vector3 direction = SingleSceneSingleton<LevelManager>.Instance.MainCamera.transform.position - transform.position;
			transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
		}
    }
}
