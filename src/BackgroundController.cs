/*
 * Spawns TileCount copies of a background segment, one per frame after a one-frame wait. It then
 * sets the skybox and gives the background camera its height floor from the segment's ground
 * coordinate. Each Update repositions every spawned tile from the background camera's local
 * position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundController : MonoBehaviour {

	[SerializeField]
	private BackgroundSegment BackgroundSegmentPrefab;

	[SerializeField]
	private BackgroundCamera BackgroundCamera;

	[SerializeField]
	private Material Skybox;

	[SerializeField]
	private int TileCount = 3;

	private BackgroundSegment[] BackgroundInstances;

	private void Awake() {
		BackgroundInstances = new BackgroundSegment[TileCount];
	}

	private IEnumerator Start() {
		yield return null;

		for (int i = 0; i < TileCount; ++i) {
			BackgroundInstances[i] = Instantiate(BackgroundSegmentPrefab, transform, false);
			yield return null;
		}

		RenderSettings.skybox = Skybox;
		BackgroundCamera.VerticalLimit = BackgroundSegmentPrefab.GroundCoord();
	}

	private void Update() {
		for (int i = 0; i < TileCount; ++i) {
			// Start fills the slots over several frames, so empty ones are skipped until then.
			if (BackgroundInstances[i] == null)
				continue;

			BackgroundInstances[i].SetPosition(BackgroundCamera.transform.localPosition, TileCount, i);
		}
	}
}
