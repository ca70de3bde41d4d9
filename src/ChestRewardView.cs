/*
 * Fills a fixed set of reward panels from a list of rewards, and plays or resets the effect groups
 * that animate them. SetRewards pairs rewards with panels by index, shows one panel per reward and
 * hides the panels left over. Any reward past the last panel is not shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TSGUI;

public class ChestRewardView : MonoBehaviour
{
    [SerializeField]
    private List<TSEffectsGroup> openChestRewardEffects;

    [System.Serializable]
    private class RewardPanel
    {
        public GameObject gameObject;
        public Text textRewardValue;
        public Image imageReward;
    }

    [SerializeField]
    private List<RewardPanel> chestRewards = new List<RewardPanel>();

    #region Methods

    public void SetRewards(List<SingleReward> rewards)
    {
        int i = 0;
        for (; i < rewards.Count && i < chestRewards.Count; i++)
        {
            RewardPanel panel = chestRewards[i];
            SingleReward reward = rewards[i];

            chestRewards[i].gameObject.SetActive(true);

            // The sprite key is normally the reward value. For prize wheels, ticket refills and
            // any numeric value (an amount), the reward type is used instead, so a gold reward of
            // "50" looks up the gold sprite.
            string rewardKey = reward.rewardValue;

            int rewardValue = 0;
            bool isNumeric = int.TryParse(reward.rewardValue, out rewardValue);

            if (reward.rewardType == "prizewheel" || reward.rewardType == "ticket_refill" || isNumeric)
            {
                rewardKey = reward.rewardType;
            }

            Sprite spriteReward = RewardManager.GetSprite(SpriteSize.Small, reward.rewardType, rewardKey);

            panel.imageReward.sprite = spriteReward;

            // Only numeric amounts are printed, except for prize wheels, whose number is left
            // blank.
            if (!isNumeric || reward.rewardType == "prizewheel")
            {
                panel.textRewardValue.text = string.Empty;
            }
            else
            {
                panel.textRewardValue.text = rewardValue.ToString();
            }
        }

        for (; i < chestRewards.Count; i++)
        {
            chestRewards[i].gameObject.SetActive(false);
        }
    }

    public void ResetAnimation()
    {
        for (int i = 0; i < openChestRewardEffects.Count; i++)
        {
            openChestRewardEffects[i].ResetTweensManual();
        }
    }

    public void PlayAnimation()
    {
        for (int i = 0; i < openChestRewardEffects.Count; i++)
        {
            openChestRewardEffects[i].Play(true);
        }
    }

    #endregion
}
