using System;
using UnityEngine;

/// <summary>
/// Small central helper utility for ticket usage.
/// </summary>
public class TicketUtil
{
	private static ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
	private static PlayerData PlayerData { get { return GameController.PlayerData; } }

    /// <summary>
    /// Handles the "Not enough tickets" message box.
    /// VideoWatchedCallback is always passed back
    /// </summary>
	/// <param name="isAdAvailable">True if an ad can be shown</param>
	/// <param name="VideoWatchedCallback">Callback for when the player is watching an ad</param>
	/// <param name="NavigateToStoreCallback">Callback for when the player is getting tickets via the store</param>
	/// <param name="CancelledCallback">Callback for when the player is backing out of this choice</param>
	public static void HandleNotEnoughTickets(bool isAdAvailable, Action<bool> VideoWatchedCallback, Action NavigateToStoreCallback, Action CancelledCallback = null)
	{
		// Handle video callback in this handler right here
		Action getFreeTicketsCallbackInternal = delegate
	    {
			FabricEvents.LogShowVideoAdEvent(SpilWalletUtil.Reason_TryOutRecommended);
			UREvents.TrackShowVideoAdEvent(SpilWalletUtil.Reason_NotEnoughTickets);
		    SpilAds.Show(SpilGames.Unity.Base.SDK.enumAdType.RewardVideo, success =>
		    {
			    if(VideoWatchedCallback != null)
					VideoWatchedCallback(success);	
		    });			
	    };

		if(isAdAvailable)
			PopupUtil.Show("PopupMoreTickets", true, getFreeTicketsCallbackInternal, NavigateToStoreCallback, CancelledCallback);
		else
			PopupUtil.Show("PopupMoreTicketsNoVideo", true, NavigateToStoreCallback, CancelledCallback);
	}    
}
