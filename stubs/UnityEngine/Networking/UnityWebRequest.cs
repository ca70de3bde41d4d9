// Stand-in for the engine's UnityWebRequest (UnityEngine.Networking): real HTTP through HttpClient, finishing in a
// later frame. The code's placeholder hosts (http(s)://<host>.example[:port]) go to the base URL in the environment
// variable GAME_SERVER_URL when it is set; otherwise such a request fails as with no network.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] payload;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler
    {
        internal byte[] received;

        public string text => received == null ? null : Encoding.UTF8.GetString(received);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>
    /// This class is not IDisposable here, unlike Unity's UnityWebRequest, so Dispose calls and
    /// using blocks over it do not compile.
    /// </summary>
    public class UnityWebRequest
    {
        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> inFlight = new List<UnityWebRequest>();
        static readonly Regex PlaceholderHost = new Regex(@"^https?://[^/?#]*\.example(:\d+)?(?=[/?#]|$)", RegexOptions.IgnoreCase);

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        Task<string> running;
        bool aborted;
        readonly string url;
        readonly string method;
        AsyncOperation operation;
        /// <summary>
        /// The status code is private here, unlike Unity, where responseCode is a public property
        /// that can be read after the request ends.
        /// </summary>
        long responseCode;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError => responseCode >= 400;

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>Starts the exchange; it is seen done (isDone, the operation) in the first frame after it ends.</summary>
        public AsyncOperation SendWebRequest()
        {
            // A second call starts a new exchange here, while Unity throws an
            // InvalidOperationException when a request is sent twice.
            operation = new AsyncOperation();
            running = Send();
            inFlight.Add(this);
            return operation;
        }

        public void Abort()
        {
            aborted = true;
            cancel.Cancel();
        }

        /// <summary>The address the request really goes to, or null for a placeholder host with no game server set.</summary>
        internal static string Target(string url)
        {
            if (!PlaceholderHost.IsMatch(url)) return url;
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            return string.IsNullOrEmpty(server) ? null : PlaceholderHost.Replace(url, server.TrimEnd('/'), 1);
        }

        /// <summary>Runs the exchange; the result is an error text, or null on an answer (of any status).</summary>
        async Task<string> Send()
        {
            string target = Target(url);
            if (target == null) return "Cannot resolve destination host";
            try
            {
                if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), target))
                {
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.payload ?? new byte[0]);
                    }
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (HttpResponseMessage response = await Client.SendAsync(message, cancel.Token).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (downloadHandler != null) downloadHandler.received = body;
                        return null;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>Frame loop: finishes the requests whose exchange has ended.</summary>
        internal static void Poll()
        {
            foreach (UnityWebRequest request in inFlight.ToArray())
            {
                if (!request.running.IsCompleted) continue;
                inFlight.Remove(request);
                string failure = request.running.Result;
                if (failure != null)
                {
                    request.isNetworkError = true;
                    request.error = failure;
                }
                else if (request.responseCode >= 400)
                {
                    // Unity's error text also carries the status reason, such as HTTP/1.1 404 Not
                    // Found, but here it ends at the code.
                    request.error = "HTTP/1.1 " + request.responseCode;
                }
                request.isDone = true;
                request.operation.Finish();
            }
        }
    }
}
