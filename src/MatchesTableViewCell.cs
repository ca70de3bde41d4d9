/*
 * Renders one row of the multiplayer match list. A row is either a match against another player or
 * one of four placeholder rows: available header, unavailable header, no players, or waiting for
 * another player. SetData from the list handler and RefreshCellView both go through UpdateVisuals,
 * which hides every variant object, shows the one for Type and fills the normal row from the
 * match's two players. The avatar is polled: Update calls SetAvatarImage each frame for normal
 * rows until hasSetAvatar is true, and OnEnable clears that flag so a recycled cell checks again.
 * The button handlers hand the match back to the owning handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class MatchesTableViewCell : EnhancedScrollerCellView {

    [HideInInspector] public MatchCellType Type;
    [Header("Normal cell")]
    [SerializeField] private GameObject objectNormal = null;
    [SerializeField] private Button buttonStart = null;
    [SerializeField] private Text textPlayerName = null;
    [SerializeField] private Text textWins = null;
    [SerializeField] private Text textLosses = null;
    [SerializeField] private Image imageCharacter = null;
    [SerializeField] private Image imageRide = null;
    [SerializeField] private Image imageBackgroundEven = null;
    [SerializeField] private Image imageBackgroundOdd = null;
    [SerializeField] private Image imageAvatar = null;

    [Header("No players present cell")]
    [SerializeField] private GameObject objectNoPlayers = null;

    [Header("Waiting for other player cell")]
    [SerializeField] private GameObject objectWaitingForOtherPlayer = null;

    [Header("Header available cell")]
    [SerializeField] private GameObject objectHeaderAvailable = null;

    [Header("Header unavailable cell")]
    [SerializeField] private GameObject objectHeaderUnavailable = null;



    private MatchesTableViewHandler owner;
    private MatchLobbyInfoObj matchInfoObj;

    /// <summary>
    /// Sprite set on imageAvatar in the prefab, captured in Awake; it also marks that no profile
    /// picture has been applied yet.
    /// </summary>
    private Sprite defaultSprite;
    private int index;
    /// <summary>
    /// Stops the per-frame polling in Update once the avatar is final; stays false while no profile
    /// picture is available.
    /// </summary>
    private bool hasSetAvatar;



    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    private void Awake()
    {
        this.defaultSprite = this.imageAvatar.sprite;
    }

    private void OnEnable()
    {
        this.hasSetAvatar = false;
    }

    private void Update()
    {

        // Rows without match data, header and placeholder rows, and rows whose avatar is already
        // settled are skipped.
        if (this.matchInfoObj == null || this.hasSetAvatar || this.Type != MatchCellType.Normal)
        {
            return;
        }

        this.SetAvatarImage();
    }

    public void SetData(MatchesTableViewHandler owner, MatchLobbyInfoObj matchInfoObj, int index, MatchCellType type = MatchCellType.Normal)
    {
        this.owner = owner;
        this.matchInfoObj = matchInfoObj;
        this.Type = type;
        this.index = index;

        this.UpdateVisuals();
    }

    public override void RefreshCellView()
    {
        base.RefreshCellView();
        this.UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        this.objectNormal.SetActive(false);
        this.objectHeaderAvailable.SetActive(false);
        this.objectHeaderUnavailable.SetActive(false);
        this.objectNoPlayers.SetActive(false);
        this.objectWaitingForOtherPlayer.SetActive(false);

        switch (this.Type)
        {
            case MatchCellType.Normal:

                this.objectNormal.SetActive(true);
                this.SetNormalCellData();
                break;

            case MatchCellType.HeaderAvailable:

                this.objectHeaderAvailable.SetActive(true);
                break;

            case MatchCellType.HeaderUnavailable:

                this.objectHeaderUnavailable.SetActive(true);
                break;

            case MatchCellType.NoPlayers:

                this.objectNoPlayers.SetActive(true);
                break;

            case MatchCellType.WaitingForOtherPlayer:

                this.objectWaitingForOtherPlayer.SetActive(true);
                break;
        }

        this.SetAvatarImage();
    }

    private void SetAvatarImage()
    {
        MultiplayerPlayer otherPlayer = this.matchInfoObj.GetOtherPlayer();
        // With no other player the flag stays false, so Update tries again next frame.
        if (otherPlayer == null)
        {
            return;
        }

        if (String.IsNullOrEmpty(otherPlayer.FacebookId))
        {
            this.imageAvatar.sprite = this.defaultSprite;
            this.hasSetAvatar = true;
        }
        else
        {
            Texture2D otherPlayerProfilePicture = otherPlayer.ProfilePicture;
            // The picture is applied only while the default sprite shows, so a sprite is not
            // created again on every call. A zero Vector2 pivot puts the pivot at the bottom-left
            // corner.
            if (otherPlayerProfilePicture != null && imageAvatar.sprite == this.defaultSprite)
            {
                Rect rect = new Rect(0, 0, otherPlayerProfilePicture.width, otherPlayerProfilePicture.height);
                this.imageAvatar.sprite = Sprite.Create(otherPlayerProfilePicture, rect, new Vector2());
                this.hasSetAvatar = true;
            }
            else if (this.imageAvatar.sprite != this.defaultSprite)
            {
                // Reached whenever a non-default sprite is already showing, such as one left on a
                // recycled cell. The sprite reverts to the default and the flag clears, so a later
                // call creates a sprite from the current picture once it is loaded.
                this.imageAvatar.sprite = this.defaultSprite;
                this.hasSetAvatar = false;
            }
        }
    }

    private void SetNormalCellData() {
        MultiplayerPlayer otherPlayer = this.matchInfoObj.GetOtherPlayer();
        MultiplayerPlayer ownPlayer = this.matchInfoObj.GetOwnPlayer();

        if (otherPlayer == null) {
            return;
        }

        // Index parity picks the background: indices 0, 2, 4 use the even image and 1, 3, 5 the
        // odd one.
        bool isEven = (index % 2) == 0;
        this.imageBackgroundEven.gameObject.SetActive(isEven);
        this.imageBackgroundOdd.gameObject.SetActive(!isEven);
        // Start is offered only when the own player is marked ready.
        this.buttonStart.gameObject.SetActive(ownPlayer.IsReady);

        this.textPlayerName.text = otherPlayer.PlayerName;
        // The name shown is the opponent's, while wins and losses come from the own player's
        // record in this match.
        this.textWins.text = ownPlayer.Wins.ToString();
        this.textLosses.text = ownPlayer.Losses.ToString();

        // Both icons are hidden first, so a recycled cell keeps no icon from a previous opponent
        // when a lookup finds nothing.
        this.imageCharacter.gameObject.SetActive(false);
        this.imageRide.gameObject.SetActive(false);

        DataCharacter character = this.DataSheet.Characters.GetCharacterByIdentifier(otherPlayer.CharId);
        if (character != null) {
            string imagePath = character.GetSmallImagePath();

            // An empty path gives a null sprite, which is still assigned and the image still
            // shown.
            Sprite image = String.IsNullOrEmpty(imagePath) ? null : TRResources.Load<Sprite>(imagePath);
            if (character != null) {
                this.imageCharacter.sprite = image;
                this.imageCharacter.gameObject.SetActive(true);
            }
        }

        DataRide ride = this.DataSheet.Rides.GetRideByIdentifier(otherPlayer.RideId);
        if (ride != null) {
            bool rideHasIconOverride = !String.IsNullOrEmpty(ride.characterIconOverride);
            // Rides with a character icon override leave the ride icon hidden.
            if (rideHasIconOverride) {
                this.imageRide.gameObject.SetActive(false);
            } else {
                string imagePath = ride.GetSmallImagePath();

                Sprite image = String.IsNullOrEmpty(imagePath) ? null : TRResources.Load<Sprite>(imagePath);
                if (ride != null) {
                    this.imageRide.sprite = image;
                    this.imageRide.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Each click handler forwards to the matching Action field on the owning handler, passing the
    /// match where there is one.
    /// </summary>
    public void OnClickedStart() {
        this.owner.OnCellClickedStart(this.matchInfoObj);
    }

    public void OnClickedDelete() {
        this.owner.OnCellClickedDelete(this.matchInfoObj);
    }

    public void OnClickedCreateNewRandom() {
        this.owner.OnCellClickedNewRandom();
    }
}
