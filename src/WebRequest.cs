using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One call to the game's server, polled with IsDone until GetResponse holds the answer. GET sends
/// the request in the query string (BaseRequest.GetUrlParameterString), other methods send its JSON
/// as the body. A 2xx answer's body is the JSON of T; any other answer's body is the error text.
/// </summary>
public class WebRequest<T> where T : class
{
	public const string DefaultHost = "https://game-service.example";

	private readonly UnityWebRequest request;
	private WebResponse<T> response;

	/// <param name="path">Path below the host, e.g. "datasheet/".</param>
	/// <param name="request">The payload; may be null.</param>
	/// <param name="sendLoginToken">Adds the player's login token to the payload.</param>
	/// <param name="timeout">Seconds before the call gives up; 0 waits as long as it takes.</param>
	/// <param name="host">The server; the default host when null or empty.</param>
	public WebRequest(string path, HttpRequestMethod method, BaseRequest request, bool sendLoginToken = false, int timeout = 0, string host = null)
	{
		if (sendLoginToken)
		{
			if (request == null)
			{
				request = new BaseRequest();
			}
			if (DataManager.PlayerData != null && DataManager.PlayerData.LoginToken != null)
			{
				request.LoginToken = DataManager.PlayerData.LoginToken;
			}
		}

		string url = (string.IsNullOrEmpty(host) ? DefaultHost : host).TrimEnd('/') + "/" + path;
		string body = null;
		if (method == HttpRequestMethod.GET)
		{
			if (request != null)
			{
				url += request.GetUrlParameterString(method);
			}
		}
		else if (request != null)
		{
			body = BaseRequest.GetDataString(method, request);
		}

		this.request = new UnityWebRequest(url, method == HttpRequestMethod.NONE ? "GET" : method.ToString());
		if (body != null)
		{
			this.request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
			this.request.SetRequestHeader("Content-Type", "application/json");
		}
		this.request.downloadHandler = new DownloadHandlerBuffer();
		if (timeout > 0)
		{
			this.request.timeout = timeout;
		}
		this.request.SendWebRequest();
	}

	public bool IsDone()
	{
		return request.isDone;
	}

	/// <summary>
	/// Null until the call is done.
	/// </summary>
	public WebResponse<T> GetResponse()
	{
		if (response == null && request.isDone)
		{
			response = CreateResponse();
		}
		return response;
	}

	public void Abort()
	{
		if (!request.isDone)
		{
			request.Abort();
		}
	}

	private WebResponse<T> CreateResponse()
	{
		WebResponse<T> result = new WebResponse<T>();
		string text = request.downloadHandler != null ? request.downloadHandler.text : null;
		if (request.isNetworkError)
		{
			result.error = string.IsNullOrEmpty(request.error) ? "network_error" : request.error;
		}
		else if (request.isHttpError)
		{
			result.error = string.IsNullOrEmpty(text) ? request.error : text.Trim();
		}
		else
		{
			try
			{
				result.content = JsonUtility.FromJson<T>(text);
			}
			catch (Exception e)
			{
				result.error = "Invalid response: " + e.Message;
			}
		}
		return result;
	}
}
