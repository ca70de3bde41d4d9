using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Signs the player in to the platform's social service (achievements). Once the player turned the
/// sign-in down it is only asked again when forced, e.g. from the achievements button.
/// </summary>
public class SocialAuth : Singleton<SocialAuth>
{
    private const string DeclinedKey = "social_auth_declined";

    /// <summary>
    /// Runs until the answer is known and hands it to onDone; yield the result to wait for it.
    /// </summary>
    public Coroutine Authenticate(bool force, Action<bool> onDone)
    {
        return StartCoroutine(AuthenticateRoutine(force, onDone));
    }

    private IEnumerator AuthenticateRoutine(bool force, Action<bool> onDone)
    {
        bool success = Social.localUser.authenticated;
        if (!success && (force || PlayerPrefs.GetInt(DeclinedKey, 0) == 0))
        {
            bool answered = false;
            Social.localUser.Authenticate(result =>
            {
                success = result;
                answered = true;
            });
            while (!answered)
            {
                yield return null;
            }
            PlayerPrefs.SetInt(DeclinedKey, success ? 0 : 1);
        }

        if (onDone != null)
        {
            onDone(success);
        }
    }
}
