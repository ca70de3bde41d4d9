/*
 * Fills one day cell of the monthly login calendar from that day's datasheet entry and the
 * player's daily login count. SetData chooses which background pairs are visible: received when
 * the count is above the day, and new when the count equals the day. The not-received pair shows
 * whenever the day is not received, so on the new day the new and not-received pairs show
 * together. The reward icon and amount are shown only for days up to six past the login count;
 * later days show a question mark and no text. PlayNewRewardEffects reads a flag stored by
 * SetData, so it must be called after SetData.
 */
using Refactoring.Core;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class DailyBonusGridCell : MonoBehaviour
{

    [HideInInspector]
    public bool rewardExists;

    [SerializeField]
    TSEffectsGroup bounceEffect;

    [SerializeField]
    Text textDayNumberValue;

    [SerializeField]
    Image imageDayReceivedBackground;
    [SerializeField]
    Image imageReceivedBackground;
    [SerializeField]
    Image imageDayNotReceivedBackground;
    [SerializeField]
    Image imageNotReceivedBackground;
    [SerializeField]
    Image imageDayNewReceivedBackground;
    [SerializeField]
    Image imageNewReceivedBackground;

    [SerializeField]
    Image imageForeground;
    [SerializeField]
    Text textRewardValue;

    /// <summary>
    /// Written by SetData and read by PlayNewRewardEffects.
    /// </summary>
    bool isNewReceivedReward;

    #region Properties
    ParsedDataSheet DataSheet {
        get { return GameController.DataSheet; }
    }

    PlayerData PlayerData {
        get { return GameController.PlayerData; }
    }

    #endregion

    #region Methods
    public void SetData(int dayNumber) {

        DataMonthlyLogin monthlyLoginData = DataSheet.MonthlyLoginData.GetMonthlyLoginDataForDay(dayNumber);
        // If a day has no datasheet entry, the cell stays as it was and rewardExists is not set.
        if (monthlyLoginData == null) { return; }

        DataReward reward = monthlyLoginData.rewardData;

        textDayNumberValue.text = dayNumber.ToString();

        int dailyLoginCount = PlayerData.DailyLogins.DailyLoginCount;
        // With a login count of 5, days 1 to 4 are received, day 5 is new, and days 6 and later
        // are not received.
        bool isCurrentReceivedReward = dailyLoginCount > dayNumber;
        isNewReceivedReward = dailyLoginCount == dayNumber; //if true, it should play effects (bounce, etc)

        imageDayReceivedBackground.gameObject.SetActive(isCurrentReceivedReward);
        imageReceivedBackground.gameObject.SetActive(isCurrentReceivedReward);

        imageDayNotReceivedBackground.gameObject.SetActive(!isCurrentReceivedReward);
        imageNotReceivedBackground.gameObject.SetActive(!isCurrentReceivedReward);

        imageDayNewReceivedBackground.gameObject.SetActive(isNewReceivedReward);
        imageNewReceivedBackground.gameObject.SetActive(isNewReceivedReward);

        if (reward.IsSingleReward())
        {
            textRewardValue.text = reward.GetSingleRewardAsString(string.Empty);
        }
        else
        {
            Debug.LogError("Expected a single reward for daily login, but there are multiple in the datasheet!");
        }

        ObscuredString rewardType = reward.GetSingleRewardType();
        // Defaults to the reward's own type and is replaced by the other-prize identifier when
        // there is one.
        ObscuredString biggerReward = rewardType;
        if (reward.HasOtherPrize())
        {
            biggerReward = reward.otherPrizes;  //this define the sprite, since all items are visible but only one is received
        }

        // With a login count of 5, days up to 11 show their real icon and amount. Day 12 and later
        // show a question mark and an empty amount.
        if (dayNumber < dailyLoginCount + 7)
        {//icons from (day received) + 7
            imageForeground.sprite = RewardManager.GetSprite(SpriteSize.Small, rewardType, biggerReward);
            textRewardValue.text = reward.GetSingleRewardAsString(string.Empty);
        }
        else {
            imageForeground.sprite = RewardManager.GetSprite(SpriteSize.Small, "questionmark", "questionmark");
            textRewardValue.text = string.Empty;
        }

        // Set whenever a datasheet entry exists, even when the reward had more than one part and
        // only the error was logged.
        this.rewardExists = true;
    }


    public void PlayNewRewardEffects()
    {
        // This is true only when the day last passed to SetData equals the login count.
        if (isNewReceivedReward)
        {
            bounceEffect.Play(true);
        }
    }

    #endregion

}
