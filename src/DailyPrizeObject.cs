using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the three prize headers of the daily challenge screens: the icon and amount of the
/// first single reward of a rank's prize.
/// </summary>
public class DailyPrizeObject : MonoBehaviour
{
    [SerializeField] private Image imagePrize;
    [SerializeField] private Text textPrizeValue;

    public void SetHeaderPrize(DataReward reward)
    {
        List<SingleReward> rewards = reward != null ? reward.CreateRewardCollection() : null;
        bool hasReward = rewards != null && rewards.Count > 0;
        gameObject.SetActive(hasReward);
        if (!hasReward)
        {
            return;
        }

        SingleReward first = rewards[0];
        if (imagePrize != null)
        {
            imagePrize.sprite = TRResources.Load<Sprite>(DataReward.GetRewardIconPathByType(SpriteSize.Small, first.rewardType, first.rewardValue));
        }

        if (textPrizeValue != null)
        {
            // Amounts are shown as numbers; a named prize (a ride, a character) shows only its icon.
            int amount;
            textPrizeValue.text = int.TryParse(first.rewardValue, out amount) ? amount.ToString() : string.Empty;
        }
    }
}
