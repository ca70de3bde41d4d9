/*
 * Base for updatable components that must supply a reset; its update does nothing.
 */
using UnityEngine;

public abstract class ResettableComponent : UpdatableMonoBehaviour
{
    public abstract void ResetComponent();

    public override void OnUpdate(float deltaTime)
    {
    }
}
