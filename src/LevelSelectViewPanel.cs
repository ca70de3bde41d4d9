using TSGUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the UI references of one level detail panel, filled in by LevelSelectViewController.
/// The previous* identifiers remember which ride sprites are loaded, so they are not reloaded.
/// </summary>
public class LevelSelectViewPanel : MonoBehaviour
{
    public TSRadioButtonGroup buttonGroupScoreSelection;
    public VisualRankingGroup rankingGroup;

    public GameObject objectFacebookOverRankingsContainer;
    public GameObject objectRankingsContainer;
    public GameObject objectDiamondUnlocked;
    public GameObject objectMyRideThumbsUp;
    public GameObject objectMyRideThumbsDown;
    public GameObject objectRecommendedRideAlert;
    public GameObject buttonStart;

    public Text textRequiredLevel;
    public Text textLevelTicketCostEnough;
    public Text textLevelTicketCostNotEnough;
    public Text textLevelScore;
    public Text textLevelName;

    public Image starOneImage;
    public Image starTwoImage;
    public Image starThreeImage;
    public Image imageMyRide;
    public Image imageSelectedRide;

    [HideInInspector]
    public string previousSelectedRideIdentifier;
    [HideInInspector]
    public string previouslyRecommendedRideIdentifier;
}
