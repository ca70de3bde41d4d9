/*
 * Links a trigger volume and this object's active state to a named TutorialManager step.
 */
using UnityEngine;

public class TutorialEnabler : MonoBehaviour
{
    [SerializeField]
    private int stepIndex;
    [SerializeField]
    private bool setOnlyOnce = true;
    [SerializeField]
    private bool setActive = true;
    [SerializeField]
    private string onStep = string.Empty;

    private bool didSet;

    /// <summary>
    /// Polls on each physics step. Once onStep is the showing step, the object is set to setActive;
    /// with setOnlyOnce it is not set again.
    /// </summary>
    private void FixedUpdate()
    {
        if (setOnlyOnce && didSet) return;
        
        if (Singleton<TutorialManager>.Instance.IsShowing(onStep))
        {
            gameObject.SetActive(setActive);
            didSet = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Entering the trigger asks TutorialManager to show onStep under state stepIndex, unless
        // it is already showing.
        if (!Singleton<TutorialManager>.Instance.IsShowing(onStep))
        {
            Singleton<TutorialManager>.Instance.ShowStep(onStep, stepIndex);
        }
    }
}
