/*
 * Runs the screen shown after testing a user-made level; it sets the time scale to zero and offers
 * share, menu, retry, edit and back. Sharing asks for confirmation, needs internet and uploads the
 * saved track as JSON. When the server answers with an id starting "UCL_", it records the share,
 * renames the local track to that id and grants the share XP before returning to the level
 * creator. isShowing blocks buttons once the view starts to disappear, and isSharingLevel blocks a
 * second share or Back while an upload runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TSGUI;

using Origin.Asynchronous.Promise;
using AchievementEnum = UphillRushAchievement;
using StringExt;
using TSLocalization = TSGUI.TSLocalization;
using Asynchronous.AsyncFunction;
using SpilGames.Unity;
using SpilGames.Unity.Base.SDK;



public sealed class TestCompleteViewController : TSViewController
{
    [SerializeField]
    private Text xpValueTextGraphic;

    [SerializeField]
    private GameObject sharingSpinner;

    private bool isShowing;
    private bool isSharingLevel;

    #region Properties

    public SocialNetworkWrapper SocialNetwork
    {
        get
        {
            return Singleton<SocialNetworkWrapper>.Instance;
        }
    }

    public ParsedDataSheet DataSheet
    {
        get
        {
            return GameController.DataSheet;
        }
    }

    public PlayerData PlayerData
    {
        get
        {
            return GameController.PlayerData;
        }
    }

    #endregion

    #region Methods

    #region TSGUI

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // The XP shown is the same reward granted after a successful share.
        xpValueTextGraphic.text = DataSheet.General.GetById("level_share_reward").rewardData.xpAmount.ToString();

        // Pauses the game behind the screen.
        Time.timeScale = 0;

        isShowing = true;
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        UREvents.SetCurrentScreen("Test Complete");
    }

    public override void ViewWillDisappear(bool animated)
    {
        // Cleared first, so buttons tapped during the exit are ignored.
        isShowing = false;

        base.ViewWillDisappear(animated);
    }

    #endregion

    #region ButtonActions

    public void OnShareButtonClick()
    {
        if (!isShowing)
        {
            return;
        }

        if (isSharingLevel)
        {
            return;
        }

        PopupUtil.Show("share_warning", true, delegate
        {
            OnShareLevel();

        }, delegate
        {
            OnPopupCancelled();
        });
    }

    private void OnShareLevel()
    {
        // Without a connection, an error is shown and the share flag stays cleared, so the player
        // can try again.
        bool internetIsReachable = Application.internetReachability != NetworkReachability.NotReachable;
        if (!internetIsReachable)
        {
            PopupUtil.Show("error_nointernet", true);
            return;
        }

        isSharingLevel = true;

        sharingSpinner.SetActive(true);

        ShareLevel(OnLevelShared);
    }

    private void OnPopupCancelled()
    {
    }

    /// <summary>
    /// Fails with an error key when there is no saved track, or when, outside the editor, the track
    /// uses more blocks than the level limit. For example, 260 blocks against a limit of 250 is
    /// rejected on devices but uploaded in the editor.
    /// </summary>
    public void ShareLevel(Action<string> callback)
    {
        int totalBlocksUsed = TrackManager.Instance.GetTotalBlocksUsed();
        int maxBlocks = (int)GameController.DataSheet.UCLevelBounds.maxPieces;
        string json = TrackManager.Instance.GetSavedTrackData(0);

        if (string.IsNullOrEmpty(json) || (!Application.isEditor && totalBlocksUsed > maxBlocks))
        {
            callback("unknown_error");
            return;
        }

        StartCoroutine(ShareLevelRoutine(json, callback));
    }

    /// <summary>
    /// Posts the track JSON with the player's id and the app version, checks every frame until the
    /// request is done, then passes either the error text or the response data to the callback.
    /// </summary>
    private IEnumerator ShareLevelRoutine(string json, Action<string> callback)
    {
        var reqData = new UploadLevelRequest
        {
            LevelData = json,
            CreatorId = Spil.Instance.GetSpilUserId(),
            AppVersion = Application.version
        };

        var request = new WebRequest<StringResponse>("ucl/upload", HttpRequestMethod.POST, reqData, false, 0, "https://levels.example");

        while (!request.IsDone())
            yield return null;

        var response = request.GetResponse();
        if (!string.IsNullOrEmpty(response.Error) || response.content == null)
        {
            callback(response.Error);
            yield break;
        }
        callback(response.content.data);
    }

    /// <summary>
    /// The spinner and flag are cleared for any result. Only an id starting "UCL_" counts as
    /// success; anything else, error text included, shows a generic error popup.
    /// </summary>
    private void OnLevelShared(string result)
    {
        isSharingLevel = false;

        sharingSpinner.SetActive(false);

        if (result.StartsWithFast("UCL_"))
        {
            SpilEvents.TrackUCLCreateEvent(result, Spil.Instance.GetSpilUserId());
            PlayerData.didShareAnyLevel = true;

            AchievementUtil.SetAchievementProgress(AchievementEnum.UR_DIY, 100);
            

            TrackManager.Instance.RenameTrackFile(0, result);

            DataGeneral xpReward = GameController.DataSheet.General.GetById("level_share_reward");

            // With no configured share reward, the player goes straight back to the level creator;
            // otherwise that happens after the reward is shown.
            if (xpReward != null && xpReward.rewardData != null) {
                RewardManager.Instance.Reward(RewardSource.Other, xpReward.rewardData, "Level Test Complete", "level_share_reward", OnShareRewardShown);
            }
            else {
                OnShareRewardShown();
            }

        }
        else
        {
            PopupUtil.Show("error_generic");
            return;
        }

    }

    private void OnShareRewardShown()
    {
        PlayerData.navigateToToken = NavigateToType.LevelCreator_Create;
        Singleton<GameController>.Instance.LoadMainMenuScene(false);
    }

    public void OnMenuButtonClick()
    {
        if (!isShowing)
        {
            return;
        }

        PlayerData.navigateToToken = NavigateToType.LevelCreator_Create;
        Singleton<GameController>.Instance.LoadMainMenuScene(false);
    }

    public void OnRetryButtonClick()
    {
        if (!isShowing)
        {
            return;
        }

        // The checkpoint is cleared before the reset, so the retry does not resume from a
        // checkpoint reached during the test.
        LevelManager.Instance.SetCheckPoint(null, new Vector3(), new Quaternion());

        LevelManager.Instance.ResetGame();

        NavigationController.PopViewController();
    }

    public void OnEditButtonClick()
    {
        if (!isShowing)
        {
            return;
        }

        NavigationController.PopViewController();

        LevelManager.Instance.GoToLevelEditor();
    }

    public override void Back()
    {
        if (!isShowing)
        {
            return;
        }

        // Back is ignored while an upload is running.
        if (isSharingLevel)
        {
            return;
        }

        NavigationController.PopViewController();
    }

    #endregion

    #endregion
}
