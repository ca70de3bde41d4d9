/*
 * Settings screen that shows and edits PlayerData values: control type, music and sound volume,
 * Facebook login state and user ID. It also offers purchase restore and links out. On each
 * appearance, UpdateUserValues copies stored values into the widgets. The radio group handler is
 * then subscribed, and this view's back action is placed in the shared PlayerStatsViewController
 * slot. Widget callbacks write back into PlayerData. The control choice is saved at once, while
 * volume changes are saved when the view disappears.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TSGUI;

public sealed class SettingsViewController : TSViewController
{
    [Header("Sliders")]
    [SerializeField]
    private Slider sliderMusic;
    [SerializeField]
    private Slider sliderSoundFX;

    [Header("Radio buttons")]
    [SerializeField]
    private TSRadioButtonGroup radioGroupControls;

    [Header("Texts")]
    [SerializeField]
    private Text textBuildVersion;
    [SerializeField]
    private Text textUserId;

    [Header("GameObjects")]
    [SerializeField]
    private GameObject objectConnectToFacebook;

    [SerializeField]
    private GameObject objectInviteFriends;
    [SerializeField]
    private GameObject objectBlackOverlay;

    [Header("Buttons")]
    [SerializeField]
    private Button buttonRestorePurchases;

    [SerializeField]
    private Button backButton;

    /// <summary>
    /// Created on first appearance and reused so the disappear check compares against the same
    /// action that was installed.
    /// </summary>
    private Action externalBackButtonAction;
    /// <summary>
    /// Set through SetIsInGame. It decides whether the local back button is shown on each
    /// appearance.
    /// </summary>
    private bool isIngame;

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

    public SocialNetworkWrapper SocialNetwork
    {
        get
        {
            return SocialNetworkWrapper.Instance;
        }
    }

    #endregion

    private void Awake()
    {
        string buildText = TSLocalization.GetTranslation("menu_settings_buildversion_txt").ToUpper();
        // The uppercased translation is used as a format string, and Application.version fills its
        // {0} placeholder. A trailing space is appended.
        textBuildVersion.text = string.Format(buildText + " ", Application.version.ToString());
    }

    public void SetIsInGame(bool isIngame)
    {
        this.isIngame = isIngame;
    }

    #region ViewController Callbacks

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        // Widget values are applied before the radio handler is subscribed, so setting the
        // selected index here cannot reach OnControlsRadioButtonSelected through this
        // subscription.
        UpdateUserValues();
        radioGroupControls.OnOptionSelected += OnControlsRadioButtonSelected;
        if (externalBackButtonAction == null)
        {
            externalBackButtonAction = OnBackButtonClick;
        }

        PlayerStatsViewController.CurrentBackAction = externalBackButtonAction;
        // The restore-purchases button is visible only on iPhone and tvOS players.
        buttonRestorePurchases.gameObject.SetActive(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.tvOS);

        if (backButton != null)
        {
            backButton.gameObject.SetActive(isIngame);
        }
    }

    public override void ViewWillDisappear(bool animated)
    {
        // Unsubscribing here keeps exactly one subscription per appearance. Otherwise each
        // reappearance would add another handler call and another save.
        radioGroupControls.OnOptionSelected -= OnControlsRadioButtonSelected;

        if (PlayerStatsViewController.CurrentBackAction == externalBackButtonAction)
            PlayerStatsViewController.CurrentBackAction = null;

        // Saving here also persists volume changes, which the slider handlers only write to
        // memory.
        GameController.Instance.SavePlayerData();
        base.ViewWillDisappear(animated);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        UREvents.SetCurrentScreen("Settings");
    }

    #endregion

    #region Button Callbacks

    /// <summary>
    /// Index 0 maps to Buttons and 1 to Tilt. Any other index leaves the control type unchanged but
    /// still triggers a save.
    /// </summary>
    private void OnControlsRadioButtonSelected(int option)
    {
        if (option == 0)
        {
            PlayerData.activeControlType = PlayerControlType.Buttons;
        }
        else if (option == 1)
        {
            PlayerData.activeControlType = PlayerControlType.Tilt;
        }

        GameController.Instance.SavePlayerData();
    }

    private void UpdateUserValues()
    {
        // With no player data loaded, every widget keeps its current state.
        if (PlayerData == null)
            return;

        PlayerControlType controlType = PlayerData.activeControlType;
        if (controlType == PlayerControlType.Buttons)
        {
            radioGroupControls.SetSelectedIndex(0);
        }
        else if (controlType == PlayerControlType.Tilt)
        {
            radioGroupControls.SetSelectedIndex(1);
        }

        // Without a social network wrapper, the player is treated as logged out.
        bool loggedIn = SocialNetwork != null ? SocialNetwork.IsLoggedInToNetwork(TSSocialNetwork.Facebook) : false;
        // A Facebook session with no stored login token is logged out.
        if (loggedIn && string.IsNullOrEmpty(PlayerData.LoginToken))
            SocialNetwork.LogoutOfNetwork(TSSocialNetwork.Facebook);

        objectConnectToFacebook.SetActive(!loggedIn);
        objectInviteFriends.SetActive(loggedIn);

        // Assigning the sliders can fire the value-changed handlers with values equal to the
        // stored ones, which they ignore.
        sliderMusic.value = PlayerData.musicVolume;
        sliderSoundFX.value = PlayerData.sfxVolume;

        // The player's user ID is shown only while the SDK instance exists. Otherwise the label
        // reads just "ID: ".
        if (SpilGames.Unity.Spil.Instance != null)
        {
            textUserId.text = "ID: " + PlayerData.SpilUserId;
        }
        else
        {
            textUserId.text = "ID: ";
        }
    }

    /// <summary>
    /// Login callback. It refreshes all widgets whether login succeeded or failed, which swaps the
    /// connect and invite objects.
    /// </summary>
    private void FacebookLoginResponse(bool success, string errorMessage)
    {
        UpdateUserValues();
    }

    public void OnBackButtonClick()
    {
        NavigationController.PopViewController(true);
    }

    public void OnConnectWithFacebookButtonClick()
    {
        // With no network reachability, an error popup is shown instead of a login attempt.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupUtil.Show("error_nointernet", true);
            return;
        }

        SocialNetwork.LoginToNetwork(TSSocialNetwork.Facebook, FacebookLoginResponse);
    }

    public void OnInviteFriendsButtonClick()
    {
        Debug.LogWarning("Button Invite Friends not implemented");
    }

    public void OnRestorePurchasesButtonClick()
    {
        // The overlay blocks input until the restore callback runs, and it is hidden on success or
        // failure.
        objectBlackOverlay.SetActive(true);
        UnityIAP.Instance.RestorePurchases(success =>
        {
            objectBlackOverlay.SetActive(false);
        });
    }

    public void OnPrivacyPolicyButtonClick()
    {
        Application.OpenURL("http://www.publisher.example/mobile-apps-privacy-policy/");
    }

    public void OnTermsOfUseButtonClick()
    {
        Application.OpenURL("http://www.publisher.example/terms-of-use/");
    }

    public void OnPrivacyPolicySettingsButtonClick()
    {
        SpilGames.Unity.Spil.Instance.ShowPrivacyPolicySettings();
    }

    #endregion

    #region Value Changed Callbacks

    public void OnMusicVolumeSliderValueChanged(float value)
    {
        // make sure we don't save without a use
        if (PlayerData.musicVolume == value)
            return;

        // Updates the value in memory and reapplies audio volume right away. Persisting waits for
        // ViewWillDisappear.
        PlayerData.musicVolume = value;
        PlayerAudioSettingApplier.UpdateAudioVolume();
    }

    public void OnSFXVolumeSliderValueChanged(float value)
    {
        if (PlayerData.sfxVolume == value)
            return;

        PlayerData.sfxVolume = value;
        PlayerAudioSettingApplier.UpdateAudioVolume();
    }

    #endregion
}
