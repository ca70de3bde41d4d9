/*
 * Holds the player's powerup counts and the current selection. Every count change goes through
 * AddPowerupCount, which also adds the change to a per-entry difference that Merge later applies
 * to the other copy's amounts. GetById never returns null: an unknown identifier creates and
 * stores a zero entry, so read-only queries can grow the list. Saving after a change goes through
 * GameController.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;

[Serializable]
public class PlayerPowerupModel
{
	public List<PlayerPowerupData> data = new List<PlayerPowerupData>();

	public ObscuredString selectedPowerupIdentifier = string.Empty;

	/// <summary>
	/// Cache of the last lookup, checked before scanning.
	/// </summary>
	private PlayerPowerupData latestRetrievedData;

	private ParsedDataSheet DataSheet { get { return GameController.DataSheet; }}

	/// <summary>
	/// An unknown id gets a new zero-count entry, which is appended and cached. An empty selection
	/// therefore creates an entry with an empty type, which Merge skips.
	/// </summary>
	public PlayerPowerupData GetById(string identifier)
	{
		if (latestRetrievedData != null &&
		    latestRetrievedData.powerupType == identifier)
		{
			return latestRetrievedData;
		}

		int i;
		for (i = 0; i < this.data.Count; ++i)
		{
			if (this.data[i].powerupType == identifier)
			{
				latestRetrievedData = this.data[i];
				return latestRetrievedData;
			}
		}

		PlayerPowerupData output = new PlayerPowerupData(identifier, 0);
		this.data.Add(output);
        latestRetrievedData = output;
        return latestRetrievedData;
	}

	public string GetSelectedPowerupIdentifier()
	{
		return selectedPowerupIdentifier;
	}

	public bool SelectPowerup(string identifier)
	{
		if (identifier == selectedPowerupIdentifier)
		{
			return false;
		}

		selectedPowerupIdentifier = identifier;
		return true;
	}

	public int GetSelectedPowerupCount()
	{
		PlayerPowerupData data = GetById(selectedPowerupIdentifier);
		if (data == null)
		{
			return 0;
		}

		return data.powerupAmount;
	}

	public int GetPowerupCount(string identifier)
	{
		PlayerPowerupData data = GetById(identifier);
		if (data == null)
		{
			return 0;
		}

		return data.powerupAmount;
	}

	/// <summary>
	/// Returns false with nothing changed when the check for removing -delta fails. The new amount
	/// is clamped at 0, and when tracking is on the applied difference is added to
	/// diffpowerupSinceUpdate. Example: 5 with delta -2 gives 3 and a tracked difference of -2. A
	/// wallet event is queued either way. With saveAutomatically the data is saved locally, not
	/// online; otherwise only the timestamp is updated.
	/// </summary>
	public ObscuredBool AddPowerupCount(string identifier, int delta, string reason, string location,  bool trackDifference = true, bool saveAutomatically = true)
	{
		if (GameController.debugMessagesActive) Debug.LogFormat("AddPowerupCount '{0}' with delta {1} , reason : {2} , location {3} ", identifier, delta, reason, location);

        PlayerPowerupData data = GetById(identifier);

		int previousAmount = data.powerupAmount;

		//check that there is enough powerup count for the reduction
		if (!data.HasEnoughPowerupForValue(-delta))
		{
			return false;
		}

		int newAmount = Mathf.Clamp(previousAmount + delta, 0, int.MaxValue);

		if (trackDifference)
		{
			int difference = (newAmount - previousAmount);
			data.diffpowerupSinceUpdate += difference;
		}

	    data.powerupAmount = (ObscuredInt)newAmount;

	    SpilWalletUtil.QueueWalletInventoryEvent(reason, location, identifier, newAmount, delta, SpilWalletUtil.TrackingItemType.Consumable);

	    if (saveAutomatically)
		{
			OnPowerupAmountChanged(data, false, false);
		}
		else //changes but no save
		{
			data.latestUpdateTimeUTC = DateTime.UtcNow.Ticks;
		}

		return true;
	}

	/// <summary>
	/// Stamps the update time, then saves. The waiting path passes an empty callback.
	/// </summary>
	private void OnPowerupAmountChanged(PlayerPowerupData currentData, bool saveOnline, bool waitForSave)
	{
		currentData.latestUpdateTimeUTC = DateTime.UtcNow.Ticks;

		if (!waitForSave)
		{
			Singleton<GameController>.Instance.SavePlayerData(saveOnline);
		}
		else
		{
			Singleton<GameController>.Instance.SavePlayerData(saveOnline, (bool success) =>  { });
		}
	}

	/// <summary>
	/// When only one side exists, that side is returned unchanged. Otherwise both inputs are first
	/// padded with zero entries so each holds every type of the other, which changes them. Each
	/// merged amount is secondary's amount plus primary's tracked difference, floored at 0:
	/// secondary 10 and difference -3 give 7. The output has no selection and repeats a type once
	/// for each matching pair.
	/// </summary>
	public static PlayerPowerupModel Merge(PlayerPowerupModel primary, PlayerPowerupModel secondary)
	{
		if (primary == null && secondary == null)
		{
			return new PlayerPowerupModel();
		}
		else if (primary == null)
		{
			return secondary;
		}
		else if (secondary == null)
		{
			return primary;
		}

		PlayerPowerupModel output = new PlayerPowerupModel();

		// add any new powerups
		for (int i = 0; i < secondary.data.Count; ++i)
		{
			string id = secondary.data[i].powerupType;

			if (!string.IsNullOrEmpty(id) && !primary.data.Exists((PlayerPowerupData p) => p.powerupType == id))
			{
				primary.data.Add(new PlayerPowerupData(id, 0));
			}
		}

		for (int i = 0; i < primary.data.Count; ++i)
		{
			string id = primary.data[i].powerupType;

			if (!string.IsNullOrEmpty(id) && !secondary.data.Exists((PlayerPowerupData p) => p.powerupType == id))
			{
				secondary.data.Add(new PlayerPowerupData(id, 0));
			}
		}

		string debugLogString = "Merging powerups. \n" ;

		// merge powerups
		for (int i = 0; i < secondary.data.Count; ++i)
		{
			if (string.IsNullOrEmpty(secondary.data[i].powerupType))
			{
				continue;
			}

			PlayerPowerupData secondaryData = secondary.data[i];
			
			for (int j = 0; j < primary.data.Count; ++j)
			{
				if (string.IsNullOrEmpty(primary.data[j].powerupType))
				{
					continue;
				}

				if (secondaryData.powerupType == primary.data[j].powerupType)
				{
					string previousDebugLogString = debugLogString;
					debugLogString = previousDebugLogString +secondaryData.powerupType + " = " + secondary.data[i].powerupAmount + " + " + primary.data[j].powerupAmount +"\n";
					int mergedAmount = Math.Max(0, secondaryData.powerupAmount + primary.data[j].diffpowerupSinceUpdate);

					output.data.Add(new PlayerPowerupData(secondaryData.powerupType, mergedAmount));

					SpilWalletUtil.QueueWalletInventoryEvent("Client-Server Merge", "Merge", secondaryData.powerupType, mergedAmount, primary.data[j].diffpowerupSinceUpdate, SpilWalletUtil.TrackingItemType.Consumable);
				}
			}
		}

		Debug.Log(debugLogString);
		
		return output;
	}
}
