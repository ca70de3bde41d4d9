/*
 * Runs in edit mode too. It spins this object around its vertical axis by the target's x travel
 * and puts the child camera Radius behind the target's z and Altitude above its y.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BackgroundTurntable : MonoBehaviour {

	public Transform Target;
	public float StartPosition;
	public float Multiplier;
	public float Radius;
	public float Altitude;
	private Camera cameraComponent;

	private void Awake() {
		cameraComponent = GetComponentInChildren<Camera>();
	}

	private void Update() {
		// x divided by Radius is the arc angle in radians along a circle of that radius. For
		// example, x 10 and Radius 20 give 0.5 rad, about 28.6°, before Multiplier and
		// StartPosition.
		var rotation = new Vector3(0f, -StartPosition - Target.position.x / Radius * Multiplier * Mathf.Rad2Deg, 0f);
		var position = new Vector3(0f, Altitude + Target.position.y, Target.position.z - Radius);
		transform.rotation = Quaternion.Euler(rotation);
		cameraComponent.transform.localPosition = position;
	}

}
