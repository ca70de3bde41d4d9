using System;

/// <summary>
/// Server answer carrying a single bool named data.
/// </summary>
[Serializable]
public class BoolResponse
{
	public bool data;
}
