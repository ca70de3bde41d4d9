// Stand-in for the Google Play services Java wrapper types (Com.Google.Android.Gms.*) that src's copy
// (Com/Google/Android/Gms/Common/Api/AndroidJavaClasses.cs) names in its interfaces but does not hold: plain
// types with no members, as no Android device is rebuilt.
namespace Com.Google.Android.Gms.Common.Api
{
    public class Status { }

    public class GoogleApiClient { }

    public class PendingResult<R> { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats { }

    public class Stats_LoadPlayerStatsResultObject { }
}
