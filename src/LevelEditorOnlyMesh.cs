/*
 * Each physics step checks the level manager. Outside the level editor the listed renderers are
 * switched off once and the component stops checking; inside the editor they are shown only while
 * not in test mode.
 */
using System.Collections.Generic;
using UnityEngine;

// Disable meshes when not in level editor or testing in level editor.
public class LevelEditorOnlyMesh : MonoBehaviour
{
    [SerializeField]
    private List<MeshRenderer> renderers = new List<MeshRenderer>();

    private bool isEnabled = true;

    // Used to avoid updating the renderers each FixedUpdate.
    private bool? previousTestingState = null;

    private void FixedUpdate()
    {
        if (!isEnabled)
        {
            return;
        }
        if (!SingleSceneSingleton<LevelManager>.Instance.IsLevelEditor)
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                renderers[i].enabled = false;
            }
            // From now on every FixedUpdate returns at once, so the renderers stay hidden even if
            // the level manager later reports the editor.
            isEnabled = false;
        }
        else
        {
            bool isLevelEditorTesting = SingleSceneSingleton<LevelManager>.Instance.IsLevelEditorTesting;
            // The first step has no stored state, so it always applies the visibility.
            if (!previousTestingState.HasValue || isLevelEditorTesting != previousTestingState.Value)
            {
                previousTestingState = isLevelEditorTesting;
                for (int j = 0; j < renderers.Count; j++)
                {
                    renderers[j].enabled = !isLevelEditorTesting;
                }
            }
        }
    }
}
