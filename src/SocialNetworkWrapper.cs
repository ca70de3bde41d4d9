/*
 * Logs the player in to and out of Facebook and reports the name and user id it knows; any other
 * network reports not logged in and an empty id and name, and its login fails at once. A login
 * sets isLoggingInToFacebook and requests the read permissions. On success it stores the access
 * token as the player's login token and grants the one-time connect reward if a RewardManager
 * exists. It then asks the Graph API for the name, and only after that answer clears the flag and
 * calls onDone. A logout clears the cached name and the login token.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Logs the player in to and out of the social networks and answers who the player is there. A
/// Facebook login also gives the game server's login token (the access token).
/// </summary>
public class SocialNetworkWrapper : Singleton<SocialNetworkWrapper>
{
    private static readonly List<string> ReadPermissions = new List<string>() { "public_profile", "user_friends" };

    /// <summary>
    /// Stays true from the login request until a failure or the answer to the name request, so
    /// IsLoggingInToNetwork also covers the name lookup.
    /// </summary>
    private bool isLoggingInToFacebook;
    /// <summary>
    /// Stays empty until a name request succeeds, and is reset on logout.
    /// </summary>
    private string facebookName = string.Empty;

    public bool IsLoggedInToNetwork(TSSocialNetwork network)
    {
        return network == TSSocialNetwork.Facebook && FB.IsLoggedIn;
    }

    public bool IsLoggingInToNetwork(TSSocialNetwork network)
    {
        return network == TSSocialNetwork.Facebook && isLoggingInToFacebook;
    }

    public string GetIdentifierFromNetwork(TSSocialNetwork network)
    {
        // The access token is read only after FB.IsLoggedIn has been checked by
        // IsLoggedInToNetwork.
        return IsLoggedInToNetwork(network) ? AccessToken.CurrentAccessToken.UserId : string.Empty;
    }

    public string GetNameFromNetwork(TSSocialNetwork network)
    {
        return IsLoggedInToNetwork(network) ? facebookName : string.Empty;
    }

    /// <summary>
    /// onDone gets whether the login worked and, when not, the error.
    /// </summary>
    public void LoginToNetwork(TSSocialNetwork network, Action<bool, string> onDone = null)
    {
        if (network != TSSocialNetwork.Facebook)
        {
            if (onDone != null)
            {
                onDone(false, "Unknown network " + network);
            }
            return;
        }

        isLoggingInToFacebook = true;
        FB.LogInWithReadPermissions(ReadPermissions, result =>
        {
            // A login fails on error text, on a cancel, or when the SDK is still not logged in
            // without an error. In that last case the error handed to onDone may be empty.
            if (!string.IsNullOrEmpty(result.Error) || result.Cancelled || !FB.IsLoggedIn)
            {
                isLoggingInToFacebook = false;
                Debug.Log("Facebook login failed: " + (result.Cancelled ? "cancelled" : result.Error));
                if (onDone != null)
                {
                    onDone(false, result.Cancelled ? "cancelled" : result.Error);
                }
                return;
            }

            // The token is set before the reward, so the save that RewardManager.Reward makes,
            // once it finds the reward row, also holds the new token.
            GameController.PlayerData.SetLoginToken(result.AccessToken.TokenString);
            if (!GameController.PlayerData.didGetFacebookConnectReward && SingleSceneSingleton<RewardManager>.Exists)
            {
                // The flag is set before granting, so later logins never grant again. Without a
                // RewardManager in the scene, the flag stays false and the reward waits for a
                // later login.
                GameController.PlayerData.didGetFacebookConnectReward = true;
                SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.FacebookConnect, identifier: "facebook_connect_reward");
            }
            // A failed name request still ends as a successful login; facebookName then keeps its
            // earlier value.
            FB.API("me?fields=name", HttpMethod.GET, graphResult =>
            {
                object name;
                if (string.IsNullOrEmpty(graphResult.Error) && graphResult.ResultDictionary.TryGetValue("name", out name))
                {
                    facebookName = name as string;
                }
                isLoggingInToFacebook = false;
                if (onDone != null)
                {
                    onDone(true, null);
                }
            });
        });
    }

    public void LogoutOfNetwork(TSSocialNetwork network)
    {
        if (network == TSSocialNetwork.Facebook && FB.IsLoggedIn)
        {
            FB.LogOut();
            facebookName = string.Empty;
            // Clearing the token to empty undoes the token that a login stored.
            GameController.PlayerData.SetLoginToken(string.Empty);
        }
    }

    public void LogoutOfAllNetworks()
    {
        LogoutOfNetwork(TSSocialNetwork.Facebook);
    }
}
