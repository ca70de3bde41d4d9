/*
 * Other code queues three kinds of effect here: blenders that pull the blend transform, field of
 * view and time scale toward another camera; shakers that add decaying Perlin-noise rotation; and
 * time warps that drive Time.timeScale from curves. LateUpdate applies all three and drops
 * finished entries, and Reset clears them and restores the time scale. The camera registers with
 * LevelManager in Start and asks TrackManager for piece culling before each cull.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class MainCamera : MonoBehaviour {
	[SerializeField]
	private Transform blendTransform;

	[SerializeField]
	private Transform shakeTransform;

	public AnimationCurve deathTimeWarp;
	public AnimationCurve failTimeWarp;

	public Camera Camera;

	/// <summary>
	/// Blenders run in the order they were added, so later ones override earlier ones each frame.
	/// </summary>
	private List<Blender> blenders = new List<Blender>();
	private List<Shaker> shakers = new List<Shaker>();

	public float PieceXCullViewDistanceMargin = 2;
	public float MinimumXCullDistance = 10;

	private List<TimeWarp> timeWarps = new List<TimeWarp>();

	/// <summary>
	/// warpSpeed is the time scale the blend eases toward. A fade of 0 snaps on the first
	/// LateUpdate.
	/// </summary>
	public void SetCamera(float warpSpeed, Camera target, float fade = 0, Blender.FadeCurve curve = Blender.FadeCurve.Smooth) {
		blenders.Add(new Blender(warpSpeed, target, fade, curve));
	}

	public void SetCamera(Camera target, float fade = 0, Blender.FadeCurve curve = Blender.FadeCurve.Smooth) {
		SetCamera(1f, target, fade, curve);
	}

	public void Shake(Shaker shaker) {
		shakers.Add(shaker);
	}

	public void WarpTime(AnimationCurve timeCurve) {
		if (timeCurve == null) {
			Debug.LogWarning("timeCurve == null");
			return;
		}

		if (timeCurve.length >= 2) {
			timeWarps.Add(new TimeWarp(timeCurve));
		}
	}

	public void Reset() {
		Singleton<GameController>.Instance.ResetTimeScale();
		blenders.Clear();
		shakers.Clear();
		timeWarps.Clear();
	}

	private void Awake() {
		Camera = GetComponent<Camera>();
	}

	private void Start() {
		SingleSceneSingleton<LevelManager>.Instance.MainCamera = this;
	}

	private void OnPreCull() {
		if (TrackManager.Instance != null) {
			TrackManager.Instance.UpdatePieceCulling(this);
		}
	}

	private void LateUpdate() {
		// Holds the highest index whose blend finished. The entries before it are removed, but the
		// finished one stays and keeps pinning the camera. For example, with three blenders and
		// index 2 done, indexes 0 and 1 go.
		int blenderEnded = 0;
		int blendersCount = blenders.Count;
		for (int i = 0; i < blendersCount; i++) {
			if (blenders[i].Blend(ref Camera, blendTransform))
				blenderEnded = i;
		}
		if (blenderEnded > 0)
			blenders.RemoveRange(0, blenderEnded);

		// The rotation is rebuilt from identity each frame so shakes do not pile up. Walking
		// backwards lets finished shakers be removed inside the loop.
		shakeTransform.localRotation = Quaternion.identity;
		for (int i = shakers.Count - 1; i >= 0; --i) {
			shakeTransform.localRotation *= shakers[i].Evaluate();
			if (shakers[i].IsDone) {
				shakers.RemoveAt(i);
			}
		}

		if (timeWarps.Count > 0) {
			// Active warps multiply, so two at 0.5 give 0.25. When the last warp ends, its final
			// value stays as the time scale until something else sets it.
			float totalWarp = 1;

			for (int i = timeWarps.Count - 1; i >= 0; --i) {
				var warp = timeWarps[i];
				totalWarp *= warp.Evaluate();

				if (warp.IsDone) {
					timeWarps.RemoveAt(i);
				}
			}

			if (SingleSceneSingleton<LevelManager>.Instance == null || SingleSceneSingleton<LevelManager>.Instance.GameState != GameState.Paused) {
				Time.timeScale = totalWarp;
				// The physics step follows the time scale, capped at 1/60 s: scale 0.5 gives
				// 0.005, and scale 3 is capped at about 0.0167.
				Time.fixedDeltaTime = Mathf.Min(totalWarp * 0.01f, 0.01666667f);
			}
		}
	}

	public class Blender {
		public enum FadeCurve {
			Linear = 0,
			EaseIn,
			EaseOut,
			Smooth
		}

		public float WarpSpeed;
		public Camera Camera;

		public float FadeDuration;
		public float FadeStartTime;

		public FadeCurve Curve;

		public Blender(float warpSpeed, Camera camera, float fadeDuration, FadeCurve curve) {
			WarpSpeed = warpSpeed;
			Camera = camera;

			FadeDuration = fadeDuration;
			Curve = curve;

			FadeStartTime = Time.time;
		}

		/// <summary>
		/// Returns true once the fade is complete. It returns false when either camera is null.
		/// </summary>
		public bool Blend(ref Camera target, Transform blendTransform) {
			if (Camera == null || target == null) {
				return false;
			}

			float alpha;

			if (FadeDuration > 0) {
				alpha = ApplyCurve(Mathf.Clamp01((Time.time - FadeStartTime) / FadeDuration), Curve);
			} else {
				alpha = 1;
			}

			// Each frame this lerps from the current pose, so the approach compounds ahead of the
			// curve and lands exactly when alpha reaches 1.
			blendTransform.position = Vector3.Lerp(blendTransform.position, Camera.transform.position, alpha);
			blendTransform.rotation = Quaternion.Slerp(blendTransform.rotation, Camera.transform.rotation, alpha);
			target.fieldOfView = Mathf.Lerp(target.fieldOfView, Camera.fieldOfView, alpha);

			if (SingleSceneSingleton<LevelManager>.Instance != null
				&& SingleSceneSingleton<LevelManager>.Instance.GameState != GameState.Paused) {
				Time.timeScale = Mathf.Lerp(Time.timeScale, WarpSpeed, alpha);
			}

			return alpha == 1;
		}

		/// <summary>
		/// Linear falls through to the default. Smooth is x²/(x²+(1−x)²): 0.25 maps to 0.1 and 0.5
		/// to 0.5.
		/// </summary>
		private float ApplyCurve(float x, FadeCurve curve) {
			switch (curve) {
				default: {
						return x;
					}
				case FadeCurve.EaseIn: {
						return x * x;
					}
				case FadeCurve.EaseOut: {
						return 1 - (1 - x) * (1 - x);
					}
				case FadeCurve.Smooth: {
						return x * x / (x * x + (1 - x) * (1 - x));
					}
			}
		}
	}

	public class Shaker {
		/// <summary>
		/// A shake is finished once its decayed amplitude vector is shorter than 0.5 degrees.
		/// </summary>
		private const float threshold = 0.5f;

		public Vector3 Amplitude;
		public Vector3 Frequency;
		public float Attack;
		public float Falloff;
		public float StartTime;
		public float Offset;

		public bool IsDone;

		public Shaker(float amplitude = 50, float frequency = 15, float attack = 50, float falloff = 10)
			: this(new Vector3(amplitude, amplitude, amplitude), new Vector3(frequency, frequency, frequency), attack, falloff) {
		}

		public Shaker(Vector3 amplitude, Vector3 frequency, float attack, float falloff) {
			Amplitude = amplitude;
			Frequency = frequency;
			Attack = attack;
			Falloff = falloff;
			StartTime = Time.time;
			// A random start in the noise so shakers running at the same time do not move in step.
			Offset = UnityEngine.Random.value * 100;
			IsDone = false;
		}

		public Quaternion Evaluate() {
			var time = Time.time - StartTime;
			// Halves every 1/Falloff seconds. With the defaults, a magnitude of about 86.6 drops
			// under the threshold after about 0.74 s. IsDone is checked before the attack ramp is
			// applied.
			var amplitude = Mathf.Pow(2, -time * Falloff) * Amplitude;

			if (amplitude.magnitude < threshold) {
				IsDone = true;
			}

			// Ramps the shake in from zero; with Attack 50 it reaches about 97% after 0.1 s.
			amplitude *= 1 - Mathf.Pow(2, -time * Attack);

			// Noise is centred around zero and read in degrees. Separate rows keep the three axes
			// uncorrelated.
			return Quaternion.Euler(
				(Mathf.PerlinNoise(Offset + Time.time * Frequency.x, 0) - 0.5f) * amplitude.x,
				(Mathf.PerlinNoise(Offset + Time.time * Frequency.y, 1) - 0.5f) * amplitude.y,
				(Mathf.PerlinNoise(Offset + Time.time * Frequency.z, 2) - 0.5f) * amplitude.z
			);
		}
	}

	public class TimeWarp {
		public AnimationCurve Curve;
		public float StartTime;
		public bool IsDone;

		public TimeWarp(AnimationCurve curve) {
			Curve = curve;
			// This sets the wrap modes on the caller's curve object itself, so values past either
			// end hold the end key.
			Curve.preWrapMode = WrapMode.ClampForever;
			Curve.postWrapMode = WrapMode.ClampForever;
			// Progress uses unscaled time so the warp is not slowed by the time scale it sets.
			StartTime = Time.unscaledTime;
		}

		public float Evaluate() {
			var time = Time.unscaledTime - StartTime;

			// Marked done once past the last key. The clamped end value is still returned on that
			// frame.
			if (time > Curve.keys[Curve.keys.Length - 1].time) {
				IsDone = true;
			}

			return Curve.Evaluate(time);
		}
	}
}
