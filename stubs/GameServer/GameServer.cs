// Stand-in for the game's online server (the placeholder *.example hosts): a small HTTP listener on
// 127.0.0.1 that answers the endpoints the game calls from what it holds (set by a test or the
// launcher) and what was uploaded before. Works on JSON text only; it knows none of the game's types.
// Answers: 2xx with the JSON of the response the game reads, otherwise the error text as the body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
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

        /// <summary>Every call received, in order ("POST datasheet/", ...).</summary>
        public readonly List<string> ReceivedCalls = new List<string>();

        public GameServer()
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

            byte[] bytes = Encoding.UTF8.GetBytes(response.Body ?? string.Empty);
            context.Response.StatusCode = response.Status;
            context.Response.ContentType = response.Status < 300 ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
