/*
 * Gyroscope parallax for a camera. It adds each frame's device rotation into a view-direction
 * offset and lets that offset decay back toward straight ahead. The offset is written as an
 * off-centre projection shift, and the camera is moved against it, scaled by distance. The static
 * Active switch covers every instance, and Awake stops the screen from sleeping.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Parallax : MonoBehaviour {
	public static bool Active;

	[SerializeField]
	private float distance = 10;

	[SerializeField]
	private float strength = 0.5f;

	[SerializeField]
	private float halfTime = 2;

	private new Camera camera;

	private Gyroscope gyro;

	private Vector3 normal;

	private Vector3 lastRotationRate = Vector3.negativeInfinity;

	private void Awake() {
		camera = GetComponent<Camera>();

		// Screen sleep is turned off here and is not restored by this component.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	private void OnEnable() {
		normal = Vector3.forward;
		gyro = Input.gyro;

		if (gyro != null) {
			gyro.enabled = true;
			// 0.05 s gives gyroscope samples at 20 Hz.
			gyro.updateInterval = 0.05f;
		}
	}

	private void OnDisable() {
		if (gyro != null) {
			gyro.enabled = false;
		}
	}

	private void Update() {
		bool isActive = Active;

		if (gyro == null) {
			isActive = false;
		}

		if (!gyro.enabled) {
			isActive = false;
		}

		var rotationRate = Vector3.zero;
		var rotationRateUnbiased = Vector3.zero;

		if (isActive) {
			rotationRate = gyro.rotationRate;
			rotationRateUnbiased = gyro.rotationRateUnbiased;
		}

		// Angular rate times frame time gives the frame's rotation as an axis scaled by the angle
		// in radians.
		var rotation = rotationRateUnbiased * Time.deltaTime;
		var rotationMagnitude = rotation.magnitude;

		if (rotationMagnitude != 0) {
			// Axis-angle to quaternion: the axis times sin(θ/2), with w set to cos(θ/2).
			var q = rotation / rotationMagnitude * Mathf.Sin(rotationMagnitude / 2);
			var w = Mathf.Cos(rotationMagnitude / 2);
			var rq = new Quaternion(q.x, q.y, q.z, w);
			var rotNormal = rq * Vector3.forward;
			// The tangent of the rotated forward axis, scaled by strength, is added to the offset.
			normal.x += rotNormal.x / rotNormal.z * strength;
			normal.y += rotNormal.y / rotNormal.z * strength;
		}

		// Time constant in e-based decay: after halfTime seconds about 37% of the offset remains.
		// With dt 0.016 and halfTime 2, about 0.992 is kept per frame.
		normal = Vector3.Lerp(Vector3.forward, normal, Mathf.Exp(-Time.deltaTime / halfTime));

		// Resetting first makes m00 and m11 come from the current field of view and aspect, and
		// stops last frame's shift from feeding back.
		camera.ResetProjectionMatrix();
		var projectionMatrix = camera.projectionMatrix;
		projectionMatrix.m02 = normal.x * projectionMatrix.m00;
		projectionMatrix.m12 = normal.y * projectionMatrix.m11;
		projectionMatrix.m02 = Mathf.Clamp(projectionMatrix.m02, -1f, 1f);
		projectionMatrix.m12 = Mathf.Clamp(projectionMatrix.m12, -1f, 1f);
		// The offset is rebuilt from the clamped shift, so it cannot grow beyond what the clamp
		// allows.
		normal.x = projectionMatrix.m02 / projectionMatrix.m00;
		normal.y = projectionMatrix.m12 / projectionMatrix.m11;
		camera.projectionMatrix = projectionMatrix;

		transform.localPosition = new Vector3(-projectionMatrix.m02 / projectionMatrix.m00, -projectionMatrix.m12 / projectionMatrix.m11, 0) * distance;

		lastRotationRate = rotationRate;
	}
}
