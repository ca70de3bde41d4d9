/*
 * Declares C# interfaces that mirror Google Play Services Java types: a result that carries a
 * status, a callback typed to a kind of result, and a stats API whose player stats load returns a
 * pending result of that kind.
 */
namespace Com.Google.Android.Gms.Common.Api
{
	// Common Result interface
	public interface Result
	{
		Status getStatus();
	}

	// Common ResultCallback interface
	public interface ResultCallback<R> where R : Result
	{
		void onResult(R arg_Result_1);
	}
		
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public interface Stats
	{
		Com.Google.Android.Gms.Common.Api.PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
	}
		
	// Stats.Stats_LoadPlayerStatsResult
	public interface Stats_LoadPlayerStatsResult: Com.Google.Android.Gms.Common.Api.Result
	{
		PlayerStats getPlayerStats();
	}
}
