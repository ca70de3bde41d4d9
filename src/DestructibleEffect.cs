/*
 * Abstract base whose subclasses each implement an Activate step and a ResetEffect step.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class DestructibleEffect : T6MonoBehaviour
{
    public abstract void Activate();
    public abstract void ResetEffect();
}
