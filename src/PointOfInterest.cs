/*
 * Trigger zone that switches the main camera to a point-of-interest camera when ride colliders
 * enter. It can also set a time-scale target or play a time-warp curve, and it enables an effect.
 * Once every ride collider has left, it blends back to the ride's following camera. The counter
 * makes the switch happen on the first entry and the return only at zero.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PointOfInterest : ResettableComponent {
	public Camera POICamera;

	public float FadeIn;
	public float FadeOut;

	[SerializeField]
	private AnimationCurve TimeWarp;

	[SerializeField]
	private GameObject SpecialEffect;

	[SerializeField]
	private float WarpSpeed;

	private int rideColliderCounter;

	public override void ResetComponent() {
		rideColliderCounter = 0;
	}

	private void OnDisable() {
		rideColliderCounter = 0;
		// Disabling the zone counts as everything leaving, so a living player gets the follow
		// camera back.
		CheckOutTransition();
	}

	private void OnTriggerEnter(Collider other) {
		if (other.gameObject.layer == UphillRushHash.LAYER_RIDE) {
			rideColliderCounter++;
		}

		if (rideColliderCounter == 1 && SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.Character.IsAlive) {
			// A positive WarpSpeed wins and the curve is ignored. Otherwise the blend aims at time
			// scale 1, but MainCamera applies warps after blenders, so the curve sets the time
			// scale.
			if (WarpSpeed > 0) {
				SingleSceneSingleton<LevelManager>.Instance.MainCamera.SetCamera(WarpSpeed, POICamera, FadeIn);
			} else if (TimeWarp != null) {
				SingleSceneSingleton<LevelManager>.Instance.MainCamera.WarpTime(TimeWarp);
				SingleSceneSingleton<LevelManager>.Instance.MainCamera.SetCamera(POICamera, FadeIn);
			} else {
				SingleSceneSingleton<LevelManager>.Instance.MainCamera.SetCamera(POICamera, FadeIn);
			}

			if (SpecialEffect != null) {
				SpecialEffect.SetActive(true);
			}
		}
	}

	private void OnTriggerExit(Collider other) {
		if (other.gameObject.layer == UphillRushHash.LAYER_RIDE) {
			// Never goes below zero, even when exits outnumber counted entries, such as after
			// ResetComponent zeroed the counter while the ride was inside.
			rideColliderCounter = Mathf.Max(0, rideColliderCounter - 1);
		}

		// Runs on every exit, including non-ride colliders, but only acts once the count is zero.
		CheckOutTransition();
	}

	private void CheckOutTransition() {
		if (rideColliderCounter == 0) {
			if (SingleSceneSingleton<LevelManager>.Instance == null || SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer == null) {
				return;
			}

			//Prevents camera fade back to player after death
			if (SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.Character.IsAlive) {
				SingleSceneSingleton<LevelManager>.Instance.MainCamera.SetCamera(SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.Ride.FollowingCamera, FadeOut);
			}
		}
	}
}
