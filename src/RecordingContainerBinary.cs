/*
 * Holds a recorded run, made of character and ride identifiers plus its samples, and converts it
 * to and from bytes with BinaryFormatter. ToObject installs a binder that resolves only the
 * container, the sample type, and a list or array of samples. The binder throws
 * SerializationException for any other type name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable]
public class RecordingContainerBinary
{
	public string characterId;
	public string rideId;

	public List<RecordObjectBinary> recording = new List<RecordObjectBinary>();


	public static byte[] ToByteArray(RecordingContainerBinary obj)
	{
		// A null container gives null bytes rather than an exception.
		if(obj == null)
		return null;

		BinaryFormatter bf = new BinaryFormatter();
		MemoryStream ms = new MemoryStream();
		bf.Serialize(ms, obj);


		return ms.ToArray();
	}


	public static RecordingContainerBinary ToObject(byte[] arrBytes)
	{
		MemoryStream memStream = new MemoryStream();
		BinaryFormatter binForm = new BinaryFormatter();
		binForm.Binder = new RecordingBinder();
		memStream.Write(arrBytes, 0, arrBytes.Length);
		// Rewinds after writing, because otherwise Deserialize would start reading at the end of
		// the stream.
		memStream.Seek(0, SeekOrigin.Begin);
		object root = binForm.Deserialize(memStream);
		
		// A root of another allowed type, such as a bare list of samples, gives null.
		return root as RecordingContainerBinary;
	}

	sealed class RecordingBinder : SerializationBinder
	{
		static readonly Type[] allowedTypes = {
			typeof(RecordingContainerBinary),
			typeof(RecordObjectBinary),
			typeof(List<RecordObjectBinary>),
			typeof(RecordObjectBinary[])
		};

		public override Type BindToType(string assemblyName, string typeName)
		{
			for(int i = 0; i < allowedTypes.Length; i++)
			{
				// Types are matched by full type name only, and the assembly name is not checked.
				if(allowedTypes[i].FullName == typeName)
				{
					return allowedTypes[i];
				}
			}
			throw new SerializationException("Unexpected type in recording: " + typeName);
		}
	}

}
