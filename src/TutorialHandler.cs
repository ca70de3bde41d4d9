/*
 * Holds the ordered Step list and the index of the current step, which Step.ShowStep and
 * Step.HideStep read and advance.
 */
using System.Collections;
using UnityEngine;

public class TutorialHandler : Singleton<TutorialHandler>
{
    [SerializeField]
    private Step[] steps;
    public Step[] Steps { get { return steps; } }

    public int index;

    [Tooltip("For the time you can't skip the tutorial")]
    [SerializeField]
    [Range(0, 2)]
    private float timer;

    /// <summary>
    /// Any touch hides the current step once it is showing and skippable. Holding H hides the
    /// current step on every frame, so each held frame advances to the next step.
    /// </summary>
    private void Update()
    {
        if (steps[index].IsShowing && steps[index].CanSkip && Input.touchCount > 0)
        {
            steps[index].HideStep();
        }

        if (Input.GetKey(KeyCode.H))
        {
            steps[index].HideStep();
        }
    }

    /// <summary>
    /// Started from Step.ShowStep. After timer seconds, the current step becomes skippable.
    /// </summary>
    public IEnumerator SkipTutorial()
    {
        yield return new WaitForSeconds(timer);
        steps[index].CanSkip = true;
    }
}
