using System;
using System.Collections.Generic;

[Serializable]
public class DataIAPPackModel
{
	public enum PackType
	{
		Offer,
		Character,
		Ride,
		CharacterRide,
		Undefined
	}

	public List<DataIAPPack> data = new List<DataIAPPack>();

	public DataIAPPackModel()
	{
	}

	public DataIAPPackModel(List<DataIAPPack> data)
	{
		this.data = data;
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
	/// The other-prize string that grants a pack, e.g. "PACK_3".
	/// </summary>
	public static string GetPackRewardString(int packId)
	{
		return "PACK_" + packId;
	}

	public DataIAPPack GetById(int id)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].id == id)
			{
				return this.data[i];
			}
		}
		return null;
	}

	/// <summary>
	/// -1 when no pack runs under that limited offer key.
	/// </summary>
	public int GetPackIdByLimitedOfferKey(string limitedOfferKey)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].limitedOfferKey == limitedOfferKey)
			{
				return this.data[i].id;
			}
		}
		return -1;
	}

	/// <summary>
	/// A pack's limited offer runs while its cooldown does.
	/// </summary>
	public bool PackIsOnCooldown(DataIAPPack pack)
	{
		if (pack == null || string.IsNullOrEmpty(pack.limitedOfferKey))
		{
			return false;
		}
		return this.PlayerData.CooldownTimes.IsOnCooldown(pack.limitedOfferKey);
	}

	public PackType GetPackTypeById(int id)
	{
		DataIAPPack pack = this.GetById(id);
		PackType packType;
		if (pack == null || string.IsNullOrEmpty(pack.packType) || !Enum.TryParse(pack.packType, true, out packType))
		{
			return PackType.Undefined;
		}
		return packType;
	}

	/// <summary>
	/// True when the pack's rewards hold that identifier.
	/// </summary>
	public bool ExistsInPack(int packId, string identifier)
	{
		DataIAPPack pack = this.GetById(packId);
		if (pack == null || string.IsNullOrEmpty(pack.packRewardKey))
		{
			return false;
		}
		List<SingleReward> rewards = this.DataSheet.General.GetSingleRewardCollectionById(pack.packRewardKey, true);
		for (int i = 0; i < rewards.Count; i++)
		{
			if (rewards[i] != null && rewards[i].rewardValue == identifier)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// For a gender specific pack the reward key gets the player's gender, e.g. "pack_rewards_female".
	/// </summary>
	public string GetGenderSpecificRewardKey(int packId)
	{
		DataIAPPack pack = this.GetById(packId);
		if (pack == null)
		{
			return string.Empty;
		}
		if (!pack.genderSpecificReward)
		{
			return pack.packRewardKey;
		}
		bool isFemale = this.PlayerData.CharacterSkinSelections.GetSelectedGender() == Sex.Female;
		return pack.packRewardKey + (isFemale ? "_female" : "_male");
	}

	public List<int> GetActivePacksIdsForTypes(List<PackType> packTypes)
	{
		List<int> result = new List<int>();
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].isActive && packTypes.Contains(this.GetPackTypeById(this.data[i].id)))
			{
				result.Add(this.data[i].id);
			}
		}
		return result;
	}

	public List<int> GetAllActivePacksIds()
	{
		List<int> result = new List<int>();
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].isActive)
			{
				result.Add(this.data[i].id);
			}
		}
		return result;
	}

	/// <summary>
	/// The first active pack marked to show by itself whose contents the player does not own yet;
	/// -1 when there is none.
	/// </summary>
	public int GetPackIdToShowAutomatically()
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			DataIAPPack pack = this.data[i];
			if (pack.isActive && pack.showAutomatically && !this.PlayerData.Packs.DidPlayerBuyPackContents(pack))
			{
				return pack.id;
			}
		}
		return -1;
	}
}
