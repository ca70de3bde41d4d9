using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A player met online (a match opponent, a daily challenge rival, or oneself), with the picture
/// of their Facebook profile once it is loaded.
/// </summary>
[Serializable]
public class OnlinePlayer
{
	public const string ProfilePictureHost = "https://graph.example/";

	public string PlayerId;
	public string PlayerName;
	public string FacebookId;
	public string CharId;
	public string RideId;
	public float Distance;

	public Texture2D ProfilePicture { get; private set; }

	/// <summary>
	/// Loads the Facebook profile picture; ProfilePicture stays as it was until it arrives.
	/// </summary>
	public void ReloadFacebookData()
	{
		if (string.IsNullOrEmpty(FacebookId))
		{
			return;
		}
		Singleton<T6GlobalCoroutines>.Instance.Add(LoadProfilePictureRoutine(FacebookId));
	}

	private IEnumerator LoadProfilePictureRoutine(string facebookId)
	{
		WWW www = new WWW(ProfilePictureHost + facebookId + "/picture");
		yield return www;
		if (www.texture != null && facebookId == FacebookId)
		{
			ProfilePicture = www.texture;
		}
	}
}
