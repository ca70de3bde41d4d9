// Stand-in for the game's online server (the placeholder *.example hosts): a small HTTP listener on
// 127.0.0.1 that answers the endpoints the game calls from what it holds (set by a test or the
// launcher) and what was uploaded before. Works on JSON text only; it knows none of the game's types.
// Answers: 2xx with the JSON of the response the game reads, otherwise the error text as the body.
// DailyChallengeRaces.json beside it is the daily challenge races it hands out, which the launcher loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public class GameServer
    {
        /// <summary>One call as the server saw it.</summary>
        public class Request
        {
            public string Method;
            public string Path;
            public Dictionary<string, string> Query = new Dictionary<string, string>();
            public string Body;

            /// <summary>The JSON body, or an empty object.</summary>
            public JObject Json => string.IsNullOrEmpty(Body) ? new JObject() : JObject.Parse(Body);

            /// <summary>A value from the query string or else the JSON body.</summary>
            public string Get(string name)
            {
                if (Query.TryGetValue(name, out string value)) return value;
                JToken token = Json[name];
                return token == null || token.Type == JTokenType.Null ? null : token.ToString();
            }
        }

        /// <summary>What an endpoint answers: a status and a body.</summary>
        public class Response
        {
            public int Status = 200;
            public string Body = "{}";

            public static Response Ok(JObject json) => new Response { Body = json.ToString(Newtonsoft.Json.Formatting.None) };
            public static Response Data(JToken data) => Ok(new JObject { ["data"] = data });
            public static Response Error(int status, string error) => new Response { Status = status, Body = error };
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<Request, Response>> routes = new Dictionary<string, Func<Request, Response>>();
        private readonly object sync = new object();
        private Thread thread;

        /// <summary>The base URL to put in GAME_SERVER_URL, e.g. http://127.0.0.1:5080.</summary>
        public string Url { get; private set; }

        // What the server holds; a test sets these.
        public int DataSheetVersion;
        public string DataSheetIdentifier = string.Empty;
        /// <summary>The raw data sheet JSON handed out by datasheet/; null answers "no_data".</summary>
        public string DataSheetJson;
        public int CampaignVersion;
        /// <summary>The campaign levels JSON handed out by campaign/download; null answers "no_data".</summary>
        public string CampaignLevelsJson;

        /// <summary>Saved player data JSON by login token.</summary>
        public readonly Dictionary<string, string> PlayerDataByToken = new Dictionary<string, string>();

        /// <summary>The server clock (UTC); the daily challenge day is its date.</summary>
        public DateTime Now = DateTime.UtcNow;
        /// <summary>Today's daily challenge races ({"RandomId":[..],"RaceData":[..]}) handed out by dailychallenge/download; null answers "no_data".</summary>
        public string DailyChallengeRacesJson;
        /// <summary>Daily challenge scores as submitted (the submitscore body) plus "Day" and "Name".</summary>
        public readonly List<JObject> DailyChallengeScores = new List<JObject>();
        /// <summary>Names the server knows by user id; a user it does not know is shown by id.</summary>
        public readonly Dictionary<string, string> PlayerNames = new Dictionary<string, string>();
        /// <summary>The oldest app version whose track pieces the server still accepts.</summary>
        public string TrackPiecesGameVersion = "0.0";
        /// <summary>Multiplayer matches as uploaded (the uploadmatchinfo body), and their recorded races by match id.</summary>
        public readonly List<JObject> Matches = new List<JObject>();
        public readonly Dictionary<string, string> MatchData = new Dictionary<string, string>();
        /// <summary>Level leaderboard scores (times in ms): leaderboard id -> login token -> score. PlayerNames also names tokens.</summary>
        public readonly Dictionary<string, Dictionary<string, int>> LevelScores = new Dictionary<string, Dictionary<string, int>>();
        readonly HashSet<string> paidLastRanks = new HashSet<string>();
        /// <summary>Shared levels by their UCL_ id: the upload body (LevelData, CreatorId, AppVersion) plus "Up" and "Down" rating counts.</summary>
        public readonly Dictionary<string, JObject> SharedLevels = new Dictionary<string, JObject>();

        /// <summary>Every call received, in order ("POST datasheet/", ...).</summary>
        public readonly List<string> ReceivedCalls = new List<string>();
        /// <summary>Told each call with its answer ("GET campaign/version -> 200 {..}"), when set.</summary>
        public Action<string> Log;

        private GameServer()
        {
            Route("POST", "datasheet/versionwithidentifier", r => Response.Ok(new JObject
            {
                ["DatasheetVersion"] = DataSheetVersion,
                ["DatasheetIdentifier"] = DataSheetIdentifier
            }));
            Route("POST", "datasheet", r => DataSheetJson == null ? Response.Error(404, "no_data") : Response.Data(DataSheetJson));
            Route("GET", "campaign/version", r => Response.Data(CampaignVersion));
            Route("GET", "campaign/download", r => CampaignLevelsJson == null ? Response.Error(404, "no_data") : Response.Data(CampaignLevelsJson));
            Route("GET", "playerdata", GetPlayerData);
            Route("POST", "playerdata", PostPlayerData);

            Route("GET", "dailychallenge/getinformation", r => Response.Ok(new JObject
            {
                ["DayIdentifier"] = Day(0),
                ["CurrentDateTimeUTCNow"] = DateTime.SpecifyKind(Now, DateTimeKind.Utc).ToBinary(),
                ["YesterdayTop3Players"] = new JArray(Leagues(Day(-1)).SelectMany(league => Ranked(Day(-1), league).Take(3).Select((s, i) => new JObject
                {
                    ["leagueName"] = league, ["rank"] = i + 1, ["name"] = NameOf(s), ["playerLevel"] = s["PlayerLevel"] ?? -1
                })))
            }));
            Route("GET", "dailychallenge/download", r => DailyChallengeRacesJson == null ? Response.Error(404, "no_data") : Response.Ok(JObject.Parse(DailyChallengeRacesJson)));
            Route("POST", "dailychallenge/submitscore", SubmitDailyChallengeScore);
            Route("POST", "dailychallenge/list", ListDailyChallengeScores);
            Route("POST", "dailychallenge/matchmaking", FindDailyChallengeRival);
            Route("POST", "dailychallenge/downloadghostdata", DownloadDailyChallengeGhost);
            Route("POST", "dailychallenge/getlastrank", GetLastRank);
            Route("GET", "settings/trackpiecesgameversion", r => Response.Data(new Version(r.Get("data")) >= new Version(TrackPiecesGameVersion)));

            Route("POST", "matches/list", ListMatches);
            Route("POST", "matches/uploadmatchinfo", UploadMatchInfo);
            Route("POST", "matches/uploadmatchdata", r =>
            {
                MatchData[r.Get("MatchId")] = r.Get("Data");
                return Response.Data(r.Get("MatchId"));
            });
            Route("GET", "matches/downloadmatchdata", r => MatchData.TryGetValue(r.Get("data") ?? "", out string data) ? Response.Data(data) : Response.Error(404, "no_match"));
            Route("GET", "matches/delete", r => Matches.RemoveAll(m => (string)m["MatchId"] == r.Get("data")) > 0 ? Response.Data(r.Get("data")) : Response.Error(404, "no_match"));

            Route("POST", "leaderboard", SubmitLevelScore);
            Route("POST", "leaderboard/list", ListLevelScores);

            Route("POST", "ucl/upload", UploadLevel);
            Route("POST", "ucl/rate", RateLevel);
        }

        string Day(int offset) => Now.Date.AddDays(offset).ToString("yyyy-MM-dd");

        string NameOf(JObject score) => PlayerNames.TryGetValue((string)score["GuestUserId"] ?? "", out string name) ? name : (string)score["GuestUserId"];

        static string LeagueOf(JObject score) => ((string)score["LeaderboardIdentifier"] ?? "").Replace("DailyChallenge_", "");

        IEnumerable<string> Leagues(string day) => DailyChallengeScores.Where(s => (string)s["Day"] == day).Select(LeagueOf).Distinct();

        /// <summary>A day's scores of a league (the league name or its leaderboard id), best first.</summary>
        List<JObject> Ranked(string day, string league) => DailyChallengeScores
            .Where(s => (string)s["Day"] == day && (LeagueOf(s) == league || (string)s["LeaderboardIdentifier"] == league))
            .OrderByDescending(s => (float)s["Score"]).ToList();

        static Response InvalidDay() => Response.Error(400, "invalid_day");

        /// <summary>Keeps a player's best score and ghost of the day per leaderboard.</summary>
        private Response SubmitDailyChallengeScore(Request request)
        {
            JObject score = request.Json;
            if ((string)score["DayIdentifier"] != Day(0)) return InvalidDay();
            score["Day"] = Day(0);
            JObject old = DailyChallengeScores.FirstOrDefault(s => (string)s["Day"] == Day(0)
                && (string)s["LeaderboardIdentifier"] == (string)score["LeaderboardIdentifier"] && (string)s["GuestUserId"] == (string)score["GuestUserId"]);
            if (old != null && (float)old["Score"] >= (float)score["Score"]) return Response.Error(400, "score_is_not_higher");
            DailyChallengeScores.Remove(old);
            DailyChallengeScores.Add(score);
            return Response.Data(true);
        }

        JObject ScoreRow(JObject score, int rank) => new JObject
        {
            ["Rank"] = rank, ["UserId"] = score["GuestUserId"], ["Name"] = NameOf(score), ["CharacterId"] = score["CharacterId"],
            ["RideId"] = score["RideId"], ["DistanceScore"] = score["Score"], ["AnteAmount"] = score["AnteAmount"] ?? -1, ["IsFacebookUser"] = false
        };

        Response ListDailyChallengeScores(Request request)
        {
            if (request.Get("DayIdentifier") != Day(0)) return InvalidDay();
            List<JObject> ranked = Ranked(Day(0), request.Get("leaderboardIdentifier"));
            int start = int.Parse(request.Get("startRange") ?? "0"), end = int.Parse(request.Get("endRange") ?? "-1");
            int own = ranked.FindIndex(s => (string)s["GuestUserId"] == request.Get("guestUserId"));
            return Response.Ok(new JObject
            {
                ["ownScore"] = own >= 0 && request.Get("includeSelf") == "True" ? ScoreRow(ranked[own], own + 1) : null,
                ["scores"] = new JArray(ranked.Select((s, i) => ScoreRow(s, i + 1)).Where((s, i) => i >= start && (end < 0 || i <= end)))
            });
        }

        /// <summary>
        /// A rival of today's league with its ghost: the nearest score above the asked distance, else the nearest
        /// below. A score equal to it is taken for the asker's own.
        /// </summary>
        Response FindDailyChallengeRival(Request request)
        {
            if (request.Get("DayIdentifier") != Day(0)) return InvalidDay();
            float distance = float.Parse(request.Get("Distance") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            JObject rival = Ranked(Day(0), request.Get("League")).Where(s => (float)s["Score"] != distance)
                .OrderBy(s => (float)s["Score"] < distance).ThenBy(s => Math.Abs((float)s["Score"] - distance)).FirstOrDefault();
            if (rival == null) return Response.Error(404, "no_match_found");
            return Response.Ok(new JObject
            {
                ["UserId"] = rival["GuestUserId"], ["PlayerName"] = NameOf(rival), ["CharacterId"] = rival["CharacterId"], ["RideId"] = rival["RideId"],
                ["Distance"] = rival["Score"], ["isFacebookUser"] = false, ["AnteAmount"] = rival["AnteAmount"] ?? -1, ["JSONGhostData"] = rival["JSONGhostData"]
            });
        }

        Response DownloadDailyChallengeGhost(Request request)
        {
            if (request.Get("DayIdentifier") != Day(0)) return InvalidDay();
            JObject score = Ranked(Day(0), request.Get("League")).FirstOrDefault(s => (string)s["GuestUserId"] == request.Get("UserId"));
            return score == null ? Response.Error(404, "no_ghost") : Response.Ok(new JObject { ["JSONGhostData"] = score["JSONGhostData"] });
        }

        /// <summary>The player's ranks of the day before the asked day, one per league, answered once.</summary>
        Response GetLastRank(Request request)
        {
            if (request.Get("DayIdentifier") != Day(0)) return InvalidDay();
            string user = request.Get("GuestUserId");
            JArray ranks = new JArray();
            foreach (string league in Leagues(Day(-1)))
            {
                int rank = Ranked(Day(-1), league).FindIndex(s => (string)s["GuestUserId"] == user) + 1;
                if (rank > 0 && paidLastRanks.Add(Day(-1) + " " + league + " " + user)) ranks.Add(new JObject { ["rank"] = rank, ["league"] = league });
            }
            return ranks.Count == 0 ? Response.Error(404, "no_last_rank_available") : Response.Ok(new JObject { ["lastRankDataList"] = ranks });
        }

        /// <summary>A match's player in the listed form; fields the match lacks are left out.</summary>
        static JObject MatchPlayer(JObject match, string slot)
        {
            JObject player = new JObject();
            foreach (string[] name in new[] { new[] { "PlayerId", "Id" }, new[] { "PlayerName", "Name" }, new[] { "FacebookId", "FacebookId" }, new[] { "Distance", "Distance" },
                new[] { "IsReady", "IsReady" }, new[] { "CharId", "CharId" }, new[] { "RideId", "RideId" }, new[] { "Wins", "Wins" }, new[] { "Losses", "Losses" } })
            {
                JToken value = match[slot + "_" + name[1]];
                if (value != null && value.Type != JTokenType.Null) player[name[0]] = value;
            }
            return player;
        }

        static bool Plays(JObject match, string slot, string playerId, string facebookId) =>
            (!string.IsNullOrEmpty(playerId) && (string)match[slot + "_Id"] == playerId) || (!string.IsNullOrEmpty(facebookId) && (string)match[slot + "_FacebookId"] == facebookId);

        /// <summary>
        /// The player's matches. A player with no match against its creator is first put into the oldest
        /// match that searches for a random player, as its second player.
        /// </summary>
        Response ListMatches(Request request)
        {
            string id = request.Get("PlayerId"), fb = request.Get("FacebookId");
            JObject open = Matches.FirstOrDefault(m => (bool?)m["SearchingForPlayer"] == true && !Plays(m, "P1", id, fb)
                && !Matches.Any(o => Plays(o, "P1", (string)m["P1_Id"], null) && Plays(o, "P2", id, fb) || Plays(o, "P2", (string)m["P1_Id"], null) && Plays(o, "P1", id, fb)));
            if (open != null && !string.IsNullOrEmpty(id))
            {
                open["SearchingForPlayer"] = false;
                open["P2_Id"] = id;
                open["P2_Name"] = PlayerNames.TryGetValue(id, out string name) ? name : id;
            }
            return Response.Ok(new JObject
            {
                ["Views"] = new JArray(Matches.Where(m => Plays(m, "P1", id, fb) || Plays(m, "P2", id, fb)).Select(m => new JObject
                {
                    ["MatchId"] = m["MatchId"], ["Players"] = new JArray(MatchPlayer(m, "P1"), MatchPlayer(m, "P2"))
                }))
            });
        }

        /// <summary>Creates or replaces a match by its id; an update keeps a match that searches for a player searching.</summary>
        Response UploadMatchInfo(Request request)
        {
            JObject match = request.Json;
            match.Remove("LoginToken");
            int index = Matches.FindIndex(m => (string)m["MatchId"] == (string)match["MatchId"]);
            if (index < 0) Matches.Add(match);
            else Matches[index] = match;
            return Response.Data((string)match["MatchId"]);
        }

        /// <summary>Keeps a logged-in player's best (lowest) time per leaderboard.</summary>
        Response SubmitLevelScore(Request request)
        {
            string token = request.Get("LoginToken");
            if (string.IsNullOrEmpty(token)) return Response.Error(401, "not_logged_in");
            string board = request.Get("leaderboardIdentifier");
            int score = int.Parse(request.Get("score"));
            if (!LevelScores.TryGetValue(board, out Dictionary<string, int> scores)) LevelScores[board] = scores = new Dictionary<string, int>();
            if (scores.TryGetValue(token, out int old) && old <= score) return Response.Data(false);
            scores[token] = score;
            return Response.Data(true);
        }

        /// <summary>Ranks from "start" on ("count" of them, fastest first, rank 0 the best), and the asker's own row when asked.</summary>
        Response ListLevelScores(Request request)
        {
            string token = request.Get("LoginToken");
            LevelScores.TryGetValue(request.Get("leaderboardIdentifier") ?? "", out Dictionary<string, int> scores);
            List<KeyValuePair<string, int>> ranked = (scores ?? new Dictionary<string, int>()).OrderBy(s => s.Value).ToList();
            int start = int.Parse(request.Get("start") ?? "0"), count = int.Parse(request.Get("count") ?? "10");
            List<int> shown = Enumerable.Range(start, Math.Max(0, Math.Min(count, ranked.Count - start))).ToList();
            int own = ranked.FindIndex(s => s.Key == token);
            if (own >= 0 && !shown.Contains(own) && request.Get("includeOwnScore") == "True") shown.Add(own);
            return Response.Ok(new JObject
            {
                ["ranks"] = new JArray(shown.Select(i => new JObject
                {
                    ["Rank"] = i, ["Name"] = PlayerNames.TryGetValue(ranked[i].Key, out string name) ? name : "Player " + (i + 1),
                    ["Score"] = ranked[i].Value / 1000f, ["IsUser"] = ranked[i].Key == token
                }))
            });
        }

        /// <summary>Keeps a shared level under a new id, answered as "UCL_<number>".</summary>
        Response UploadLevel(Request request)
        {
            JObject level = request.Json;
            if (string.IsNullOrEmpty((string)level["LevelData"])) return Response.Error(400, "no_level_data");
            string id = "UCL_" + (SharedLevels.Count + 1);
            level.Remove("LoginToken");
            level["Up"] = 0;
            level["Down"] = 0;
            SharedLevels[id] = level;
            return Response.Data(id);
        }

        /// <summary>Counts a thumbs up or down for a shared level; an unknown id is refused with false.</summary>
        Response RateLevel(Request request)
        {
            if (!SharedLevels.TryGetValue(request.Get("UCLKey") ?? "", out JObject level)) return Response.Data(false);
            string count = request.Get("IsRatedUp") == "True" ? "Up" : "Down";
            level[count] = (int)level[count] + 1;
            return Response.Data(true);
        }

        /// <summary>Starts a server on 127.0.0.1:port.</summary>
        public static GameServer Start(int port)
        {
            GameServer server = new GameServer();
            server.Url = "http://127.0.0.1:" + port;
            server.listener.Prefixes.Add(server.Url + "/");
            server.listener.Start();
            server.thread = new Thread(server.Serve) { IsBackground = true, Name = "GameServer" };
            server.thread.Start();
            return server;
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>Adds or replaces the handler of an endpoint (path without slashes at its ends).</summary>
        public void Route(string method, string path, Func<Request, Response> handler)
        {
            lock (sync) routes[method + " " + path.Trim('/')] = handler;
        }

        private Response GetPlayerData(Request request)
        {
            string token = request.Get("LoginToken");
            if (string.IsNullOrEmpty(token)) return Response.Error(401, "not_logged_in");
            return PlayerDataByToken.TryGetValue(token, out string json) && !string.IsNullOrEmpty(json)
                ? Response.Data(json)
                : Response.Error(404, "no_data");
        }

        /// <summary>Stores the posted player data; an empty one clears it.</summary>
        private Response PostPlayerData(Request request)
        {
            string token = request.Get("LoginToken");
            if (string.IsNullOrEmpty(token)) return Response.Error(401, "not_logged_in");
            string json = request.Get("json");
            if (string.IsNullOrEmpty(json)) PlayerDataByToken.Remove(token);
            else PlayerDataByToken[token] = json;
            return Response.Data(true);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Request request = new Request
            {
                Method = context.Request.HttpMethod,
                Path = context.Request.Url.AbsolutePath.Trim('/')
            };
            foreach (string key in context.Request.QueryString.AllKeys)
            {
                if (key != null) request.Query[key] = context.Request.QueryString[key];
            }
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request.Body = reader.ReadToEnd();
            }

            Response response;
            lock (sync)
            {
                ReceivedCalls.Add(request.Method + " " + request.Path);
                try
                {
                    response = routes.TryGetValue(request.Method + " " + request.Path, out Func<Request, Response> handler)
                        ? handler(request)
                        : Response.Error(404, "unknown_endpoint");
                }
                catch (Exception e)
                {
                    response = Response.Error(500, e.Message);
                }
            }

            string body = response.Body ?? string.Empty;
            Log?.Invoke(request.Method + " " + request.Path + " -> " + response.Status + " " + (body.Length > 160 ? body.Substring(0, 160) + ".." : body));
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            try
            {
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.Status < 300 ? "application/json" : "text/plain";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The server was stopped while answering.
            }
        }
    }
}
