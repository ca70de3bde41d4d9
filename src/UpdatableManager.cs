using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages execution of those objects that inherit from UpdatableMonoBehaviour
/// through one update loop
/// </summary>
public class UpdatableManager : SingleSceneSingleton<UpdatableManager>
{
    /// <summary>
    /// List of objects that need to be updated
    /// </summary>
    List<UpdatableMonoBehaviour> behaviour = new List<UpdatableMonoBehaviour>();

    /// <summary>
    /// Count of objects in behaviour
    /// </summary>
    private int motionCount = 0;

    /// <summary>
    /// Init
    /// </summary>
    protected override void Awake()
    {
        SetInstance(this);
    }

    #region Public methods
    /// <summary>
    /// Add a new object that needs to be updated to the list 
    /// </summary>
    public void Add(UpdatableMonoBehaviour obj)
    {
        behaviour.Add(obj);

        ++motionCount;
    }

    /// <summary>
    /// Remove an object from the list 
    /// </summary>
    public void Remove(UpdatableMonoBehaviour obj)
    {
        behaviour.Remove(obj);

        // motionCount mirrors the list only if Remove finds the object; removing a missing one
        // still decrements it.
        --motionCount;
    }
    #endregion

    /// <summary>
    /// Update all objects in behaviour
    /// </summary>
    void Update()
    {
        // Cached deltaTime
        float deltaTime = Time.deltaTime;

        // Destroyed entries compare equal to null under Unity's operator and are skipped rather
        // than removed.
        for (int i = 0; i < motionCount; i++)
        {
            UpdatableMonoBehaviour curBehaviour = behaviour[i];

            // Check if this gameobject exist
            if (curBehaviour == null)
            {
                continue;
            }

            // Check if it is active and it's components are enabled
            if (!curBehaviour.isActiveAndEnabled)
            {
                continue;
            }

            // Update
            curBehaviour.OnUpdate(deltaTime);
        }
    }
}
