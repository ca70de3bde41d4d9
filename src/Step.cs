/*
 * Shows one tutorial step's sprites when the player's collider enters this step's trigger box, but
 * only if TutorialHandler's current index points at this step. TutorialHandler later calls
 * HideStep to hide them again. Showing can pause the game through Time.timeScale and starts
 * TutorialHandler's timer, which makes the step skippable. Hiding restores time, advances the
 * shared index and disables this object, so the steps must be reached in the order of
 * TutorialHandler's array.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(BoxCollider))]
public class Step : T6MonoBehaviour
{
    [Tooltip("The sprite who explains the action/movement")]
    [SerializeField]
    private GameObject[] tutorialObjects;

    [Tooltip("Does it need to stop the game?")]
    [SerializeField]
    private bool stopGame;

    private bool isShowing;

    public bool IsShowing { get { return isShowing; } }

    [Tooltip("For debugging purposes only")]
    [SerializeField]
    private bool debugging;

    [Tooltip("Showing the Step immediately")]
    [SerializeField] private bool showImmediately;

    private TutorialHandler TutorialHandler { get { return Singleton<TutorialHandler>.Instance; } }

    private bool canSkip;
    public bool CanSkip { get { return canSkip; } set { canSkip = value; } }

    /// <summary>
    /// Sprites start hidden. A showImmediately step tries to show itself at once, and every step
    /// then waits for OnTriggerEnterEvent, which passes the entering collider to ShowStep.
    /// </summary>
    private void Start()
    {
        // Deactivating the steps
        for (int i = 0; i < tutorialObjects.Length; i++)
        {
            tutorialObjects[i].SetActive(false);
        }

        // Starting the first step
        if (showImmediately)
        {
            ShowStep(null);
        }

        OnTriggerEnterEvent += ShowStep;
    }

    public void ShowStep(Collider other)
    {
        if (TutorialHandler.Steps[TutorialHandler.index] == this)
        {
            // In debugging mode the step is skipped: the index moves on and nothing is shown.
            if (debugging)
            {
                Singleton<TutorialHandler>.Instance.index++;
                return;
            }

            // isShowing is set before the layer check, so a collider on another layer marks the
            // step as showing without activating its sprites.
            isShowing = true;
            if ((other != null && other.gameObject.layer == LayerMask.NameToLayer("Ride")) || showImmediately)
            {
                for (int i = 0; i < tutorialObjects.Length; i++)
                {
                    tutorialObjects[i].gameObject.SetActive(true);
                }

                // The coroutine runs on this Step, so it stops when HideStep deactivates this
                // object.
                StartCoroutine(Singleton<TutorialHandler>.Instance.SkipTutorial());

                if (stopGame)
                {
                    Time.timeScale = 0;
                }
            }
        }
    }

    public void HideStep()
    {
        for (int i = 0; i < tutorialObjects.Length; i++)
        {
            tutorialObjects[i].gameObject.SetActive(false);
        }

        if (stopGame)
        {
            Time.timeScale = 1;
        }

        // Advancing the index hands touch and key handling in TutorialHandler to the next element
        // of Steps.
        Singleton<TutorialHandler>.Instance.index++;
        gameObject.SetActive(false);
    }
}
