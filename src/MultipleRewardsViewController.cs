/*
 * Fills a fixed list of serialized reward panels from a list of rewards, one panel per reward in
 * order, and hides every panel left over. While shown it turns the pack highlight effect off, and
 * it turns it back on once the view has disappeared. Back and continue both pop this controller
 * only if it is still the top of its navigation stack.
 */
using System.Collections.Generic;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public class MultipleRewardsViewController : TSViewController
{
	[SerializeField]
	private List<RewardPanel> levelUpRewards = new List<RewardPanel>();

	protected PlayerData PlayerData
	{
		get { return GameController.PlayerData; }
	}

	protected ParsedDataSheet DataSheet
	{
		get { return GameController.DataSheet;}
	}

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		PackHighlightEffect.SetHighlightEffect(false);
	}

	public override void ViewDidDisappear(bool animated)
	{
		base.ViewDidDisappear(animated);

		PackHighlightEffect.SetHighlightEffect(true);
	}

	public void SetRewards(List<SingleReward> rewards)
	{
		int i = 0;

		// The loop stops at whichever list is shorter, so rewards beyond the panel count are not
		// shown.
		for (; i < rewards.Count && i < levelUpRewards.Count; i++)
		{
			RewardPanel panel = levelUpRewards[i];
			SingleReward reward = rewards[i];

			levelUpRewards[i].gameObject.SetActive(true);

			string rewardNameKey = reward.rewardValue;
			int rewardValue = 0;

			// The name key becomes the reward type for prize wheel, ticket refill or any value
			// that parses as an integer; for example type "coins" with value "50" looks up the
			// sprite by "coins", while a named item keeps its value as the key.
			if (reward.rewardType == "prizewheel" || reward.rewardType == "ticket_refill" || int.TryParse(reward.rewardValue, out rewardValue))
			{
				//these overrride the key with the reward type name
				rewardNameKey = reward.rewardType;
			}
			else if (reward.rewardType == "dailychallengeleague")
			{
				// A daily challenge league reward hides its panel but still uses that slot, so
				// with rewards [coins, league, X] the second panel stays hidden and X goes into
				// the third.
				levelUpRewards[i].gameObject.SetActive(false);
				continue;
			}

			Sprite rewardSmallSprite = RewardManager.GetSprite(SpriteSize.Small, reward.rewardType, rewardNameKey);
			panel.imageReward.sprite = rewardSmallSprite;

			// Only numeric amounts show value text, such as "50" for coins, because then the key
			// equals the type; prize wheel, ticket refill and named items get empty text.
			if (reward.rewardType != rewardNameKey || reward.rewardType == "prizewheel" || reward.rewardType == "ticket_refill")
			{
				panel.textRewardValue.text = string.Empty;
			}
			else
			{
				panel.textRewardValue.text = reward.rewardValue;
			}
		}

		// i carries on from the first loop, so with 2 rewards and 4 panels, panels 2 and 3 are
		// hidden.
		for (; i < levelUpRewards.Count; i++)
		{
			levelUpRewards[i].gameObject.SetActive(false);
		}
	}

	public override void Back()
	{
		OnContinueClick();
	}

	public void OnContinueClick()
	{
		// Keeps a late Back or continue from popping some other controller once this one is no
		// longer on top.
		if (NavigationController != null && NavigationController.LocalTopViewController == this)
		{
			NavigationController.PopViewController(true);
		}
	}

	[System.Serializable]
	private class RewardPanel
	{
		public GameObject gameObject;
		public Text textRewardValue;
		public Image imageReward;
	}
}
