using System;
using UnityEngine;

/// <summary>
/// Request carrying a single string value named data.
/// </summary>
[Serializable]
public class StringRequest : BaseRequest
{
	public string data;

	public override string GetUrlParameterString(HttpRequestMethod requestMethod)
	{
		// The value is URL-escaped before it is inserted into the query string.
		return string.Format("?LoginToken={0}&data={1}", LoginToken, Uri.EscapeDataString(data ?? string.Empty));
	}
}
