/*
 * Debug helper. After a one-frame wait it blends the main camera to Cameras[active] over one
 * second. The C key moves to the next camera and the S key starts a shake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestCameras : MonoBehaviour {

	public Camera[] Cameras;
	public int active;

	private IEnumerator Start() {
		// By the next frame every Start has run, including MainCamera's, which registers it with
		// LevelManager.
		yield return null;
		SetCamera();
	}

	private void Update() {
		if (Input.GetKeyDown(KeyCode.C)) {
			// Wraps to the first camera. An empty array makes the modulo throw.
			active = (active + 1) % Cameras.Length;
			SetCamera();
		}
		if (Input.GetKeyDown(KeyCode.S)) {
			// Amplitude 50°, frequency 10, attack 50, falloff 10 on all axes.
			var shaker = new MainCamera.Shaker(50, 10, 50, 10);
			SingleSceneSingleton<LevelManager>.Instance.MainCamera.Shake(shaker);
		}
	}

	private void SetCamera() {
		SingleSceneSingleton<LevelManager>.Instance.MainCamera.SetCamera(Cameras[active], 1, MainCamera.Blender.FadeCurve.Smooth);
	}
}
