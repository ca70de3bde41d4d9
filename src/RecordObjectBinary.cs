/*
 * One serializable sample of a recording: a position, a rotation quaternion stored as x, y, z and
 * w, and a timestamp, all as plain floats.
 */
using System;
using UnityEngine;
[Serializable]
public class RecordObjectBinary
{

	public RecordObjectBinary()
	{

	}

	public RecordObjectBinary(Vector3 pos, Quaternion rot, float timestamp)
	{
		pX = pos.x;
		pY = pos.y;
		pZ = pos.z;

		rX = rot.x;
		rY = rot.y;
		rZ = rot.z;
		rW = rot.w;

		this.timestamp = timestamp;
	}


	public float pX;
	public float pY;
	public float pZ;

	public float rX;
	public float rY;
	public float rZ;
	public float rW;
	public float timestamp;


}
