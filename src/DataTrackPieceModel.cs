using System;
using System.Collections.Generic;

[Serializable]
public class DataTrackPieceModel
{
	public List<DataTrackPiece> data = new List<DataTrackPiece>();

	public DataTrackPieceModel()
	{
	}

	public DataTrackPieceModel(List<DataTrackPiece> data)
	{
		this.data = data;
	}

	public DataTrackPiece GetById(string identifier)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if ((string)this.data[i].identifier == identifier)
			{
				return this.data[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A piece is usable when it is free from the start or the player has unlocked it.
	/// </summary>
	public bool IsPieceUnlocked(string identifier)
	{
		DataTrackPiece piece = this.GetById(identifier);
		if (piece == null)
		{
			return false;
		}
		return piece.unlockedAtStart || GameController.PlayerData.TrackPieces.HasUnlocked(identifier);
	}
}
