/*
 * Serializable wrapper holding raw ghost data as a byte array.
 */
using System;

[Serializable]
public class SerializedGhostData
{
	public byte[] Data;
}
