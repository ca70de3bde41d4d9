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
		// The value is inserted into the query string as it stands, with no URL escaping.
		return string.Format("?LoginToken={0}&data={1}", LoginToken, data);
	}
}
