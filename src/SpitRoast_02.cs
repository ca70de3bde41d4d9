using UnityEngine;

/// <summary>
/// Rotates around Axis at RPS full turns per second. For example, RPS 0.5 gives 180 degrees per
/// second.
/// </summary>
public class SpitRoast_02 : MonoBehaviour {

    public Space Space;
    public float RPS = 1f;
    public Vector3 Axis = Vector3.up;

    // Update is called once per frame
    void Update () {
		transform.Rotate(Axis, Time.deltaTime * RPS * 360, Space);
	}
}
