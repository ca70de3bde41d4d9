/*
 * Drives the tutorial from a global TutorialState number and a registry of TutorialStep objects
 * keyed by identifier, of which at most one shows at a time. Start loads the Tutorial scene
 * additively for players who have not finished it. Steps register themselves on Awake, and
 * ShowStep and HideStep switch the single showing slot while each state change is reported to the
 * analytics event classes. Once the state passes the configured last step, Update schedules
 * EndTutorial, which records completion in PlayerData and stops further steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialManager : Singleton<TutorialManager>
{
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    /// <summary>
    /// Named tutorial states: step 15 recovers from a crash, step 16 collects the diamond.
    /// </summary>
    public enum EEvents
    {
        Recover = 15,
        StepCollect = 16,
    }

    public static bool ShouldPlayTutorial;

    /// <summary>
    /// -1 means no tutorial step is active; EndTutorial sets the state back to this value.
    /// </summary>
    private static int tutorialState = -1;
    public static int TutorialState
    {
        get
        {
            return tutorialState;
        }
        set
        {
            // Events fire only on a change; the -1 reset goes to SpilEvents but not to UREvents
            // step tracking.
            if (tutorialState != value)
            {
                SpilEvents.TrackTutorialEvent(value);
                if (value != -1)
                {
                    UREvents.TrackTutorialStep(value);
                }
            }
            tutorialState = value;
        }
    }

    private Dictionary<string, TutorialStep> steps = new Dictionary<string, TutorialStep>();
    /// <summary>
    /// Set once the end of the tutorial has been scheduled or reached; ShowStep ignores every
    /// request after that.
    /// </summary>
    public bool WillGetDeleted { get; private set; }

    private string currentShowingStep;
    public bool IsShowingAnyStep { get { return !string.IsNullOrEmpty(currentShowingStep) && tutorialState != -1; } }

    /// <summary>
    /// Default used until Start reads end_tutorial_after_step from the data sheet.
    /// </summary>
    int endTutorialAfterStep = 16;

    private void OnEnable()
    {
        LoadSceneLoader.OnScenesHasBeenUnloaded += ScenesHasBeenUnloadedAfterCompletingTutorial;
    }

    private void OnDisable()
    {
        LoadSceneLoader.OnScenesHasBeenUnloaded -= ScenesHasBeenUnloadedAfterCompletingTutorial;
    }

    private IEnumerator Start()
    {
        // Waits a frame at a time until GameController has both player data and the data sheet,
        // since the setting and the didPlayTutorial flag come from them.
        while (PlayerData == null || DataSheet == null)
            yield return null;

        endTutorialAfterStep = DataSheet.Settings.GetInt("end_tutorial_after_step");

        if (!PlayerData.didPlayTutorial && ShouldPlayTutorial)
        {
            TSSceneManager.LoadScene("Tutorial", true, LoadSceneMode.Additive, () =>
            {
                UREvents.TrackTutorialBegin();
            });
        }
    }

    /// <summary>
    /// Runs whenever scenes are unloaded; only a list that contains "Tutorial" counts as finishing
    /// the tutorial scene.
    /// </summary>
    void ScenesHasBeenUnloadedAfterCompletingTutorial(string[] scenes)
    {
        bool tutorialSceneHasBeenLoaded = false;
        foreach (var scene in scenes)
        {
            if(scene == "Tutorial")
            {
                tutorialSceneHasBeenLoaded = true;
            }
        }

        if (!tutorialSceneHasBeenLoaded)
        {
            return;
        }

        // After the tutorial scene is gone, IAP is re-initialized and the completion achievement
        // is set to full progress. The handler then unsubscribes, so this runs once until the
        // manager is enabled again.
        Singleton<UnityIAP>.Instance.ReInitialize();

        AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_TutorialComplete, 100, false);

        LoadSceneLoader.OnScenesHasBeenUnloaded -= ScenesHasBeenUnloadedAfterCompletingTutorial;
    }

    public void AddStep(string key, TutorialStep step)
    {
        // A duplicate identifier replaces the earlier step with a warning, so the last step to
        // register under a key wins.
        if(steps.ContainsKey(key))
        {
            Debug.LogWarning("TutorialManager: Adding step that already exists in dictionary!");
            steps[key] = step;
        }
        else
        {
            steps.Add(key, step);
        }
    }

    public void RemoveStep(string key)
    {
        steps.Remove(key);
    }

    public void ShowStep(string key, int stateIndex)
    {
        if (WillGetDeleted)
            return;

        // The state is recorded before the checks below, so it advances even when the step is
        // refused or its key is not registered.
        TutorialState = stateIndex;

        // Only one step can show; a second request is refused with an error until the current one
        // is hidden.
        if(!string.IsNullOrEmpty(currentShowingStep))
        {
            Debug.LogError("Unable to show step, already showing another: " + currentShowingStep);
            return;
        }

        if(!steps.ContainsKey(key))
            return;

        currentShowingStep = key;
        TutorialStep step = steps[currentShowingStep];
        // The step's coroutine is owned by the manager rather than by the step.
        StartCoroutine(step.ShowRoutine());
    }

    public void HideStep(string key)
    {
        // Hiding succeeds only for the key currently showing; other keys are ignored.
        if(string.IsNullOrEmpty(currentShowingStep))
            return;

        if (currentShowingStep != key)
            return;

        // A showing key whose step has since been removed is cleared with a warning, so new steps
        // can show again.
        if(!steps.ContainsKey(currentShowingStep))
        {
            Debug.LogWarning(currentShowingStep + " does not exist!");
            currentShowingStep = null;
            return;
        }
        TutorialStep step = steps[currentShowingStep];
        
        // While the step blocks hiding, the call does nothing and the step stays current; it has
        // to be hidden again later.
        if (step.BlockStepHiding)
        {
            return;
        }

        step.Hide();
        currentShowingStep = null;
    }

    void Update()
    {
        // Example: with endTutorialAfterStep at 16, reaching state 17 sets WillGetDeleted once,
        // and the tutorial ends one second later.
        if (!WillGetDeleted && TutorialState > endTutorialAfterStep)
        {
            WillGetDeleted = true;
            StartCoroutine(EndTutorialAfterDelay());
        }
    }

    IEnumerator EndTutorialAfterDelay()
    {
        yield return CoroutineUtil.WaitForSeconds(1);
        EndTutorial();
    }

    public bool IsShowing(string key)
    {
        // When nothing is showing, currentShowingStep is null, so only a null key matches; an
        // empty key does not.
        return currentShowingStep == key;
    }

    public void EndTutorial()
    {
        // Clears the showing slot and the state and sets WillGetDeleted, so Update and ShowStep
        // stop acting even when EndTutorial is called directly.
        currentShowingStep = null;
        TutorialState = -1;
        ShouldPlayTutorial = false;
        WillGetDeleted = true;

        UREvents.TrackTutorialComplete();

        // didPlayTutorial keeps Start from loading the tutorial scene again.
        GameController.PlayerData.didPlayTutorial = true;
        GameController.PlayerData.Packs.showPackForReturningPlayer = false;

        Singleton<GameController>.Instance.CheckIfUserHasNewGameVersion();
        
        // Let's try to reinitialize Unity IAP if it failed earlier
        if(!UnityIAP.IsInitialized)
        {
            Singleton<UnityIAP>.Instance.ReInitialize();
        }
    }
}
