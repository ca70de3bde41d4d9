/*
 * Lets the player pick a game world, either to open the level editor or to swap the editor's
 * background scene in place. SetValues sets the mode before the view is shown. ViewWillAppear
 * installs this view's back action on the shared PlayerStatsViewController slot and shows or hides
 * the third world from a data-sheet setting. OnWorldClicked records the chosen world in PlayerData
 * and then loads the editor scene or runs a coroutine. That coroutine covers the screen, unloads
 * the old background scene, additively loads the new one and uncovers it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine.SceneManagement;

public class SelectWorldViewController : TSViewController
{
    /// <summary>
    /// Created once on first appearance and reused. The same delegate is both installed and
    /// compared against the shared back slot.
    /// </summary>
    private System.Action externalBackButtonAction;
    private SelectWorldType selectWorldType;

    [Header("GameObject")]
    [SerializeField]
    private GameObject backButton;
    [SerializeField]
    private GameObject switchPanel;

    [SerializeField]
    private GameObject world3;

    [Header("Effects")]
    [SerializeField]
    private List<TSEffectsGroup> backgroundInEffects = new List<TSEffectsGroup>();
    [SerializeField]
    private List<TSEffectsGroup> backgroundOutEffects = new List<TSEffectsGroup>();

    #region Properties

    private PlayerData PlayerData
    {
        get
        {
            return GameController.PlayerData;
        }
    }

    private ParsedDataSheet DataSheet
    {
        get
        {
            return GameController.DataSheet;
        }
    }

    #endregion

    /// <summary>
    /// Sets the mode that OnWorldClicked branches on. The back button is shown only in Level_Editor
    /// mode.
    /// </summary>
    public void SetValues(SelectWorldType selectWorldType)
    {
        this.selectWorldType = selectWorldType;

        if (selectWorldType == SelectWorldType.Level_Editor)
        {
            backButton.SetActive(true);
        }
        else
        {
            backButton.SetActive(false);
        }
    }

    #region ViewController Callbacks

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // Holds a delegate to OnExternalBackButtonClick, which pops this view off the navigation
        // stack.
        if (externalBackButtonAction == null)
        {
            externalBackButtonAction = OnExternalBackButtonClick;
        }

        PlayerStatsViewController.CurrentBackAction = externalBackButtonAction;
        CheckToUnlockLevel3();
    }

    public override void ViewWillDisappear(bool animated)
    {
        // Clears the shared slot only while it still holds this view's action, so a back action
        // installed by another view is left in place.
        if (PlayerStatsViewController.CurrentBackAction == externalBackButtonAction)
            PlayerStatsViewController.CurrentBackAction = null;
        base.ViewWillDisappear(animated);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        UREvents.SetCurrentScreen("Select World");
    }

    #endregion

    /// <summary>
    /// Shows the third world only once the level number from the "world3_unlocked_after_level"
    /// setting counts as unlocked for the player. A null world3 reference is skipped.
    /// </summary>
    private void CheckToUnlockLevel3()
    {
        string strLevelNumToUnlockWorld = DataSheet.Settings.Get("world3_unlocked_after_level");
        int levelNumToUnlockWorld = 0;
        // If the setting is missing or not numeric, TryParse leaves the level at 0, and 0 is what
        // the unlock check receives.
        int.TryParse(strLevelNumToUnlockWorld, out levelNumToUnlockWorld);

        if (world3 != null)
        {
            world3.SetActive(PlayerData.WorldmapUnlocks.GetIsUnlocked(levelNumToUnlockWorld));
        }
    }

    #region Button Callbacks

    private void OnExternalBackButtonClick()
    {
        NavigationController.PopViewController(true);
    }

    public void OnWorldClicked(int worldIndex)
    {
        // The previous index is kept so the editor branch can tell which background scene to
        // unload.
        int lastWorldIndex = PlayerData.selectedWorldIndex;
        PlayerData.selectedWorldIndex = worldIndex;

        // Any other mode only stores the selection and starts neither the editor nor a background
        // reload.
        switch (selectWorldType)
        {
            case SelectWorldType.Menu_Create:
                LoadLevelEditor();
                break;
            case SelectWorldType.Level_Editor:
                ReloadBackground(lastWorldIndex, PlayerData.selectedWorldIndex);
                break;
        }
    }

    private void LoadLevelEditor()
    {
        GameController.Instance.InitializeUserCreatedGameMode();
        GameController.Instance.LoadGameEditorScene();
    }

    private void ReloadBackground(int oldWorld, int newWorld)
    {
        // Picking the already active world returns early, so the same scene is never unloaded and
        // reloaded.
        if (oldWorld == newWorld)
        {
            return;
        }

        StartCoroutine(ReloadBackgroundRoutine(oldWorld, newWorld));
    }

    #endregion

    #region Coroutines

    private IEnumerator ReloadBackgroundRoutine(int oldWorld, int newWorld)
    {
        switchPanel.SetActive(true);
        // Waits one frame after the switch panel is enabled before the in-effects play.
        yield return null;

        foreach (var effectsGroup in backgroundInEffects)
        {
            effectsGroup.Play();
        }

        // Gives the in-effects half a second before any scene work begins.
        yield return CoroutineUtil.WaitForSeconds(.5f);

        // Index 0 is treated as world 1. For example, old 0 and new 2 unload
        // "GameBackground_World_1" and load "GameBackground_World_2", with "_lowend" appended to
        // both on low-end devices.
        if (oldWorld == 0)
            oldWorld = 1;

        string oldScene = "GameBackground_World_" + oldWorld;
        string newScene = "GameBackground_World_" + newWorld;

        if (GameController.IsLowEndDevice)
        {
            oldScene += "_lowend";
            newScene += "_lowend";
        }

        bool isWaitingForSceneUnload = true;
        TSSceneManager.UnloadScene(oldScene, true, () => { isWaitingForSceneUnload = false; });
        // Polls once per frame until the unload callback clears the flag. Loading starts only
        // after the old scene is gone.
        while (isWaitingForSceneUnload)
        {
            yield return null;
        }
        
        bool isWaitingForSceneLoad = true;
        TSSceneManager.LoadScene(newScene, true, LoadSceneMode.Additive, () => { isWaitingForSceneLoad = false; });
        while (isWaitingForSceneLoad)
        {
            yield return null;
        }

        yield return CoroutineUtil.WaitForSeconds(.3f);
        // After the swap, unused assets are released and a garbage collection is forced while the
        // panel still covers the screen.
        Resources.UnloadUnusedAssets();

        System.GC.Collect();

        yield return CoroutineUtil.WaitForSeconds(.3f);

        foreach (var effectsGroup in backgroundOutEffects)
        {
            effectsGroup.Play();
        }

        yield return CoroutineUtil.WaitForSeconds(.3f);
        // The switch panel is hidden only after the out-effects have had 0.3 seconds to play.
        switchPanel.SetActive(false);
    }

    #endregion
}
