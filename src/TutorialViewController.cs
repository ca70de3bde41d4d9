/*
 * Runs the first-launch character choice. Start begins loading two character assets, and step 1 of
 * the tutorial is shown on the first appearance. Each choose handler previews the chosen character
 * on the player, stores the selection, and shows step 2 with the continue button once. Continue
 * writes the tutorial level and world and loads the game scene. After each click, a short
 * real-time lock drops repeated taps, and OnDestroy unloads the asset of the character not being
 * viewed.
 */
using System.Collections;
using TSGUI;
using UnityEngine;

public sealed class TutorialViewController : TSViewController
{
    [SerializeField]
    private string maleCharacterIdentifier = string.Empty;

    [SerializeField]
    private string femaleCharacterIdentifier = string.Empty;

    [SerializeField]
    private GameObject buttonContinue;

    /// <summary>
    /// Written to PlayerData.selectedLevelIndex when Continue is pressed; tutorialWorldIndex goes
    /// to selectedWorldIndex the same way.
    /// </summary>
    [SerializeField]
    private int tutorialLevelIndex = 1;

    [SerializeField]
    private int tutorialWorldIndex = 1;

    /// <summary>
    /// Null until the first preview; compared with the two identifiers to skip re-initializing the
    /// same character and to decide which asset to unload.
    /// </summary>
    private string currentViewingSkinIdentifier;

    private CharacterScriptable loadedMale;

    private CharacterScriptable loadedFemale;

    private bool didShowStep1;

    private bool didShowStep2;

    /// <summary>
    /// Set by every click handler and cleared 0.1 seconds later by RestoreInputRoutine; Continue
    /// leaves it set.
    /// </summary>
    private bool inputBlocked;

    private Coroutine restoreInputRoutine;

    private PlayerData PlayerData => GameController.PlayerData;

    private ParsedDataSheet DataSheet => GameController.DataSheet;

    /// <summary>
    /// Both loads complete through callbacks that store the assets for PreviewSkin.
    /// </summary>
    private void Start()
    {
        Singleton<ResourceLoader>.Instance.Load("Player/Characters/" + maleCharacterIdentifier, OnMaleLoaded);
        Singleton<ResourceLoader>.Instance.Load("Player/Characters/" + femaleCharacterIdentifier, OnFemaleLoaded);
        // Clears the returning-player pack flag in player data when the tutorial view starts.
        GameController.PlayerData.Packs.showPackForReturningPlayer = false;
    }

    /// <summary>
    /// Unloads only the character that is not being viewed. If nothing was previewed, the
    /// identifier is null, so the male asset is the one unloaded.
    /// </summary>
    private void OnDestroy()
    {
        if (Singleton<ResourceLoader>.Instance != null)
        {
            if (currentViewingSkinIdentifier == maleCharacterIdentifier)
            {
                Singleton<ResourceLoader>.Instance.Unload("Player/Characters/" + femaleCharacterIdentifier, performGCCollect: false);
            }
            else
            {
                Singleton<ResourceLoader>.Instance.Unload("Player/Characters/" + maleCharacterIdentifier, performGCCollect: false);
            }
        }
    }

    /// <summary>
    /// Clears ShouldPlayTutorial once the view is visible; step 1 is shown only on the first
    /// appearance.
    /// </summary>
    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        TutorialManager.ShouldPlayTutorial = false;
        if (!didShowStep1)
        {
            didShowStep1 = true;
            Singleton<TutorialManager>.Instance.ShowStep("step_1", 1);
        }
    }

    private void OnMaleLoaded(Object obj)
    {
        loadedMale = (obj as CharacterScriptable);
    }

    private void OnFemaleLoaded(Object obj)
    {
        loadedFemale = (obj as CharacterScriptable);
    }

    /// <summary>
    /// Saves whichever skin was last previewed, so it must run after PreviewSkin.
    /// </summary>
    private void SelectCharacter()
    {
        PlayerData.CharacterSkinSelections.SelectSkin(currentViewingSkinIdentifier);
    }

    /// <summary>
    /// Any identifier other than the male one shows the female asset.
    /// </summary>
    private void PreviewSkin(string identifier)
    {
        if (currentViewingSkinIdentifier == null || !currentViewingSkinIdentifier.Equals(identifier))
        {
            if (identifier == maleCharacterIdentifier)
            {
                Player.PlayerReference.InitializeCharacter(loadedMale);
            }
            else
            {
                Player.PlayerReference.InitializeCharacter(loadedFemale);
            }
            currentViewingSkinIdentifier = identifier;
        }
    }

    private IEnumerator RestoreInputRoutine()
    {
        yield return CoroutineUtil.WaitForSecondsRealtime(0.1f);
        inputBlocked = false;
    }

    /// <summary>
    /// The three choose handlers share this sequence: lock input, hide step 1, show step 2 and
    /// Continue once, preview, then select.
    /// </summary>
    public void OnMaleButtonClick()
    {
        if (!inputBlocked)
        {
            inputBlocked = true;
            restoreInputRoutine = StartCoroutine(RestoreInputRoutine());
            Singleton<TutorialManager>.Instance.HideStep("step_1");
            if (!didShowStep2)
            {
                didShowStep2 = true;
                Singleton<TutorialManager>.Instance.ShowStep("step_2", 2);
                buttonContinue.SetActive(value: true);
            }
            PreviewSkin(maleCharacterIdentifier);
            SelectCharacter();
        }
    }

    public void OnFemaleButtonClick()
    {
        if (!inputBlocked)
        {
            inputBlocked = true;
            restoreInputRoutine = StartCoroutine(RestoreInputRoutine());
            Singleton<TutorialManager>.Instance.HideStep("step_1");
            if (!didShowStep2)
            {
                didShowStep2 = true;
                Singleton<TutorialManager>.Instance.ShowStep("step_2", 2);
                buttonContinue.SetActive(value: true);
            }
            PreviewSkin(femaleCharacterIdentifier);
            SelectCharacter();
        }
    }

    public void OnGenderChooseClick(Sex gender)
    {
        if (!inputBlocked)
        {
            inputBlocked = true;
            restoreInputRoutine = StartCoroutine(RestoreInputRoutine());
            Singleton<TutorialManager>.Instance.HideStep("step_1");
            if (!didShowStep2)
            {
                didShowStep2 = true;
                Singleton<TutorialManager>.Instance.ShowStep("step_2", 2);
                buttonContinue.SetActive(value: true);
            }
            if (gender == Sex.Female)
            {
                PreviewSkin(femaleCharacterIdentifier);
            }
            else
            {
                PreviewSkin(maleCharacterIdentifier);
            }
            SelectCharacter();
        }
    }

    /// <summary>
    /// Stops the pending unlock so input stays blocked while the scene loads.
    /// </summary>
    public void OnContinueButtonClick()
    {
        if (!inputBlocked)
        {
            inputBlocked = true;
            if (restoreInputRoutine != null)
            {
                StopCoroutine(restoreInputRoutine);
                restoreInputRoutine = null;
            }
            inputBlocked = true;
            Singleton<TutorialManager>.Instance.HideStep("step_2");
            PlayerData.selectedLevelIndex = tutorialLevelIndex;
            PlayerData.selectedWorldIndex = tutorialWorldIndex;
            Singleton<GameController>.Instance.LoadGameScene(fromMainMenu: true, showLoadingPopup: true);
        }
    }

    /// <summary>
    /// Back only logs, so the back action does not leave the tutorial.
    /// </summary>
    public override void Back()
    {
        Debug.Log("In Tutorial");
    }
}
