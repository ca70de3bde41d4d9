/*
 * Tracks whether a scene has finished setting up. Other objects register identifiers with
 * WaitForCompletion and remove them with Complete, and IsInitialized becomes true once at least
 * one Update frame has passed and no identifiers are pending.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneInitializer : MonoBehaviour
{
    public string SceneName;

    private bool didWaitFrame;
    private List<string> objectsToWaitfor = new List<string>();

    public bool IsInitialized { get { return didWaitFrame && objectsToWaitfor.Count == 0; } }

    private void Awake()
    {
        TSSceneManager.OnSceneInitializeStarted(this);
    }

    private void Update()
    {
        // Skipping the first frame gives objects that register in their own Awake or Start time to
        // add identifiers before an empty list could read as initialized.
        if(!didWaitFrame)
        {
            didWaitFrame = true;
            return;
        }

        // Once nothing is pending the component disables itself; IsInitialized reads the list
        // directly, so later registrations still count.
        if (objectsToWaitfor.Count == 0)
            this.enabled = false;
    }

    public void WaitForCompletion(string identifierToWaitFor)
    {
        // Duplicates are ignored, so a single Complete clears an identifier that was registered
        // twice.
        if (!objectsToWaitfor.Contains(identifierToWaitFor))
            objectsToWaitfor.Add(identifierToWaitFor);
    }

    public void Complete(string identifierToWaitFor)
    {
        objectsToWaitfor.Remove(identifierToWaitFor);
    }
}
