// Stand-in for the Facebook SDK (Facebook.Unity): login, logout, the graph API for the player's own profile
// and friend list, and app requests. Not signed in unless a test signs in (FB.TestSignedIn, with
// FB.TestUserId/TestUserName as the account); otherwise the login answers an error. The stand-in user has no
// friends using the app.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; }
        public string UserId { get; }

        private AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        // A new login gets a new token; null signs out.
        internal static void Set(string userId)
        {
            CurrentAccessToken = userId != null ? new AccessToken(Guid.NewGuid().ToString("N"), userId) : null;
        }
    }

    public static class FB
    {
        /// <summary>Test-only switch: while true, the login succeeds with the account below. Nothing in the game
        /// sets it.</summary>
        public static bool TestSignedIn;
        public static string TestUserId = "10000000000001";
        public static string TestUserName = "Test Player";

        private static string userName;

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (TestSignedIn && !IsLoggedIn)
            {
                AccessToken.Set(TestUserId);
                userName = TestUserName;
            }
            callback?.Invoke(new Result(IsLoggedIn ? null : "Not signed in", false) { AccessToken = AccessToken.CurrentAccessToken });
        }

        public static void LogOut()
        {
            AccessToken.Set(null);
            userName = null;
        }

        /// <summary>Answers "me" (the fields id and name) and "me/friends" (none) for the signed-in user.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new Result(null, false);
            var path = query.Split('?')[0];
            if (!IsLoggedIn)
            {
                result = new Result("Not signed in", false);
            }
            else if (path == "me")
            {
                var profile = new Dictionary<string, object>
                {
                    { "id", AccessToken.CurrentAccessToken.UserId },
                    { "name", userName }
                };
                var fields = query.Contains("fields=") ? query.Substring(query.IndexOf("fields=") + 7).Split(',') : profile.Keys.ToArray();
                result.ResultDictionary = profile.Where(p => fields.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            }
            else if (path == "me/friends")
            {
                result.ResultDictionary = new Dictionary<string, object> { { "data", new List<object>() } };
            }
            else
            {
                result = new Result("Unknown request " + path, false);
            }
            callback?.Invoke(result);
        }

        /// <summary>Signed in, the request goes to the recipients given; with none given the stand-in user picks
        /// nobody and the dialog ends cancelled.</summary>
        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters,
            IEnumerable<string> excludeIds, int? maxRecipients, string data, string title,
            FacebookDelegate<IAppRequestResult> callback)
        {
            var recipients = IsLoggedIn && to != null ? new List<string>(to) : new List<string>();
            callback?.Invoke(new Result(IsLoggedIn ? null : "Not signed in", IsLoggedIn && recipients.Count == 0) { To = recipients });
        }

        private class Result : ILoginResult, IGraphResult, IAppRequestResult
        {
            public string Error { get; }
            public bool Cancelled { get; }
            public AccessToken AccessToken { get; set; }
            public IDictionary<string, object> ResultDictionary { get; set; }
            public IEnumerable<string> To { get; set; }

            public Result(string error, bool cancelled)
            {
                Error = error;
                Cancelled = cancelled;
            }
        }
    }
}
