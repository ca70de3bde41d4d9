/*
 * Menu background camera. It is turned off while the world map is shown; otherwise it copies the
 * main camera's projection with the off-centre terms reduced by parallaxStrength.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MainMenuBackgroundCamera : MonoBehaviour
{
	[SerializeField]
	private float parallaxStrength;

	private Camera cameraComponent;

	private Camera cachedMainCamera;

	private void Awake() {
		cameraComponent = GetComponent<Camera>();
	}

	private void OnEnable() {
		cachedMainCamera = Camera.main;
	}

	private void LateUpdate() {
		// Only writes when the state is wrong, that is, when the camera is enabled while the map
		// shows or disabled while it does not.
		if (cameraComponent.isActiveAndEnabled == Singleton<GameController>.Instance.IsShowingWorldMap) {
			cameraComponent.enabled = !Singleton<GameController>.Instance.IsShowingWorldMap;
		}

		if (cachedMainCamera == null || !cameraComponent.isActiveAndEnabled)
			return;
		
		var projectionMatrix = cachedMainCamera.projectionMatrix;
		// m02 and m12 are the horizontal and vertical lens shift. At strength 0 the view is
		// centred; at 1 the shift is copied in full.
		projectionMatrix.m02 = Mathf.Lerp(0, projectionMatrix.m02, parallaxStrength);
		projectionMatrix.m12 = Mathf.Lerp(0, projectionMatrix.m12, parallaxStrength);
       	cameraComponent.projectionMatrix = projectionMatrix;
	}
}
