using System;

/// <summary>
/// Server answer carrying a single integer named data.
/// </summary>
[Serializable]
public class IntResponse
{
	public int data;
}
