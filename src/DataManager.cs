/*
 * Loads, saves and syncs two static data sets: the parsed data sheet and the player data. The
 * local sheet load compares the version saved on disk with the version bundled in Resources and
 * uses the newer one. If neither loads, it parses the bundled initial sheet and saves the result.
 * The player data load reads its JSON straight away, but applies defaults in a coroutine that
 * waits until DataSheet is set, so both loads can be started together. Each online request keeps
 * its callback in a field, polls a WebRequest once per frame, then invokes and clears the
 * callback. On regaining focus, all coroutines are stopped and any request whose callback is still
 * set is started again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Networking;

public class DataManager : Singleton<DataManager>
{
	public const string parsedDataSheetFileName = "datasheet_parsed";
	public const string parsedDataSheetSubPath = "data/";
	public const string playerDataLocalFileName = "PlayerData";
	public const string playerDataLocalSubPath = "Player";

	/// <summary>
	/// Stays null until a local load, a bundled parse or a download succeeds. LoadPlayerDataRoutine
	/// blocks until it is set.
	/// </summary>
	public static ParsedDataSheet DataSheet { get; private set; }

	public static PlayerData PlayerData { get; private set; }

	/// <summary>
	/// A non-null callback means a local sheet load is in flight. LoadLocalDataSheet rejects new
	/// calls while it is set, and OnApplicationFocus uses it to restart the load.
	/// </summary>
	private Action<bool> loadLocalDataSheetCallback = null;
	Coroutine loadLocalDataSheetRoutine = null;

	private Action<bool> loadLocalPlayerDataCallback = null;
	Coroutine loadLocalPlayerDataRoutine = null;

	/// <summary>
	/// Hold the time of the last online version checks. Until one runs they are DateTime.MinValue,
	/// so the first "more than an hour ago" test always passes.
	/// </summary>
	private DateTime latestDataSheetVersionCheck;
	private DateTime latestCampaignLevelsVersionCheck;

	/// <summary>
	/// A second call while a load is pending logs an error and returns null without invoking the
	/// new callback.
	/// </summary>
	public Coroutine LoadLocalDataSheet(Action<bool> callback)
	{
		if (loadLocalDataSheetCallback != null)
		{
			Debug.LogError("Already loading local data sheet!");
			return null;
		}

		loadLocalDataSheetCallback = callback;
		loadLocalDataSheetRoutine = StartCoroutine(LoadLocalDataSheetRoutine());
		return loadLocalDataSheetRoutine;
	}

	/// <summary>
	/// Unlike the sheet load, a rejected second call reports false to its own callback, and the
	/// first load keeps running.
	/// </summary>
	public Coroutine LoadLocalPlayerData(Action<bool> callback)
	{
		if (loadLocalPlayerDataCallback != null)
		{
			Debug.LogError("Already loading local player data!");
			callback.Invoke(false);
			return null;
		}

		loadLocalPlayerDataCallback = callback;

		string savedPlayerDataJSON = IOUtil.LoadText(playerDataLocalFileName, playerDataLocalSubPath);

		// Stays null when the file is empty or the JSON throws, which LoadPlayerDataRoutine treats
		// as a brand new player.
		PlayerData tempPlayerData = null;
		try
		{
			if (!string.IsNullOrEmpty(savedPlayerDataJSON))
			{
				tempPlayerData = JsonUtility.FromJson<PlayerData>(savedPlayerDataJSON);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		loadLocalPlayerDataRoutine = StartCoroutine(LoadPlayerDataRoutine(tempPlayerData));
		return loadLocalPlayerDataRoutine;
	}

	/// <summary>
	/// Also run with merged data from the download path. It invokes the local-load callback only if
	/// one is still pending.
	/// </summary>
	private IEnumerator LoadPlayerDataRoutine(PlayerData pData)
	{
		bool isNewPlayerData = false;

		PlayerData = pData;

		// A new player gets the tutorial flags set. While ShouldPlayTutorial is true,
		// SavePlayerDataLocally refuses to write, so a fresh profile is not saved until the
		// tutorial state changes.
		if (PlayerData == null)
		{
			PlayerData = new PlayerData();

			TutorialManager.ShouldPlayTutorial = true;
			TutorialManager.TutorialState = -1;

			isNewPlayerData = true;
		}

		// Defaults below come from the sheet. If DataSheet is never set, this routine never
		// finishes and its callback never fires.
		while (DataSheet == null)
		{
			yield return null;
		}

		yield return null;

		if (isNewPlayerData)
		{
			// New player, set currencies to defaults
			// Use the actual DataSheet Value for tickets, as it can be changed remotely
			PlayerData.Currencies.currencyData.ticketAmount = PlayerData.Experience.PlayerMaxTickets;
			PlayerData.Currencies.RaiseUpdateCurrencyEventManually();
		}

		// Assign default unlocks
		List<DataCharacter> defaultUnlockedCharacters = DataSheet.Characters.GetUnlockedByDefault();
		for (int i = 0; i < defaultUnlockedCharacters.Count; i++)
		{
			PlayerData.CharacterUnlocks.UnlockCharacter(defaultUnlockedCharacters[i].identifier, SpilWalletUtil.Reason_ItemBought, "Default Unlock");
		}

		List<DataRide> defaultUnlockedRides = DataSheet.Rides.GetUnlockedByDefault();
		for (int i = 0; i < defaultUnlockedRides.Count; i++)
		{
			PlayerData.RideUnlocks.UnlockRide(defaultUnlockedRides[i].identifier, SpilWalletUtil.Reason_ItemBought, "Default Unlock");
		}

		// A single wallet event is sent after all default unlocks.
		SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_ItemBought);

		if (PlayerData.CharacterSkinSelections.mainSelectedSkin == null)
		{
			// This should only happen when a player has data from an old version
			PlayerData.CharacterSkinSelections.mainSelectedSkin = new PlayerSkinSelection();
		}

		// With no selected skin, the first character in the sheet is selected. The same is done
		// for rides below.
		if (string.IsNullOrEmpty(PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier))
		{
			PlayerData.CharacterSkinSelections.SelectSkin(DataSheet.Characters.First.identifier);
		}

		if (PlayerData.RideSkinSelections.mainSelectedSkin == null)
		{
			// This should only happen when a player has data from an old version
			PlayerData.RideSkinSelections.mainSelectedSkin = new PlayerSkinSelection();
		}

		if (string.IsNullOrEmpty(PlayerData.RideSkinSelections.mainSelectedSkin.identifier))
		{
			PlayerData.RideSkinSelections.SelectSkin(DataSheet.Rides.First.identifier);
		}

		yield return null;
		
		// Runs only for loaded saves. purchasedAnyIAP becomes true only when the achievement query
		// reports success.
		if (!isNewPlayerData)
		{
			if (!PlayerData.purchasedAnyIAP)
			{
				AchievementUtil.DidCompleteAchievement(AchievementIdentifier.BuyGoods, false, (success) =>
				{
					if (success)
					{
						PlayerData.purchasedAnyIAP = true;
					}
				});
			}
			// A top-level selected powerup identifier, when present, is copied into the Powerups
			// section.
			if (!string.IsNullOrEmpty(PlayerData.selectedPowerupIdentifier))
			{
				PlayerData.Powerups.selectedPowerupIdentifier = PlayerData.selectedPowerupIdentifier;
			}
		}

		// Clearing the field lets a later LoadLocalPlayerData pass its guard.
		if (loadLocalPlayerDataCallback != null)
		{
			loadLocalPlayerDataCallback.Invoke(true);
			loadLocalPlayerDataCallback = null;
		}
	}

	/// <summary>
	/// Starts a fresh profile and marks the tutorial as played. The save is still subject to the
	/// tutorial gate in SavePlayerDataLocally.
	/// </summary>
	public void ResetAndSavePlayerDataLocally()
	{
		PlayerData = new PlayerData();
		Singleton<SocialNetworkWrapper>.Instance.LogoutOfAllNetworks();

		PlayerData.didPlayTutorial = true;

		SavePlayerDataLocally();
	}

	/// <summary>
	/// Picks the newest local sheet. SaveParsedDataSheetLocally writes the version as a plain
	/// integer, so "12" parses straight to 12; any other text is read as SavedDataSheetVersion
	/// JSON. If the bundled version is 15 and the saved one is 12, the bundled sheet is parsed and
	/// re-saved. When they are equal, the saved sheet is loaded.
	/// </summary>
	private IEnumerator LoadLocalDataSheetRoutine()
	{
		yield return null;

		string savedDataSheetVersionJSON = IOUtil.LoadText("datasheetVersion", parsedDataSheetSubPath);

		int savedSheetVersion = 0;
		// Backward compatibility: old format was directly an int (became obsolete after the campaign levels got split of from the main datasheet)
		if (!int.TryParse(savedDataSheetVersionJSON, out savedSheetVersion))
		{
			SavedDataSheetVersion savedDataSheetVersion = JsonUtility.FromJson<SavedDataSheetVersion>(savedDataSheetVersionJSON);
			if (savedDataSheetVersion != null)
			{
				savedSheetVersion = savedDataSheetVersion.SavedVersion;
			}
		}

		// Stays 0 if the bundled version asset is missing or unreadable. The exception is logged,
		// and 0 is never greater than the saved version, so the saved sheet is tried.
		int rawSheetVersion = 0;
		ResourceRequest resourceLoad = Resources.LoadAsync("raw_SavedDataSheetVersion", typeof(TextAsset));
		while (!resourceLoad.isDone)
		{
			yield return null;
		}

		try
		{
			TextAsset rawVersionAsset = resourceLoad.asset as TextAsset;
			SavedDataSheetVersion rawDataSheetVersion = JsonUtility.FromJson<SavedDataSheetVersion>(rawVersionAsset.text);
			rawSheetVersion = rawDataSheetVersion.SavedVersion;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		yield return null;

		if (GameController.debugMessagesActive)
		{
			Debug.LogFormat("Doing local VersionCheck between raw ({0}) and saved ({1})", rawSheetVersion, savedSheetVersion);
		}

		if (rawSheetVersion > savedSheetVersion)
		{
			yield return StartCoroutine(LoadAndParseRawDatasheetRoutine());

			if (GameController.debugMessagesActive)
			{
				Debug.Log("Using raw datasheet instead of saved datasheet because it is more recent!");
			}
		}
		else
		{
			yield return StartCoroutine(LoadParsedDataSheetRoutine());
		}

		// Reached when the saved file is missing or unparsable, or when the bundled parse failed.
		// In both cases the bundled initial sheet is parsed.
		if (DataSheet == null)
		{
			if (GameController.debugMessagesActive)
			{
				Debug.Log("Unable to find/load a parsed version of data sheet, loading initial data sheet.");
			}
			yield return StartCoroutine(LoadAndParseRawDatasheetRoutine());
		}

		// The callback always receives true here. Callers must check DataSheet for null to detect
		// that nothing loaded.
		if (loadLocalDataSheetCallback != null)
		{
			loadLocalDataSheetCallback.Invoke(true);
			loadLocalDataSheetCallback = null;
		}

		yield return null;

		// The hourly online checks run only after the local sheet has been handed to the caller.
		if (DateTime.UtcNow > latestDataSheetVersionCheck.AddHours(1))
		{
			Singleton<GameController>.Instance.UpdateDataSheetIfOutOfDate();
		}

		yield return null;

		if (DateTime.UtcNow > latestCampaignLevelsVersionCheck.AddHours(1))
		{
			Singleton<GameController>.Instance.UpdateCampaignLevelsIfOutOfDate();
		}
	}

	/// <summary>
	/// DataSheet is replaced even when writing it to disk fails; that failure is only logged.
	/// </summary>
	private void ParseDataSheet(RawDataSheet rawDataSheet)
	{
		DataSheet = new ParsedDataSheet(rawDataSheet);
		bool success = SaveParsedDataSheetLocally();
		if (!success)
		{
			Debug.LogError("Error parsing data sheet!");
		}
	}

	/// <summary>
	/// Used for downloaded text. JSON that yields null is logged and leaves DataSheet unchanged.
	/// </summary>
	private void ParseDataSheet(string rawJsonText)
	{
		RawDataSheet rawDataSheet = JsonUtility.FromJson<RawDataSheet>(rawJsonText);

		if (rawDataSheet != null)
		{
			ParseDataSheet(rawDataSheet);
		}
		else
		{
			Debug.LogError("Unable to load raw data sheet from json!");
		}
	}

	/// <summary>
	/// A missing asset makes asset null, so reading .text throws. The exception is caught and
	/// logged, and DataSheet keeps its previous value.
	/// </summary>
	private IEnumerator LoadAndParseRawDatasheetRoutine()
	{
		RawDataSheet rawDataSheet = null;

		ResourceRequest resourceLoad = Resources.LoadAsync("datasheet_initial", typeof(TextAsset));
		while (!resourceLoad.isDone)
		{
			yield return null;
		}

		try
		{
			TextAsset asset = resourceLoad.asset as TextAsset;

			rawDataSheet = JsonUtility.FromJson<RawDataSheet>(asset.text);
			ParseDataSheet(rawDataSheet);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Contains no yield that waits, so it completes in the frame it starts. DataSheet is assigned
	/// only when parsing produces an object.
	/// </summary>
	private IEnumerator LoadParsedDataSheetRoutine()
	{
		string savedDataSheetJSON = IOUtil.LoadText(parsedDataSheetFileName, parsedDataSheetSubPath);
		if (string.IsNullOrEmpty(savedDataSheetJSON))
		{
			if (GameController.debugMessagesActive)
			{
				Debug.LogWarning("Failed to load text");
			}
			yield break;
		}

		ParsedDataSheet tempDataSheet = null;
		try
		{
			tempDataSheet = JsonUtility.FromJson<ParsedDataSheet>(savedDataSheetJSON);
		}
		catch (Exception e)
		{
			Debug.LogError("Exception parsing local datasheet json. " + e.Message);
		}

		if (tempDataSheet == null)
		{
			Debug.LogWarning("Failed to parse json");
			yield break;
		}

		DataSheet = tempDataSheet;
	}

	/// <summary>
	/// The version file is written only after the sheet itself saved successfully, so a new version
	/// number never appears without its sheet.
	/// </summary>
	public bool SaveParsedDataSheetLocally()
	{
		if (DataSheet == null)
		{
			Debug.LogError("Parsed data sheet isn't loaded!");
			return false;
		}

		try
		{
			string datasheetJSON = JsonUtility.ToJson(DataSheet);
			bool isSuccessful = IOUtil.SaveText(datasheetJSON, parsedDataSheetFileName, parsedDataSheetSubPath);
			if (isSuccessful)
			{
				isSuccessful = IOUtil.SaveText(DataSheet.versionNumber.ToString(), "datasheetVersion", parsedDataSheetSubPath);
			}
			return isSuccessful;
		}
		catch (Exception e)
		{
			Debug.Log("Exception saving data sheet. " + e.Message);
			return false;
		}
	}

	public bool SavePlayerDataLocally()
	{
		try
		{
			// Don't save player data if tutorial hasn't been played yet
			if (TutorialManager.TutorialState != -1 || TutorialManager.ShouldPlayTutorial)
			{
				return false;
			}

			string playerDataJson = JsonUtility.ToJson(PlayerData);
			bool isSuccesful = IOUtil.SaveText(playerDataJson, playerDataLocalFileName, playerDataLocalSubPath);
			return isSuccesful;
		}
		catch (Exception e)
		{
			Debug.Log("Exception saving player data locally. " + e.Message);
			return false;
		}
	}

	private Action<int> onlineRequestCampaignLevelsVersionCallback = null;
	/// <summary>
	/// -1 marks "unknown". It is passed to the callback when offline or when the request fails.
	/// </summary>
	private int onlineCampaignLevelsVersion = -1;
	private WebRequest<IntResponse> requestCampaignLevelsVersion;
	/// <summary>
	/// A second call before the first finishes replaces the stored callback. Whichever routine
	/// finishes first invokes that callback and clears it.
	/// </summary>
	public Coroutine RequestOnlineCampaignLevelsVersion(Action<int> callback)
	{
		onlineRequestCampaignLevelsVersionCallback = callback;
		return StartCoroutine(RequestOnlineCampaignLevelsVersionRoutine());
	}

	private IEnumerator RequestOnlineCampaignLevelsVersionRoutine()
	{
		// Offline skips setting the check time, so the next hourly test will try again.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogWarning("Unable to get online campaign levels version, the user is not connected!");
			onlineCampaignLevelsVersion = -1;
		}
		else
		{
			var reqData = new StringRequest();
			reqData.data = Application.version;

			requestCampaignLevelsVersion = new WebRequest<IntResponse>("campaign/version", HttpRequestMethod.GET, reqData);

			while (!requestCampaignLevelsVersion.IsDone())
			{
				yield return null;
			}

			WebResponse<IntResponse> response = requestCampaignLevelsVersion.GetResponse();

			if (response != null && string.IsNullOrEmpty(response.Error) && response.content != null)
			{
				onlineCampaignLevelsVersion = response.content.data;
			}
			else
			{
				Debug.LogError("An error occurred getting the online campaign levels version!");
				// Use default value if the request failed
				onlineCampaignLevelsVersion = -1;
			}
			// Recorded on both success and failure, so a failed request also postpones the next
			// hourly check by an hour.
			latestCampaignLevelsVersionCheck = DateTime.UtcNow;
		}

		if (onlineRequestCampaignLevelsVersionCallback != null)
		{
			onlineRequestCampaignLevelsVersionCallback(onlineCampaignLevelsVersion);
		}
		onlineRequestCampaignLevelsVersionCallback = null;
	}

	private Action<bool> onlineRequestCampaignLevelsDownloadCallback = null;
	private WebRequest<StringResponse> requestCampaignLevelsDownload;
	public Coroutine RequestOnlineCampaignLevelsDownload(Action<bool> callback)
	{
		onlineRequestCampaignLevelsDownloadCallback = callback;
		return StartCoroutine(RequestOnlineCampaignLevelsDownloadRoutine());
	}

	/// <summary>
	/// The callback receives true even when offline or when the download failed. Only a non-empty
	/// response is saved.
	/// </summary>
	private IEnumerator RequestOnlineCampaignLevelsDownloadRoutine()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogWarning("Unable to get online campaign levels, the user is not connected!");
		}
		else
		{
			var reqData = new StringRequest();
			reqData.data = Application.version;

			requestCampaignLevelsDownload = new WebRequest<StringResponse>("campaign/download", HttpRequestMethod.GET, reqData);

			while (!requestCampaignLevelsDownload.IsDone())
			{
				yield return null;
			}

			WebResponse<StringResponse> response = requestCampaignLevelsDownload.GetResponse();

			if (response != null && string.IsNullOrEmpty(response.Error) && !string.IsNullOrEmpty(response.content.data))
			{
				Debug.Log("Downloaded online campaign levels, parsing...");

				SaveCampaignLevels(response.content.data);
			}
			else
			{
				Debug.LogError("An error occurred getting the online datasheet!");
			}
		}

		if (onlineRequestCampaignLevelsDownloadCallback != null)
		{
			onlineRequestCampaignLevelsDownloadCallback(true);
		}
		onlineRequestCampaignLevelsDownloadCallback = null;
	}

	/// <summary>
	/// In the editor, downloaded levels are discarded rather than written.
	/// </summary>
	private void SaveCampaignLevels(string json)
	{
		if (Application.isEditor)
		{
			Debug.Log("Not saving campaign levels in editor. You need to manually download them through the Thrill Rush menu item");
			return;
		}

		IOUtil.SaveText(json, "DownloadedCampaignLevels", "Campaign");
	}

	private Action<int, string> onlineRequestDataSheetVersionCallback = null;
	private int onlineDataSheetVersion = -1;
	/// <summary>
	/// On a failed request only the version is reset to -1. The identifier keeps the value from the
	/// last successful response.
	/// </summary>
	private string onlineDataSheetIdentifier = string.Empty;
	private WebRequest<DatasheetVersionResponse> requestDataSheetVersion;
	public Coroutine RequestOnlineDataSheetVersion(Action<int, string> callback)
	{
		onlineRequestDataSheetVersionCallback = callback;
		return StartCoroutine(RequestOnlineDataSheetVersionRoutine());
	}

	private Action<bool> onlineRequestDataSheetDownloadCallback = null;
	private WebRequest<StringResponse> requestDataSheetDownload;
	/// <summary>
	/// An empty region makes the routine use the device region.
	/// </summary>
	public Coroutine RequestOnlineDataSheetDownload(Action<bool> callback, string region = "")
	{
		onlineRequestDataSheetDownloadCallback = callback;
		return StartCoroutine(RequestOnlineDataSheetDownloadRoutine(region));
	}

	private Action<bool> onlineRequestPlayerDataUploadCallback = null;
	private WebRequest<BoolResponse> requestPlayerDataUpload;
	public Coroutine UploadPlayerData(Action<bool> callback)
	{
		onlineRequestPlayerDataUploadCallback = callback;
		return StartCoroutine(RequestUploadPlayerDataRoutine());
	}

	private Action<PlayerData> onlineRequestPlayerDataDownloadCallback = null;
	private WebRequest<StringResponse> requestPlayerDataDownload;
	public Coroutine DownloadPlayerData(Action<PlayerData> callback)
	{
		if (GameController.debugMessagesActive)
		{
			Debug.Log("DownloadPlayerData");
		}

		onlineRequestPlayerDataDownloadCallback = callback;
		return StartCoroutine(RequestDownloadPlayerDataRoutine());
	}

	private IEnumerator RequestOnlineDataSheetVersionRoutine()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogWarning("Unable to get online datasheet version, the user is not connected!");
			onlineDataSheetVersion = -1;
		}
		else
		{
			// The device region is sent as the LanguageId of the request.
			string region = PreciseLocale.GetRegion();
			if (GameController.debugMessagesActive)
			{
				Debug.Log("Comparing datasheet version using region " + region);
			}

			var reqData = new DatasheetVersionRequest();
			reqData.AppVersion = Application.version;
			reqData.LanguageId = region;

			requestDataSheetVersion = new WebRequest<DatasheetVersionResponse>("datasheet/versionwithidentifier", HttpRequestMethod.POST, reqData);

			while (!requestDataSheetVersion.IsDone())
			{
				yield return null;
			}

			WebResponse<DatasheetVersionResponse> response = requestDataSheetVersion.GetResponse();

			if (response != null && string.IsNullOrEmpty(response.Error) && response.content != null)
			{
				onlineDataSheetVersion = response.content.DatasheetVersion;
				onlineDataSheetIdentifier = response.content.DatasheetIdentifier;
			}
			else
			{
				Debug.LogError("An error occurred getting the online datasheet version!");
				// Use default value if the request failed
				onlineDataSheetVersion = -1;
			}

			latestDataSheetVersionCheck = DateTime.UtcNow;
		}

		if (onlineRequestDataSheetVersionCallback != null)
		{
			onlineRequestDataSheetVersionCallback(onlineDataSheetVersion, onlineDataSheetIdentifier);
		}
		onlineRequestDataSheetVersionCallback = null;
	}

	private IEnumerator RequestOnlineDataSheetDownloadRoutine(string region = "")
	{
		// Set true once a non-empty response arrives, whether or not ParseDataSheet manages to
		// read it.
		bool succes = false;
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogWarning("Unable to get online datasheet, the user is not connected!");
		}
		else
		{
			if (string.IsNullOrEmpty(region))
			{
				region = PreciseLocale.GetRegion();
			}
			if (GameController.debugMessagesActive)
			{
				Debug.Log("Downloading datasheet using region " + region);
			}

			var reqData = new DatasheetDownloadRequest();
			reqData.AppVersion = Application.version;
			reqData.LanguageId = region;

			requestDataSheetDownload = new WebRequest<StringResponse>("datasheet/", HttpRequestMethod.POST, reqData);

			while (!requestDataSheetDownload.IsDone())
			{
				yield return null;
			}

			WebResponse<StringResponse> response = requestDataSheetDownload.GetResponse();

			if (response != null && string.IsNullOrEmpty(response.Error) && !string.IsNullOrEmpty(response.content.data))
			{
				if (GameController.debugMessagesActive)
				{
					Debug.Log("Downloaded online data sheet, parsing...");
				}

				ParseDataSheet(response.content.data);
				succes = true;
			}
			else
			{
				Debug.LogError("An error occurred getting the online datasheet!");
			}
		}

		if (onlineRequestDataSheetDownloadCallback != null)
		{
			onlineRequestDataSheetDownloadCallback(succes);
		}
		onlineRequestDataSheetDownloadCallback = null;
	}

	/// <summary>
	/// When the server has data, it is merged with the local data, run through
	/// LoadPlayerDataRoutine, saved, and uploaded. The callback then gets the merged PlayerData if
	/// the upload succeeded, else null. A "no_data" error uploads the local data instead. Any other
	/// failure, or being offline, passes null.
	/// </summary>
	private IEnumerator RequestDownloadPlayerDataRoutine()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.LogWarning("Unable to get online playerdata, the user is not connected!");

			if (onlineRequestPlayerDataDownloadCallback != null)
			{
				onlineRequestPlayerDataDownloadCallback(null);
			}
			onlineRequestPlayerDataDownloadCallback = null;

			yield break;
		}
		
		requestPlayerDataDownload = new WebRequest<StringResponse>("playerdata", HttpRequestMethod.GET, null, true);

		while (!requestPlayerDataDownload.IsDone())
		{
			yield return null;
		}

		WebResponse<StringResponse> response = requestPlayerDataDownload.GetResponse();

		if (response != null && string.IsNullOrEmpty(response.Error) && response.content != null && !string.IsNullOrEmpty(response.content.data))
		{
			// Donwload OK
			PlayerData serverPlayerData = null;

			try
			{
				serverPlayerData = JsonUtility.FromJson<PlayerData>(response.content.data);
			}
			catch (Exception e)
			{
				Debug.Log("Failed to FromJson server player data." + e.Message);
			}

			if (serverPlayerData != null)
			{
				if (GameController.debugMessagesActive)
				{
					Debug.Log("Merging playerdata");
				}

				PlayerData mergedData = global::PlayerData.Merge(PlayerData, serverPlayerData);

				// Yielding the IEnumerator runs LoadPlayerDataRoutine as a nested coroutine.
				// Defaults are reapplied to the merged data, and the outer routine waits until
				// that finishes.
				yield return LoadPlayerDataRoutine(mergedData);

				yield return null;

				// This save may still be refused by the tutorial gate.
				SavePlayerDataLocally();

				yield return null;

				if (GameController.debugMessagesActive)
				{
					Debug.Log("Uploading merged playerdata");
				}

				// Yielding the returned Coroutine waits for the upload. The lambda then forwards
				// its result to the download callback.
				yield return UploadPlayerData(success =>
				{
					if (GameController.debugMessagesActive)
					{
						Debug.Log("upload merged playerdata result = " + success);
					}

					if (onlineRequestPlayerDataDownloadCallback != null)
					{
						onlineRequestPlayerDataDownloadCallback(success ? PlayerData : null);
					}
					onlineRequestPlayerDataDownloadCallback = null;
				});
			}
		}
		else if (response != null && response.Error == "no_data")
		{
			yield return UploadPlayerData(success =>
			{
				Debug.Log("upload merged playerdata result = " + success);

				if (onlineRequestPlayerDataDownloadCallback != null)
				{
					onlineRequestPlayerDataDownloadCallback(success ? PlayerData : null);
				}
				onlineRequestPlayerDataDownloadCallback = null;
			});
		}
		else
		{
			Debug.LogError("An error occurred downloading the playerdata!");
			if (onlineRequestPlayerDataDownloadCallback != null)
			{
				onlineRequestPlayerDataDownloadCallback(null);
			}
			onlineRequestPlayerDataDownloadCallback = null;
		}
	}

	/// <summary>
	/// If PlayerData is null, an empty string is uploaded as the JSON. On success, the callback
	/// receives the boolean returned by the server.
	/// </summary>
	private IEnumerator RequestUploadPlayerDataRoutine()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (onlineRequestPlayerDataUploadCallback != null)
			{
				onlineRequestPlayerDataUploadCallback(false);
			}
			onlineRequestPlayerDataUploadCallback = null;

			Debug.LogWarning("Unable to upload playerdata, the user is not connected!");

			yield break;
		}

		string PlayerDataJson = string.Empty;

		if (PlayerData != null)
		{
			PlayerDataJson = JsonUtility.ToJson(PlayerData);
		}

		var requestData = new PlayerDataUpdateRequest();
		requestData.json = PlayerDataJson;

		requestPlayerDataUpload = new WebRequest<BoolResponse>("playerdata/", HttpRequestMethod.POST, requestData, true);

		while (!requestPlayerDataUpload.IsDone())
		{
			yield return null;
		}

		WebResponse<BoolResponse> response = requestPlayerDataUpload.GetResponse();

		if (response != null && string.IsNullOrEmpty(response.Error) && response.content != null)
		{
			if (onlineRequestPlayerDataUploadCallback != null)
			{
				onlineRequestPlayerDataUploadCallback(response.content.data);
			}
			onlineRequestPlayerDataUploadCallback = null;
		}
		else
		{
			// On an upload error the callback receives false and is cleared.
			Debug.LogError("An error occurred uploading the playerdata!");
			if (onlineRequestPlayerDataUploadCallback != null)
			{
				onlineRequestPlayerDataUploadCallback(false);
			}
			onlineRequestPlayerDataUploadCallback = null;
		}
	}

	/// <summary>
	/// In the editor, focus events within five seconds of the last handled one are ignored.
	/// </summary>
	private DateTime editorFocusTimestampHack;

	/// <summary>
	/// Acts only on gaining focus, and only once the tutorial gate that blocks saving is open.
	/// </summary>
	private void OnApplicationFocus(bool isFocused)
	{
		if (isFocused == false)
		{
			return;
		}

		if (TutorialManager.TutorialState != -1 || TutorialManager.ShouldPlayTutorial)
		{
			return;
		}

		if (Application.isEditor)
		{
			if (DateTime.UtcNow < editorFocusTimestampHack + new TimeSpan(0, 0, 5))
			{
				return;
			}

			editorFocusTimestampHack = DateTime.UtcNow;
		}

		// Also stops nested routines and web polling loops. Every pending callback field is still
		// set afterwards, which is how the steps below know what to restart.
		StopAllCoroutines();

		if (loadLocalDataSheetCallback != null)
		{
			// The field is copied and cleared first because LoadLocalDataSheet rejects calls while
			// it is set. The player data load below does the same.
			var callback = loadLocalDataSheetCallback;
			loadLocalDataSheetCallback = null;
			LoadLocalDataSheet(callback);
		}

		if (loadLocalPlayerDataCallback != null)
		{
			var callback = loadLocalPlayerDataCallback;
			loadLocalPlayerDataCallback = null;
			LoadLocalPlayerData(callback);
		}

		// With no version request pending, the hourly check runs instead. The campaign levels
		// check below follows the same pattern.
		if (onlineRequestDataSheetVersionCallback != null)
		{
			RequestOnlineDataSheetVersion(onlineRequestDataSheetVersionCallback);
		}
		else
		{
			if (DateTime.UtcNow > latestDataSheetVersionCheck.AddHours(1))
			{
				Singleton<GameController>.Instance.UpdateDataSheetIfOutOfDate();
			}
		}

		if (onlineRequestDataSheetDownloadCallback != null)
		{
			RequestOnlineDataSheetDownload(onlineRequestDataSheetDownloadCallback);
		}

		if (onlineRequestCampaignLevelsVersionCallback != null)
		{
			RequestOnlineCampaignLevelsVersion(onlineRequestCampaignLevelsVersionCallback);
		}
		else
		{
			if (DateTime.UtcNow > latestCampaignLevelsVersionCheck.AddHours(1))
			{
				Singleton<GameController>.Instance.UpdateCampaignLevelsIfOutOfDate();
			}
		}

		if (onlineRequestCampaignLevelsDownloadCallback != null)
		{
			RequestOnlineCampaignLevelsDownload(onlineRequestCampaignLevelsDownloadCallback);
		}

		if (onlineRequestPlayerDataDownloadCallback != null)
		{
			DownloadPlayerData(onlineRequestPlayerDataDownloadCallback);
		}

		if (onlineRequestPlayerDataUploadCallback != null)
		{
			UploadPlayerData(onlineRequestPlayerDataUploadCallback);
		}
	}

	/// <summary>
	/// Aborts the data sheet and player data requests still referenced before the base teardown.
	/// </summary>
	public override void OnDestroy()
	{
		if (requestDataSheetVersion != null)
		{
			requestDataSheetVersion.Abort();
		}
		if (requestDataSheetDownload != null)
		{
			requestDataSheetDownload.Abort();
		}
		if (requestPlayerDataUpload != null)
		{
			requestPlayerDataUpload.Abort();
		}
		if (requestPlayerDataDownload != null)
		{
			requestPlayerDataDownload.Abort();
		}
		base.OnDestroy();
	}

	#region Debug

	/// <summary>
	/// Downloads the sheet for the given region with no callback. An empty region falls back to the
	/// device region.
	/// </summary>
	internal void ConsoleCommand_ForceDownloadDataSheet(string region)
	{
		Debug.Log("Re-downloading online datasheet...");
		RequestOnlineDataSheetDownload(null, region);
	}

	#endregion
}
