/*
 * Callback signature for delivering a turn-based match, with a flag for auto-launch.
 */
using System;using System.Collections.Generic;namespace GooglePlayGames.BasicApi.Multiplayer{
public delegate void MatchDelegate(TurnBasedMatch match,bool shouldAutoLaunch);}
