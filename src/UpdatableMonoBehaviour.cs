/*
 * Registers itself with the scene's UpdatableManager on Start. Subclasses implement OnUpdate with
 * a delta time.
 */
using UnityEngine;
public abstract class UpdatableMonoBehaviour : MonoBehaviour
{
	protected virtual void Start()
	{
        SingleSceneSingleton<UpdatableManager>.Instance.Add(this);
    }

    public abstract void OnUpdate(float deltaTime);
}
