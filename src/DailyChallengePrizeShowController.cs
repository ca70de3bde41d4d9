/*
 * Shows the first-place prize for the player's highest unlocked daily challenge league, as either
 * a character image or a ride image. UpdateImages runs on every enable and on each player level
 * update between Start and OnDestroy. It reads the rank-1 reward for that league and returns early
 * when the reward's other-prize identifier equals the one shown last. Otherwise it hides both
 * images, then turns on the one whose identifier type and datasheet entry match. It logs an error
 * when the character or ride identifier has no datasheet entry.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengePrizeShowController : MonoBehaviour
{
	public Image characterImage;
	public Image rideImage;

	/// <summary>
	/// Holds the other-prize identifier from the last UpdateImages that found a reward; it is
	/// compared on the next call.
	/// </summary>
	string lastSetReward;

    ParsedDataSheet DataSheet {
		get { return GameController.DataSheet; }
	}

	PlayerData PlayerData {
		get { return GameController.PlayerData; }
	}

	void Start() { 
		PlayerExperienceModel.onUserLevelDataUpdated += OnPlayerLevelUpdate;
	}

	void OnPlayerLevelUpdate(int maxTickets, int playerLevel, float nextLevelProgress) { 
		UpdateImages();
	}

	void OnDestroy()
    {
        PlayerExperienceModel.onUserLevelDataUpdated -= OnPlayerLevelUpdate;
    }

	void OnEnable() { 
		UpdateImages();
	}

	void UpdateImages() {
		DailyChallengeLeague league = DataSheet.DailyChallengeLeagues.GetHighestUnlockedLeague();

		DataReward reward = DataSheet.DailyChallengeRewards.GetRewardByRankAndLeague(1, league);

		//This works under the assumption that the prize in the daily challenge will only change when the player manually changes his league in the dailyc hallenge menu, which calls UpdateImages manually anyway
		if(reward != null && (ObscuredString)lastSetReward == reward.otherPrizes) { 
			return;
		}

		// Both images are hidden first. A prize that is neither a character nor a ride, or whose
		// entry is missing, therefore leaves nothing visible.
		rideImage.gameObject.SetActive(false);
		characterImage.gameObject.SetActive(false);

		// A missing reward leaves lastSetReward unchanged, so the next call does the full update
		// again.
		if (reward == null) { return; }

		bool hasPrize = reward.HasOtherPrize();

		Sprite sprite = null;

		if (hasPrize)
		{
			string otherPrize = reward.otherPrizes;
			if (IdentifierUtil.IsCharacterId(otherPrize))
			{
				DataCharacter data = DataSheet.Characters.GetCharacterByIdentifier(otherPrize);
				if (data != null)
				{
					string path = data.GetSmallImagePath();
					// An empty path gives a null sprite, but the image is still switched on.
					sprite = string.IsNullOrEmpty(path) ? null : TRResources.Load<Sprite>(path);
					characterImage.sprite = sprite;
					characterImage.gameObject.SetActive(true);
				}
				else
				{
					Debug.LogErrorFormat("Invalid character daily challenge reward id [{0}]", otherPrize);
				}
			}

			else if (IdentifierUtil.IsRideId(otherPrize))
			{
				DataRide data = DataSheet.Rides.GetRideByIdentifier(otherPrize);
				if (data != null)
				{
					string path = data.GetSmallImagePath();
					sprite = string.IsNullOrEmpty(path) ? null : TRResources.Load<Sprite>(path);
					rideImage.sprite = sprite;
					rideImage.gameObject.SetActive(true);
				}
				else
				{
					Debug.LogErrorFormat("Invalid ride daily challenge reward id [{0}]", otherPrize);
				}
			}
		}
		// Recorded even when no image was shown, so the same prize is not processed again until it
		// changes.
		lastSetReward = reward.otherPrizes;
	}
}
