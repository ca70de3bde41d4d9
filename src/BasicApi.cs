/*
 * Defines shared values for the Play Games client API: whether reads may use the cache, popup
 * gravity, leaderboard query options, video capture modes, states and quality, and the callback
 * for incoming multiplayer invitations.
 */
using System;using System.Collections.Generic;using System.Linq;using GooglePlayGames.BasicApi.Multiplayer;using GooglePlayGames.BasicApi.Nearby;using GooglePlayGames.Native;namespace GooglePlayGames.BasicApi{
public enum DataSource{ReadCacheOrNetwork,ReadNetworkOnly,}
public enum Gravity{TOP= 0x30,BOTTOM= 0x50,LEFT=0X03,RIGHT= 0X05,CENTER_HORIZONTAL= 0x1,}
public delegate void InvitationReceivedDelegate(Multiplayer.Invitation invitation,bool shouldAutoAccept);
public enum LeaderboardCollection{Public= 1,Social= 2,}
public enum LeaderboardStart{TopScores= 1,PlayerCentered= 2,}
public enum LeaderboardTimeSpan{Daily= 1,Weekly= 2,AllTime= 3,}
/// <summary>
/// Unknown is -1 so it stays outside the range of real modes, which start at 0; the next two enums
/// use -1 in the same way.
/// </summary>
public enum VideoCaptureMode{Unknown=- 1,File= 0,Stream= 1,}
public enum VideoCaptureOverlayState{Unknown=- 1,Shown= 1,Started= 2,Stopped= 3,Dismissed= 4,}
public enum VideoQualityLevel{Unknown=- 1,SD= 0,HD= 1,XHD= 2,FullHD= 3,}}
