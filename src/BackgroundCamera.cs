/*
 * Drives a second camera that renders the distant background. Each LateUpdate it copies the main
 * camera's rotation, narrows its field of view, scales its position per axis by MovementRatio, and
 * sets a soft floor on its height at VerticalLimit. Around each of its own renders it swaps light
 * probe groups: OnPreRender turns the foreground group off and the background or editor group on,
 * and OnPostRender turns them back. BackgroundController writes VerticalLimit once the background
 * segments exist.
 */
using UnityEngine;
using UnityEngine.Purchasing.Security;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
public class BackgroundCamera : SingleSceneSingleton<BackgroundCamera> {

	public Vector3 MovementRatio;

	public Vector3 Offset;

	public float VerticalLimit;

	/// <summary>
	/// At 0.5 the main camera's field of view passes through unchanged; smaller values narrow it
	/// and larger ones widen it.
	/// </summary>
	[Range(0.01f, 0.99f)]
	public float FOVModifier = 0.5f;

	public float LimitFalloff = 2f;

	[SerializeField]
	private LightGroup BackgroundProbes;

	[SerializeField]
	private LightGroup ForegroundProbes;

	[SerializeField]
	private LightGroup EditorBGProbes;

	private new Camera camera;

	private Camera cachedMainCamera;

	private bool lowendBackground;

	protected override void Awake() {
		SetInstance(this);
		
		camera = GetComponent<Camera>();
		// OnPreRender and OnPostRender toggle all three groups without null checks, so a missing
		// group stops here instead.
		if (!BackgroundProbes || !ForegroundProbes || !EditorBGProbes) {
			throw new System.NullReferenceException("Need background, foreground and editor probes.");
		}

		// When this is true, LateUpdate stops before following the main camera, so the camera
		// keeps its placed transform but still renders.
		lowendBackground = GameController.IsLowEndDevice;
	}

	private void OnEnable() {
		cachedMainCamera = Camera.main;
	}

	private void LateUpdate() {
		// While a scene loads the camera is disabled, and OnPreRender then returns without
		// touching the probes.
		camera.enabled = !LoadSceneLoader.IsLoading;

		if (!camera.enabled)
			return;
		
		if (lowendBackground)
			return;
		
		if (cachedMainCamera == null)
			cachedMainCamera = Camera.main;
		
		if (cachedMainCamera == null)
			return;

		// The field of view as a fraction of 180 is passed through an odds-style blend. For
		// example, main 60° gives 1/3, and with modifier 0.25 that is (1/12)/(1/12+1/2) = 1/7,
		// about 25.7°.
		var viewAngle = cachedMainCamera.fieldOfView / 180f;
		var numerator = viewAngle * FOVModifier;
		var denominator = (1 - viewAngle) * (1 - FOVModifier);
		camera.fieldOfView = (numerator / (numerator + denominator)) * 180f;
		var pos = cachedMainCamera.transform.position - Offset;
		pos.x *= MovementRatio.x;
		pos.z *= MovementRatio.z;
		// Softplus floor at VerticalLimit: high values pass almost unchanged, low ones approach
		// the limit. With base 2 and the scaled height equal to the limit, it gives limit + 1.
		// LimitFalloff must be positive and not 1.
		pos.y = Mathf.Log(Mathf.Pow(LimitFalloff, pos.y * MovementRatio.y - VerticalLimit) + 1, LimitFalloff) + VerticalLimit;
		transform.localPosition = pos;
		transform.localRotation = cachedMainCamera.transform.rotation;
	}

	private void OnPreRender() {
		if (!camera.enabled)
			return;

		if (cachedMainCamera == null)
			return;
		
		ForegroundProbes.enabled = false;
		if (SingleSceneSingleton<LevelManager>.Instance != null && SingleSceneSingleton<LevelManager>.Instance.IsLevelEditor && !SingleSceneSingleton<LevelManager>.Instance.IsLevelEditorTesting) {
			EditorBGProbes.enabled = true;
			return;
		}
		
		BackgroundProbes.enabled = true;
	}

	/// <summary>
	/// This runs after every render of this camera, even when OnPreRender returned early, so the
	/// foreground probes end up enabled each frame.
	/// </summary>
	private void OnPostRender() {
		EditorBGProbes.enabled = false;
		BackgroundProbes.enabled = false;
		ForegroundProbes.enabled = true;

		if (camera.targetTexture != null) {
			// With a target texture set, blitting to null copies the rendered image to the screen.
			Graphics.Blit(camera.targetTexture, null);
		}
	}
}
