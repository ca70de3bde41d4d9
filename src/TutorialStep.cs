/*
 * One tutorial popup that registers itself with TutorialManager under its identifier and is shown
 * and hidden through it. ShowRoutine, run by the manager, shows the character image matching the
 * selected skin and activates and plays the in effects. If set, it then pauses the game until the
 * manager stops showing this step. BlockStepHiding keeps HideStep from closing the step during the
 * minimum pause. OkButtonPressed hides the step and can chain to a following step by name.
 */
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;

public class TutorialStep : MonoBehaviour
{
    public ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    public PlayerData PlayerData { get { return GameController.PlayerData; } }

    public bool HasShowed;

    public bool BlockStepHiding { get; private set; }

    [SerializeField]
    private string identifier;
    [SerializeField]
    private bool pauseGameOnShow;
    [SerializeField]
    private bool increaseTutorialStep;
    [SerializeField]
    private float minPauseGameOnShowTime;

    [SerializeField] 
    private GameObject FemaleImage;
    [SerializeField]
    private GameObject MaleImage;

    [SerializeField]
    private List<TSEffectsGroup> inEffects = new List<TSEffectsGroup>();
    [SerializeField]
    private List<TSEffectsGroup> outEffects = new List<TSEffectsGroup>();

    private void Awake()
    {
        BlockStepHiding = false;

        // Registration needs the manager to exist at Awake; otherwise ShowStep never finds this
        // step.
        if(Singleton<TutorialManager>.Instance != null)
            Singleton<TutorialManager>.Instance.AddStep(identifier, this);
    }

    private void OnDestroy()
    {
        if(Singleton<TutorialManager>.Instance != null)
            Singleton<TutorialManager>.Instance.RemoveStep(identifier);
    }

    public IEnumerator ShowRoutine()
    {
        // The selected skin's identifier picks the character record, and its sex decides which
        // image is visible.
        DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier);
        Sex sex = character.sex;

        if (FemaleImage)
        {
            FemaleImage.SetActive(sex == Sex.Female);
        }

        if (MaleImage)
        {
            MaleImage.SetActive(sex == Sex.Male);
        }

        foreach(var inEffect in inEffects)
        {
            inEffect.gameObject.SetActive(true);
        }

        // A nonzero minimum pause blocks hiding until the wait below ends; without
        // pauseGameOnShow, the block lasts only until the next frame.
        if (minPauseGameOnShowTime != 0)
            BlockStepHiding = true;

        // The in effects are activated in this frame and played in the next.
        yield return null;

        foreach(var inEffect in inEffects)
        {
            inEffect.Play(true);   
        }

        if(pauseGameOnShow)
        {
            LevelManager.Instance.StopGame(GameState.Paused);
            // A time scale of 0 freezes scaled time, which is why the minimum pause waits in real
            // time.
            Time.timeScale = 0;
            if (identifier == "step_4")
            {
                LevelManager.Instance.gameHUDViewController.ShowRotateButtons();
            }
            else if (identifier == "step_14")
            {
                LevelManager.Instance.gameHUDViewController.UpdatePowerupVisuals();
            }
            if (minPauseGameOnShowTime != 0)
                yield return CoroutineUtil.WaitForSecondsRealtime(minPauseGameOnShowTime);
            
            BlockStepHiding = false;

            // The game stays paused until TutorialManager.HideStep clears this step, and then it
            // resumes.
            while(Singleton<TutorialManager>.Instance.IsShowing(identifier))
            {
                yield return null;
            }
            LevelManager.Instance.ResumeGame();
        }

        BlockStepHiding = false;
    }

    public void Hide()
    {
        foreach (var outEffect in outEffects)
        {
            outEffect.Play(true);
        }
    }

    public void OkButtonPressed()
    {
        // If the step still blocks hiding, this hide is ignored. The manager then refuses the step
        // requests below while this step stays current, though it still records their state
        // numbers.
        Singleton<TutorialManager>.Instance.HideStep(identifier);

        if(identifier == "step_7")
        {
            Singleton<TutorialManager>.Instance.ShowStep("step_8", 8);
        }
        if (identifier == "step_9")
        {
            Singleton<TutorialManager>.Instance.ShowStep("step_11", 11);
        }

        if (increaseTutorialStep)
        {
            IncreaseTutorialStep();
        }
    }

    private void IncreaseTutorialStep()
    {
        int state = TutorialManager.TutorialState;
        // Example: at state 5 this shows "step_6" and sets the state to 6; if "step_6" is missing,
        // the state still moves to 6.
        int newStepIndex = state + 1;
        Singleton<TutorialManager>.Instance.ShowStep("step_" + newStepIndex, newStepIndex);
    }
}
