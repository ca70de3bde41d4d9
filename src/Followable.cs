/*
 * Reads its own world position every frame and estimates velocity and acceleration from the
 * differences. Each new estimate is blended with the previous value using an exponential weight.
 * FollowingCamera reads these values to lead its target.
 */
using UnityEngine;

public class Followable : MonoBehaviour {

	public float Smoothing = 0.1f;

	private Vector3 m_Position;

	private Vector3 m_Velocity;

	private Vector3 m_Acceleration;

	public Vector3 Position {
		get {
			return m_Position;
		}
	}

	public Vector3 Velocity {
		get {
			return m_Velocity;
		}
	}

	public Vector3 Acceleration {
		get {
			return m_Acceleration;
		}
	}

	private void Start() {
		m_Position = transform.position;
	}

	private void Update() {
		// Skipping paused or zero-length frames avoids dividing by a zero deltaTime below.
		if (Time.timeScale == 0f || Time.deltaTime == 0f)
			return;

		// The share of the old value that is kept. For example, dt 0.016 and Smoothing 0.1 keep
		// about 0.85. Smoothing of 0 or less uses the raw estimate.
		var expOut = Smoothing > 0 ? Mathf.Exp(-(Time.deltaTime / Smoothing)) : 0;
		var pos = transform.position;
		var vel = Vector3.Lerp((pos - m_Position) / Time.deltaTime, m_Velocity, expOut);
		// This uses the new smoothed velocity, so it must run before m_Velocity is overwritten.
		var acc = Vector3.Lerp((vel - m_Velocity) / Time.deltaTime, m_Acceleration, expOut);

		m_Acceleration = acc;
		m_Velocity = vel;
		m_Position = pos;
	}
}
