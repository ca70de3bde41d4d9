/*
 * Schedules local push notifications that promise a free ride reward, and grants that reward once
 * the scheduled time has passed. Start waits until game data, the tutorial and the RewardManager
 * are ready, then loads or creates the saved dates, grants any reward that is due, and cancels
 * pending notifications. When the app loses focus, OnApplicationFocus schedules a fresh
 * notification series and stores the ride and trigger time. When focus returns, it checks again
 * whether the reward is due. The in-memory DateTime and TimeSpan fields mirror the persisted
 * dateData as tick counts, and SaveDateData copies them back.
 */
using System;
using System.Collections;
using UnityEngine;

public class NotificationsRewardHandler : Singleton<NotificationsRewardHandler>
{
	private NotificationRewardDateData dateData;

	private const int C_NOTIFICATION_ID_ONE_HOUR = 4;

	private const int C_NOTIFICATION_ID_ONE_DAY = 5;

	private const int C_NOTIFICATION_ID_DAY_TWO = 6;

	private const int C_NOTIFICATION_ID_DAY_THREE = 7;

	private const int C_NOTIFICATION_ID_DAY_FOUR = 8;

	private const int C_NOTIFICATION_ID_DAY_FIVE = 9;

	private const int C_NOTIFICATION_ID_DAY_SIX = 10;

	private const int C_NOTIFICATION_ID_DAY_SEVEN = 11;

	private const int deltaTimeCheckInSeconds = 20;

	/// <summary>
	/// Set only when Start finds the tutorial not yet played, meaning this run is the player's
	/// first.
	/// </summary>
	private bool firstStartup;

	private DateTime firstStartupDate = default(DateTime);

	private DateTime notificationTriggerDate = default(DateTime);

	private TimeSpan triggerDeltaDate = default(TimeSpan);

	private bool DateDataAvailable
	{
		get
		{
			return !(dateData == null);
		}
	}

	private bool Have3DaysPassed
	{
		get
		{
			if (!DateDataAvailable)
			{
				return false;
			}
			return NumberOfDaysSinceFirstStartup() > 2.0;
		}
	}

	private RewardManager RewardManager
	{
		get
		{
			return SingleSceneSingleton<RewardManager>.Instance;
		}
	}

	private LocalNotifications LocalNotifications
	{
		get
		{
			return Singleton<LocalNotifications>.Instance;
		}
	}

	private PlayerData PlayerData
	{
		get
		{
			return GameController.PlayerData;
		}
	}

	private ParsedDataSheet DataSheet
	{
		get
		{
			return GameController.DataSheet;
		}
	}

	/// <summary>
	/// Several stages of waiting come before the date data is touched. A VIP subscriber leaves
	/// before any data is loaded, so DateDataAvailable stays false and OnApplicationFocus does
	/// nothing for them.
	/// </summary>
	public IEnumerator Start()
	{
		while (DataSheet == null || PlayerData == null || LocalNotifications == null)
		{
			yield return null;
		}
		if (!PlayerData.didPlayTutorial)
		{
			firstStartup = true;
		}
		while (!PlayerData.didPlayTutorial)
		{
			yield return null;
		}
		while (!SingleSceneSingleton<RewardManager>.Exists)
		{
			yield return null;
		}
		// On a first run, waits until a scene load is under way before continuing.
		while (firstStartup && !LoadSceneLoader.IsLoading)
		{
			yield return null;
		}
		if (PlayerData.HasVIPSubscription)
		{
			yield break;
		}
		LoadDateData();
		CheckNeedToRewardGift();
		CancelPushNotificationsAndResetTriggerDate();
	}

	/// <summary>
	/// Leaving the app schedules the notifications, while returning only checks for a due reward.
	/// The focus-loss branch also requires a RewardManager because scheduling needs it to pick the
	/// ride.
	/// </summary>
	private void OnApplicationFocus(bool hasFocus)
	{
		if (DateDataAvailable && !PlayerData.HasVIPSubscription)
		{
			if (!hasFocus)
			{
				if (SingleSceneSingleton<RewardManager>.Exists)
				{
					CheckNeedToRewardGift();
					SetupPushNotificationsAndTriggerDate();
				}
			}
			else
			{
				CheckNeedToRewardGift();
			}
		}
	}

	private void LoadDateData()
	{
		if (GameController.debugMessagesActive)
		{
			Debug.LogFormat("Notification reward date data exists ? {0}", NotificationRewardDataLoader.NotificationRewardDateDataExists());
		}
		// If loading throws, the exception is logged and the default dates remain. dateData may or
		// may not have been assigned by then.
		if (NotificationRewardDataLoader.NotificationRewardDateDataExists())
		{
			try
			{
				dateData = NotificationRewardDataLoader.LoadData();
				if (GameController.debugMessagesActive)
				{
					Debug.LogFormat("firstStartupDate ? {0}", dateData.firstStartupDate);
					Debug.LogFormat("notificationTriggerDate ? {0}", dateData.notificationTriggerDate);
					Debug.LogFormat("triggerDeltaDate ? {0}", dateData.triggerDeltaDate);
				}
				firstStartupDate = new DateTime(dateData.firstStartupDate);
				notificationTriggerDate = new DateTime(dateData.notificationTriggerDate);
				triggerDeltaDate = new TimeSpan(dateData.triggerDeltaDate);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
			return;
		}
		if (GameController.debugMessagesActive)
		{
			Debug.Log("Resetting notification day!");
		}
		firstStartupDate = DateTime.Now;
		// For a player who finished the tutorial in an earlier run but has no saved dates, the
		// start date is moved five days back.
		if (!firstStartup)
		{
			firstStartupDate = firstStartupDate.AddDays(-5.0);
		}
		notificationTriggerDate = default(DateTime);
		// A new record gets no pending trigger and a one-day delay before the first reward
		// notification.
		triggerDeltaDate = new TimeSpan(1, 0, 0, 0);
		SaveDateData();
	}

	private void SaveDateData()
	{
		if (dateData == null)
		{
			dateData = new NotificationRewardDateData();
		}
		dateData.firstStartupDate = firstStartupDate.Ticks;
		dateData.notificationTriggerDate = notificationTriggerDate.Ticks;
		dateData.triggerDeltaDate = triggerDeltaDate.Ticks;
		try
		{
			NotificationRewardDataLoader.SaveData(dateData);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}

	/// <summary>
	/// Grants the stored ride once the trigger time is within 20 seconds of now. For example, with
	/// a trigger of 12:00:00, the check succeeds from 11:59:40 on. A default trigger means nothing
	/// is pending. Only the in-memory trigger is cleared after granting, and it is not saved here.
	/// </summary>
	private void CheckNeedToRewardGift()
	{
		if (DateDataAvailable)
		{
			if (notificationTriggerDate == default(DateTime))
			{
				if (GameController.debugMessagesActive)
				{
					Debug.Log("Notificationtrigger date is the same as a newly instantiated object!");
				}
				return;
			}
			TimeSpan t = new TimeSpan(0, 0, 20);
			DateTime t2 = notificationTriggerDate.Subtract(t);
			if (t2 <= DateTime.Now)
			{
				if (GameController.debugMessagesActive)
				{
					Debug.LogFormat("dateData.rewardRideIdentifier = {0}", dateData.rewardRideIdentifier);
				}
				if (!string.IsNullOrEmpty(dateData.rewardRideIdentifier))
				{
					RewardManager.RewardPushNotification(dateData.rewardRideIdentifier);
					notificationTriggerDate = default(DateTime);
				}
			}
		}
	}

	private void CancelPushNotificationsAndResetTriggerDate()
	{
		notificationTriggerDate = default(DateTime);
		if (dateData != null)
		{
			dateData.rewardRideIdentifier = null;
		}
		SaveDateData();
		// Cancels every notification id from 4 through 11, the same values as the
		// C_NOTIFICATION_ID constants.
		CancelScheduledNotifications();
	}

	private void CancelScheduledNotifications()
	{
		LocalNotifications.CancelScheduledNotification(4);
		LocalNotifications.CancelScheduledNotification(5);
		LocalNotifications.CancelScheduledNotification(6);
		LocalNotifications.CancelScheduledNotification(7);
		LocalNotifications.CancelScheduledNotification(8);
		LocalNotifications.CancelScheduledNotification(9);
		LocalNotifications.CancelScheduledNotification(10);
		LocalNotifications.CancelScheduledNotification(11);
	}

	private void SetupPushNotificationsAndTriggerDate()
	{
		if (DateDataAvailable && SingleSceneSingleton<RewardManager>.Exists)
		{
			DataRide nextAvailableFreeRideReward = RewardManager.GetNextAvailableFreeRideReward();
			if (nextAvailableFreeRideReward != null)
			{
				dateData.rewardRideIdentifier = nextAvailableFreeRideReward.identifier;
				// The trigger date and notification 5 share triggerDeltaDate, so a reward due on
				// return matches the first notification.
				notificationTriggerDate = DateTime.Now + triggerDeltaDate;
				string translation = TSLocalization.GetTranslation("notification_message", false);
				string translation2 = TSLocalization.GetTranslation("free_ride_title_txt", false);
				SaveDateData();
				CancelScheduledNotifications();
				// Only the first notification follows triggerDeltaDate. Ids 6 to 11 fire at a
				// fixed 2 to 7 days, whatever the delta is.
				LocalNotifications.ScheduleNotification(5, translation2, translation, (int)triggerDeltaDate.TotalSeconds);
				LocalNotifications.ScheduleNotification(6, translation2, translation, (int)new TimeSpan(2, 0, 0, 0).TotalSeconds);
				LocalNotifications.ScheduleNotification(7, translation2, translation, (int)new TimeSpan(3, 0, 0, 0).TotalSeconds);
				LocalNotifications.ScheduleNotification(8, translation2, translation, (int)new TimeSpan(4, 0, 0, 0).TotalSeconds);
				LocalNotifications.ScheduleNotification(9, translation2, translation, (int)new TimeSpan(5, 0, 0, 0).TotalSeconds);
				LocalNotifications.ScheduleNotification(10, translation2, translation, (int)new TimeSpan(6, 0, 0, 0).TotalSeconds);
				LocalNotifications.ScheduleNotification(11, translation2, translation, (int)new TimeSpan(7, 0, 0, 0).TotalSeconds);
			}
		}
	}

	/// <summary>
	/// Sets the delay used by the next scheduling and saves it immediately. A value of 30 makes
	/// notification 5 fire after 30 seconds.
	/// </summary>
	public void SetDeltaTrigger(int seconds)
	{
		triggerDeltaDate = new TimeSpan(0, 0, 0, seconds);
		SaveDateData();
	}

	public void ResetFirstStartupDate()
	{
		firstStartupDate = DateTime.Now;
	}

	/// <summary>
	/// Counts day boundaries crossed, not elapsed 24-hour spans, because both values are truncated
	/// to whole days since DateTime.MinValue first. From 23:00 to 01:00 the next day gives 1, even
	/// though two hours passed.
	/// </summary>
	private double NumberOfDaysSinceFirstStartup()
	{
		int days = new TimeSpan(DateTime.Now.Ticks).Days;
		int days2 = new TimeSpan(firstStartupDate.Ticks).Days;
		return days - days2;
	}
}
