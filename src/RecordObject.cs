/*
 * One recorded pose with its game time, which can be built from the serialised binary record.
 */
using UnityEngine;

[System.Serializable]
public class RecordObject
{
    public Vector3 position;
    public Quaternion rotation;
    public float timestamp;

    public RecordObject()
    {
    }

    public RecordObject(RecordObjectBinary binary)
    {
        position = new Vector3(binary.pX, binary.pY, binary.pZ);
        // Components are passed in x, y, z, w order, matching the Quaternion constructor.
        rotation = new Quaternion(binary.rX, binary.rY, binary.rZ, binary.rW);
        timestamp = binary.timestamp;
    }
}
