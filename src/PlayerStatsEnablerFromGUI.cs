/*
 * Unless arriving via a scene load or in LaunchScene, enables the daily login and the player stats
 * transition.
 */
using UnityEngine;

public class PlayerStatsEnablerFromGUI : MonoBehaviour 
{
	#region Private Functions
	void Start () 
	{
		if(!LoadSceneLoader.IsLoadingFromOtherScene && !TSSceneManager.IsActiveScene("LaunchScene"))
		{
			MainMenuViewController.CanShowDailyLogin = true;
			PlayerStatsViewController.CanPlayTransition = true;
		}
	}
	#endregion // Private Functions
}
