/*
 * Declares the internal hooks that a platform client must provide: building a native platform
 * configuration from client settings, creating a token client, fetching player stats through a
 * status callback, and setting popup gravity. Also declares a delegate that reports a progress
 * value for an id and gets a boolean back through a callback.
 */
using GooglePlayGames.OurUtils;using GooglePlayGames.BasicApi;using System.Collections.Generic;using UnityEngine;using System;using System.Text;using System.IO;using GooglePlayGames.BasicApi.Nearby;using System.Linq;using GooglePlayGames.Native;namespace GooglePlayGames{
internal interface IClientImpl{GooglePlayGames.Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration(GooglePlayGames.BasicApi.PlayGamesClientConfiguration clientConfig);TokenClient CreateTokenClient(bool reset);void GetPlayerStats(System.IntPtr apiClientPtr,System.Action<GooglePlayGames.BasicApi.CommonStatusCodes,GooglePlayGames.BasicApi.PlayerStats> callback);void SetGravityForPopups(System.IntPtr apiClient,GooglePlayGames.BasicApi.Gravity gravity);}
internal delegate void ReportProgress(string id,double progress,System.Action<bool> callback);}
