/*
 * Shows a character's or ride's thumbnail along with a thumbs-up or thumbs-down marker for whether
 * it meets the stat recommendation of the selected level. The sheet and player data it uses come
 * through two properties that read GameController's static instances.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionRecommendedDisplay : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private Image selectedImage;

    [SerializeField]
    private GameObject objectThumbsUp;

    [SerializeField]
    private GameObject objectThumbsDown;

    #endregion


    #region Properties

    private ParsedDataSheet DataSheet
    {
        get
        {
            return GameController.DataSheet;
        }
    }

    private PlayerData PlayerData
    {
        get
        {
            return GameController.PlayerData;
        }
    }

    #endregion


    #region Methods

    /// <summary>
    /// For normal, daily challenge and endless levels the thumbs follow the recommendation check;
    /// every other level type shows thumbs up, and disableThumbs hides both markers. An unknown
    /// type or identifier leaves the path null, which clears the sprite.
    /// </summary>
    public void UpdateDisplay( SelectionType selectionType, LevelSelectionType levelType, string identifier, bool forced, bool disableThumbs = false )
    {
        var recommendedLevel = false;
        string imagePath = null;

        if( selectionType == SelectionType.Character )
        {
            recommendedLevel = DataSheet.Characters.CheckRecommendedStats(identifier, (int)PlayerData.selectedLevelIndex, true);
            var dataObject = DataSheet.Characters.GetCharacterByIdentifier(identifier);
            if( dataObject != null )
                imagePath = dataObject.GetSmallImagePath();
        }
        else if( selectionType == SelectionType.Ride )
        {
            recommendedLevel = DataSheet.Rides.CheckRecommendedStats(identifier, (int)PlayerData.selectedLevelIndex, true);
            var dataObject = DataSheet.Rides.GetRideByIdentifier(identifier);
            if( dataObject != null )
                imagePath = dataObject.GetSmallImagePath();
        }

        if( disableThumbs )
        {
            objectThumbsUp.SetActive(false);
            objectThumbsDown.SetActive(false);
        }
        else
        {
            switch( levelType )
            {
                case LevelSelectionType.Normal:
                case LevelSelectionType.DailyChallenge:
                case LevelSelectionType.Endless:
                    objectThumbsUp.SetActive(recommendedLevel);
                    objectThumbsDown.SetActive(!recommendedLevel);
                    break;

                default:
                    objectThumbsUp.SetActive(true);
                    objectThumbsDown.SetActive(false);
                    break;
            }
        }

        if( selectedImage != null )
        {
            // Loads synchronously; an empty path or a failed load clears the sprite rather than
            // keeping the old one.
            var uiImage = string.IsNullOrEmpty(imagePath) ? null : TRResources.Load<Sprite>(imagePath);
            if( uiImage != null )
                selectedImage.sprite = uiImage;
            else
                selectedImage.sprite = null;
        }
    }

    #endregion
}
