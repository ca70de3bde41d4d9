/*
 * Follows a Followable target. Update passes the target's velocity plus acceleration through two
 * exponential filters in series. LateUpdate turns the smoothed vector into a rotation that places
 * the horizon on screen and a distance that grows with speed. It then positions the camera so the
 * target falls on a chosen screen point. The screen-area rects are measured in half-frustum units,
 * which Awake computes once.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FollowingCamera : MonoBehaviour {
	
	[SerializeField]
	private float Smoothing = 1f;
	
	[SerializeField]
    private Camera cameraComponent;

	[SerializeField]
	private Followable Target;

	[Header("Camera Distance")]
	[SerializeField]
	private Vector2 DistanceRange;

	[SerializeField]
	private float DistanceAdjustment;

	[Header("Horizon Placement")]
	[SerializeField]
	private Rect HorizonScreenArea;

	[SerializeField]
	private float HorizonAdjustment;

	[Header("Player Placement")]
	[SerializeField]
	private Rect PlayerScreenArea;

	[SerializeField]
	private float PlayerAdjustment;

	private Vector3 smoothFollowVectorPass;
	private Vector3 smoothFollowVector;
	private float smoothSpeedPass;
	private float smoothSpeed;

	private float aspectRatio;
	private float verticalAngle;
	private float verticalSize;
	private float horizontalSize;

	private void Awake() {
		if (cameraComponent == null) {
			cameraComponent = GetComponent<Camera>();
		}

		// These are computed only in Awake, so later changes to resolution or field of view do not
		// reach the offsets.
		aspectRatio = (float)Screen.width / Screen.height;
		verticalAngle = cameraComponent.fieldOfView / 2 * Mathf.Deg2Rad;
		// Half-height of the view at depth 1; a 60° field of view gives about 0.577.
		verticalSize = Mathf.Tan(verticalAngle);
		horizontalSize = verticalSize * aspectRatio;
	}

	private void Update() {
		if (Time.timeScale == 0 || Target == null)
			return;

		// Smoothing acts as a half-life in seconds: after Smoothing seconds, half of the old value
		// remains.
		var exp = Mathf.Pow(2, -Time.deltaTime / Smoothing);

		var target = Target.Velocity + Target.Acceleration;
		smoothFollowVectorPass = Vector3.Lerp(target, smoothFollowVectorPass, exp);
		smoothFollowVector = Vector3.Lerp(smoothFollowVectorPass, smoothFollowVector, exp);
		// Speed is filtered from the raw magnitude on its own, so it does not drop when the
		// filtered vector cancels during a change of direction.
		smoothSpeedPass = Mathf.Lerp(target.magnitude, smoothSpeedPass, exp);
		smoothSpeed = Mathf.Lerp(smoothSpeedPass, smoothSpeed, exp);
	}

	private void LateUpdate() {
		if (Time.timeScale == 0) {
			return;
		}

		var normal = smoothFollowVector.normalized;
		var magnitude = smoothFollowVector.magnitude;

		// Tanh keeps each correction within (-1, 1) along the motion direction. The adjustments
		// set how fast speed saturates it.
		var horizonCorrection = normal * Sigmoid(magnitude * HorizonAdjustment);
		var playerCorrection = normal * Sigmoid(magnitude * PlayerAdjustment);

		// A view-space point at depth 1: the rect position is the base, and width and height scale
		// how far full motion pushes it against the motion.
		var horizonOffset = new Vector3(
			(HorizonScreenArea.x - horizonCorrection.x * HorizonScreenArea.width) * horizontalSize,
			(HorizonScreenArea.y - horizonCorrection.y * HorizonScreenArea.height) * verticalSize,
			1f);

		var playerOffset = new Vector3(
			(PlayerScreenArea.x - playerCorrection.x * PlayerScreenArea.width) * horizontalSize,
			(PlayerScreenArea.y - playerCorrection.y * PlayerScreenArea.height) * verticalSize,
			1f);

		// Pitch and yaw that turn the forward axis toward the horizon point. The yaw divides by
		// sqrt(y²+1) because that is the point's distance once pitched.
		var euler = new Vector3(
			Mathf.Atan(horizonOffset.y),
			-Mathf.Atan(horizonOffset.x / Mathf.Sqrt(horizonOffset.y * horizonOffset.y + 1)),
			0);

		transform.rotation = Quaternion.Euler(euler * Mathf.Rad2Deg);

		var speedPercentage = Sigmoid(smoothSpeed * DistanceAdjustment);
		// Interpolates in log space, so the distance moves geometrically. For example, a range of
		// 5–20 at 0.5 gives 10. Both range values must be above zero.
		var distance = Mathf.Exp(Mathf.Lerp(Mathf.Log(DistanceRange.x), Mathf.Log(DistanceRange.y), speedPercentage));

		if (Target) {
			// Backs off from the target along the rotated ray through the player screen point, so
			// the target lands on that point.
			var position = Target.Position - transform.rotation * playerOffset * distance;
			transform.position = position;
		}
	}

	private float Sigmoid(float x) {
		return (float)Math.Tanh(x);
	}
}
