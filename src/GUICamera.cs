/*
 * Keeps an orthographic GUI camera matched to the main camera's pixel size, and turns the main
 * camera off while a scene load runs.
 */
using UnityEngine;

public class GUICamera : MonoBehaviour
{
	[SerializeField]
	private Camera camera = null;

	private Rect rect = new Rect();
	private Camera cachedMaincamera;

	private void OnEnable()
	{
		this.cachedMaincamera = Camera.main;
	}

	private void Update()
	{
		if (camera == null || this.cachedMaincamera == null)
		{
			return;
		}

		this.cachedMaincamera.enabled = !LoadSceneLoader.IsLoading;

		if (this.rect == this.cachedMaincamera.pixelRect)
		{
			return;
		}
		
		if (this.cachedMaincamera.pixelRect.height == 0 || this.cachedMaincamera.pixelRect.width == 0)
		{
			return;
		}
		
		this.rect = this.cachedMaincamera.pixelRect;

		// One world unit maps to one pixel: 1920x1080 gives size 540 and position (960, 540).
		this.camera.orthographicSize = this.rect.height * 0.5f;
		
		var position = this.camera.transform.position;
		position.x = this.rect.width * 0.5f;
		position.y = this.rect.height * 0.5f;
		this.camera.transform.position = position;
	}
}
