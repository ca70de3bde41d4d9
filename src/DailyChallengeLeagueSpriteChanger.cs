/*
 * Shows a league sprite in an image. When the player has a VIP subscription and a VIP sprite is
 * assigned, it shows that sprite. Otherwise it shows the sprite paired with the highest unlocked
 * league. The image refreshes on Start and on each player level update between Start and
 * OnDestroy. It also refreshes on enable when the league last shown differs from the controller's
 * current league.
 */
using System.Collections.Generic;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeLeagueSpriteChanger : MonoBehaviour
{

	[SerializeField]
	Image image;
	[SerializeField]
	Sprite VIPSprite;

	DailyChallengeLeague lastSetLeague;

	[SerializeField]
	List<DailyChallengeSpritePair> dailyChallengeLeagueSprites = new List<DailyChallengeSpritePair>();

	ParsedDataSheet DataSheet {
		get { return GameController.DataSheet; }
	}

	PlayerData PlayerData {
		get { return GameController.PlayerData; }
	}



    void Start()
    {
        PlayerExperienceModel.onUserLevelDataUpdated += OnPlayerLevelUpdate;

		UpdateImage();
    }

    void OnEnable() {
		//this handles (for instance) if the player has VIP & the other removed it
		if(lastSetLeague != Singleton<DailyChallengeController>.Instance.League) {
			UpdateImage();
		}
	}

	/// <summary>
	/// The level values are ignored, because UpdateImage reads everything it needs from the player
	/// data.
	/// </summary>
	void OnPlayerLevelUpdate(int notused, int notused2, float notused3) {
		UpdateImage();
    }

	void OnDestroy()
	{
        PlayerExperienceModel.onUserLevelDataUpdated -= OnPlayerLevelUpdate;
    }

	void UpdateImage() {
		if(PlayerData.HasVIPSubscription && VIPSprite != null) {
			image.sprite = VIPSprite;
			// Records Diamond so that OnEnable compares the VIP state against that league.
			lastSetLeague = DailyChallengeLeague.Diamond;
			return;
		}

		DailyChallengeLeague league = DataSheet.DailyChallengeLeagues.GetHighestUnlockedLeague();
		for(int k=0; k< dailyChallengeLeagueSprites.Count; k++) {
			DailyChallengeSpritePair spritePair = dailyChallengeLeagueSprites[k];
			if(spritePair == null) {
				continue;
			}
			// The first matching pair wins. If no pair matches, the previous sprite stays, but
			// lastSetLeague is still updated.
			if(spritePair.League == league) { 
				image.sprite = spritePair.sprite;
				break;
			}
		}
		lastSetLeague = league;
	}
}

[System.Serializable]
public class DailyChallengeSpritePair { 
	public DailyChallengeLeague League;
	public Sprite sprite;
}
