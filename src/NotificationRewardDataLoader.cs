/*
 * Loads and saves a single NotificationRewardDateData record as JSON through IOUtil, using a fixed
 * folder and file name. Null data, a null parse result and a failed save are all turned into
 * exceptions that reach the caller.
 */
using UnityEngine;
using System;
using System.Security;
using Newtonsoft.Json;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

[System.Serializable]
public class NotificationRewardDateData
{
	public long firstStartupDate;
	public long notificationTriggerDate;
	public long triggerDeltaDate;
	public long triggerDeltaDateHour;
    public string rewardRideIdentifier;
}

public class NotificationRewardDataLoader 
{
    private const string folderPath = "NotificationData/";
    public const string filePath = "NotificationData.json";

	/// <summary>
	/// Throws when the JSON parses to null; callers can check NotificationRewardDateDataExists
	/// first. Any IOUtil or parse exception is rethrown.
	/// </summary>
	public static NotificationRewardDateData LoadData()
	{
		try
		{
			string json = IOUtil.LoadText(filePath, folderPath);

			NotificationRewardDateData loadedData = JsonUtility.FromJson<NotificationRewardDateData>(json);

			if (loadedData == null)
			{
				throw new Exception("The NotificationRewardData was null in the load procces");
			}

			if (GameController.debugMessagesActive)
			{
				Debug.LogFormat("Loaded json {0}", json);
			}

			return loadedData;
		}
		catch (Exception e)
		{
			throw e;
		}
	}

	public static void SaveData(NotificationRewardDateData data)
	{
		try
		{
			if (data == null)
			{
				throw new Exception("The NotificationRewardData was null in the save procces.");
			}

			string json = JsonUtility.ToJson(data);

			if (GameController.debugMessagesActive)
			{
				Debug.LogFormat("Saving json {0}", json);
			}

			// SaveText signals failure by returning false, which is turned into an exception here.
			if (!IOUtil.SaveText(json, filePath, folderPath))
			{
				throw new Exception("The NotificationRewardData could not be saved.");
			}
		}
		catch (Exception e)
		{
			throw e;
		}
	}

	public static bool NotificationRewardDateDataExists()
	{
		return IOUtil.FileExists(filePath, folderPath);
	}
}
