/*
 * Sends a single int after the login token in the query string; for example, token abc and data 5
 * give ?LoginToken=abc&data=5.
 */
using System;
using UnityEngine;

[Serializable]
public class IntRequest : BaseRequest
{
	public int data;

	public override string GetUrlParameterString(HttpRequestMethod requestMethod)
	{
		return string.Format("?LoginToken={0}&data={1}", LoginToken, data.ToString());
	}
}
