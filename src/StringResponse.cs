using System;

/// <summary>
/// Server answer carrying a single string named data.
/// </summary>
[Serializable]
public class StringResponse
{
	public string data;
}
