/*
 * Base request payload: the whole object is JSON-serialized as the body, and only the login token
 * goes into the URL query string.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseRequest {
    public string LoginToken = string.Empty;

    public static string GetDataString(HttpRequestMethod requestMethod, BaseRequest request){
        return JsonUtility.ToJson(request);
    }

    public virtual string GetUrlParameterString(HttpRequestMethod requestMethod){
        return $"?LoginToken={LoginToken}";
    }
}
