/*
 * Shows one mission row. The title and description come from localization keys built from the
 * achievement id, along with the diamond reward, a completed-or-reward state and an alternating
 * background. SetData first fills the row from locally saved progress. It then asks
 * AchievementUtil for the completion state, and OnAchievementComplete reconciles the two when the
 * answer arrives.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public sealed class MissionsTableViewCell : EnhancedScrollerCellView {
    [SerializeField]
    private Text textProductTitle = null;
    [SerializeField]
    private Text textProductDescription = null;
    [SerializeField]
    private Text textDiamondRewardValue = null;
    [SerializeField]
    private GameObject objectCheckmark = null;
    [SerializeField]
    private GameObject objectReceived = null;
    [SerializeField]
    private GameObject objectReward = null;
    [SerializeField]
    private GameObject imageBackgroundEven = null;
    [SerializeField]
    private GameObject imageBackgroundOdd = null;

    private bool isCompletedAchievement;
    /// <summary>
    /// Stays -1 until SetData runs; the async callback compares against it to tell whether the cell
    /// still shows the same mission.
    /// </summary>
    private int id = -1;



    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    public void SetData(DataAchievement achievement, int index) {
        this.id = (int) achievement.id;
        // For id 7 the key is "menu_missions_7_title_txt".
        string visualTitleKey = string.Format("menu_missions_{0}_title_txt", id);
        this.textProductTitle.text = TSLocalization.GetTranslation(visualTitleKey);
        string visualDescriptionKey = string.Format("menu_missions_{0}_description_txt", id);
        this.textProductDescription.text = TSLocalization.GetTranslation(visualDescriptionKey);
        this.textDiamondRewardValue.text = achievement.rewardData.diamondAmount.ToString();
        this.isCompletedAchievement = this.PlayerData.Achievements.DidCompleteAchievement(this.id);
        this.objectCheckmark.SetActive(this.isCompletedAchievement);
        this.objectReceived.SetActive(this.isCompletedAchievement);
        this.objectReward.SetActive(!isCompletedAchievement);

        bool isEven = (index % 2) == 0;
        this.imageBackgroundEven.SetActive(isEven);
        this.imageBackgroundOdd.SetActive(!isEven);

        // The cell may be recycled for another mission before the answer returns; the captured id
        // lets a stale answer be ignored.
        int requestedId = this.id;
        AchievementUtil.DidCompleteAchievement(id, false, isCompleted => {
            if (requestedId == this.id) {
                OnAchievementComplete(isCompleted);
            }
        });
    }

    private void OnAchievementComplete(bool isCompleted) {
        // If the external check reports completion but local data does not, local progress is set
        // to 100 and saved. If local data says complete but the external check does not, 100 is
        // pushed to AchievementUtil. Both paths show the completed visuals.
        if (!isCompletedAchievement && isCompleted != false) {
            this.PlayerData.Achievements.SetAchievementProgress(this.id, 100);
            GameController.Instance.SavePlayerData(false);

            objectCheckmark.SetActive(true);
            objectReceived.SetActive(true);
            objectReward.SetActive(false);
        }
        else if (isCompletedAchievement && isCompleted == false) {
            AchievementUtil.SetAchievementProgress((UphillRushAchievement) id, 100);

            objectCheckmark.SetActive(true);
            objectReceived.SetActive(true);
            objectReward.SetActive(false);
        }
    }
}
