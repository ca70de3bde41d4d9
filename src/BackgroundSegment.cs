/*
 * A repeating background tile that is as wide as the x distance between its Start and End markers.
 * Given the camera position, SetPosition picks the slot this instance should take so that
 * tileCount interleaved copies cover the view. It then places the tile at that slot's step,
 * shifted by TrackSpaceOrigin.
 */
using UnityEngine;

public class BackgroundSegment : MonoBehaviour {

	[SerializeField]
	private Transform Start;

	[SerializeField]
	private Transform End;

	[SerializeField]
	private Transform TrackSpaceOrigin;

	[SerializeField]
	private GameObject StaticObjectsContainer;

	private void Awake() {
		StaticBatchingUtility.Combine(StaticObjectsContainer);
	}

	public float GroundCoord() {
		return Start.localPosition.y - TrackSpaceOrigin.localPosition.y;
	}

	public void SetPosition(Vector3 cameraPosition, int tileCount, int offset) {
		var width = End.localPosition.x - Start.localPosition.x;
		var oPos = cameraPosition - (Start.localPosition - TrackSpaceOrigin.localPosition);
		// Each instance only takes slots equal to -offset modulo tileCount. For example, tileCount
		// 3, offset 1 and a camera 4.2 widths along gives floor(2.067)·3 − 1 = 5.
		var index = Mathf.FloorToInt(((oPos.x / width - 0.5f + offset) / tileCount) + 0.5f) * tileCount - offset;

		SetPosition(index);
	}

	public void SetPosition(int index) {
		var position = index * (End.localPosition - Start.localPosition) - (TrackSpaceOrigin.localPosition);
		if (transform.localPosition != position) {
			transform.localPosition = position;
		}
	}

}
