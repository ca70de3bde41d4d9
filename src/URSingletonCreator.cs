/*
 * Starts the game's services in a fixed order from a coroutine: localization first, then the
 * Daltavik SDK with an optional wait for a privacy-policy answer, then the remaining singletons
 * one per frame. The privacy callback and the coroutine share only the hasClickedPrivacyPolicy
 * flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class URSingletonCreator : MonoBehaviour
{
    [SerializeField]
    private DaltavikGames.Unity.Daltavik DaltavikSDK;
    /// <summary>
    /// Set by OnUpdatedPrivacyPolicyStatus; the Start loop polls it every frame.
    /// </summary>
    private bool hasClickedPrivacyPolicy;

    // Use this for initialization.
    IEnumerator Start()
    {
        yield return CoroutineUtil.WaitForSeconds(0.1f);

        Singleton<TSLocalization>.Init();
        while(Singleton<TSLocalization>.Instance.isInitialized == false)
        {
            yield return null;
        }

        yield return null;

        DaltavikSDK.Initialize();
        
        if (DaltavikGames.Unity.Daltavik.CheckPrivacyPolicy)
        {
            DaltavikGames.Unity.Daltavik.Instance.OnPrivacyPolicyStatus += OnUpdatedPrivacyPolicyStatus;
        }

        yield return CoroutineUtil.WaitForSeconds(0.05f);
        // CheckPrivacyPolicy is re-read each frame, so the wait also ends if it turns false before
        // the callback fires.
        while(hasClickedPrivacyPolicy == false && DaltavikGames.Unity.Daltavik.CheckPrivacyPolicy)
        {
            yield return null;
        }

        Singleton<SocialAchievements>.Init();
        yield return null;

        Singleton<SocialLeaderboards>.Init();
        yield return null;

        Singleton<LeaderboardController>.Init();
        yield return null;

        Singleton<LocalNotifications>.Init();
        yield return null;

        Singleton<TutorialManager>.Init();
        yield return null;

        Singleton<NotificationsRewardHandler>.Init();
        yield return null;

        Singleton<SpilPushNotifications>.Init();
        yield return null;

        Singleton<GameController>.Init();
        yield return null;

        // UnityIAP and InputController start only after GameController has both its data sheet and
        // its player data.
        while(GameController.DataSheet == null || GameController.PlayerData == null)
        {
            yield return null;
        }

        Singleton<UnityIAP>.Init();
        yield return null;

        Singleton<InputController>.Init();
        yield return null;

        SplashScreenShower.IsWaitingToLoadNewScene = false;
    }

    private void OnUpdatedPrivacyPolicyStatus(bool accepted)
    {
        if (GameController.debugMessagesActive)
        {
            Debug.Log("Has accepted privacy policy : " + accepted);
        }

        // Set whether the policy was accepted or declined, so either answer releases the wait in
        // Start.
        hasClickedPrivacyPolicy = true;
    }
}
