using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Effectsgroup loader.
/// </summary>
/// <description>
/// Each TSEffectsGroup removes (parent's deactivation) its gameobjects at Awake for optimisation purposes.
/// Activates all of it's children asynchronously. Reports its completion backs to SceneInitializer through variable.
/// SceneInitializer waits for all loads to be completed, and fades out loading screen.
/// This component is used to avoid freezes on PC (HTC Vive Deluxe Audio Strap - profiling).
/// Dependency from project's Loading Scene existance.
/// </description>
public class EffectsgroupLoader : MonoBehaviour
{
    [SerializeField] private SceneInitializer sceneInitializer;

    [SerializeField] private List<TSGUI.TSEffectsGroup> effectGroups = new List<TSGUI.TSEffectsGroup>();

    void Awake()
    {
        if (sceneInitializer != null)
        {
            // Registered in Awake so the initializer knows to wait before any Start runs.
            sceneInitializer.WaitForCompletion("EffectsgroupLoader");
        }
    }

    IEnumerator Start()
    {
        // Each group activates each gameobject in in one frame. Async loading freezes a bit less (!).
        foreach (TSGUI.TSEffectsGroup effectGroup in effectGroups)
        {
            // Null list entries are skipped.
            if (effectGroup != null)
            {
                effectGroup.Init();
            }
        }

        // Completion is reported one frame after all Init calls.
        yield return null;
        if (sceneInitializer != null)
        {
            sceneInitializer.Complete("EffectsgroupLoader");
        }
    }
}
