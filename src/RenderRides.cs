/*
 * Renders every prefab in Rides to a PNG with a transparent background. Render frames one instance
 * at a time, MakeSnapShot captures it on black and on white, and CalculateOutputTexture derives
 * alpha from the difference. The three textures are shared by every ride, so each snapshot
 * completes before the next ride is framed.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public sealed class RenderRides : MonoBehaviour
{
	[SerializeField]
	private GameObject[] Rides;
	[SerializeField]
	private Transform Pivot;
	[SerializeField]
	private Camera WhiteBGCamera;
	[SerializeField]
	private Camera BlackBGCamera;
	[SerializeField]
	private float distance = 2.0f;

	private Texture2D textureWhite;
	private Texture2D textureBlack;
	private Texture2D textureTransparentBackground;
	
	private void Start()
	{
		// Screen-sized because RenderCamToTexture reads back the whole screen rectangle into these
		// textures.
		this.textureWhite = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		this.textureBlack = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		this.textureTransparentBackground = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);

		this.WhiteBGCamera.backgroundColor = Color.white;
		this.BlackBGCamera.backgroundColor = Color.black;

		this.StartCoroutine(this.Render());
	}
	private IEnumerator Render()
	{
		for(int i = 0; i < Rides.Length; ++i)
		{
			GameObject newRide = Instantiate(Rides[i]);
			MeshRenderer[] renderers = newRide.GetComponentsInChildren<MeshRenderer>();
			SkinnedMeshRenderer[] skinnedMeshRenderers = newRide.GetComponentsInChildren<SkinnedMeshRenderer>();
			Ride rideComponent = newRide.GetComponent<Ride>();
			if (rideComponent == null)
			{
				Debug.LogError("Ńo ride component was foound in this ride! ");
				continue;
			}
			rideComponent.FollowingCamera = null;
			Bounds newBounds = new Bounds();

			// MeshRenderer bounds win; skinned bounds count only when there are none, and with
			// neither the bounds stay zero-sized at the origin.
			if (renderers.Length > 0)
			{
				newBounds = renderers[0].bounds;
				for (int j = 1; j < renderers.Length; j++)
				{
					newBounds.Encapsulate(renderers[j].bounds);
				}
			}
			else if (skinnedMeshRenderers.Length > 0)
			{
				newBounds = skinnedMeshRenderers[0].bounds;
				for (int j = 1; j < skinnedMeshRenderers.Length; j++)
				{
					newBounds.Encapsulate(skinnedMeshRenderers[j].bounds);
				}
			}
			float radius = newBounds.extents.magnitude;
			radius = (newBounds.extents.x + newBounds.extents.y) * Mathf.Sin((45.0f * Mathf.PI) / 180.0f);
			Pivot.position = newBounds.center;
			// The divisor is half the field of view in radians: at 60° it is about 0.524, so
			// radius 1 and distance 2 put the camera about 3.82 units back.
			WhiteBGCamera.transform.localPosition = Vector3.back * radius * distance / ((Mathf.PI / 180.0f) * WhiteBGCamera.fieldOfView / 2);
			BlackBGCamera.transform.localPosition = Vector3.back * radius * distance / ((Mathf.PI / 180.0f) * BlackBGCamera.fieldOfView / 2);
			yield return CoroutineUtil.WaitForSeconds(0.4f);
			this.MakeSnapShot(Rides[i].name);
			yield return CoroutineUtil.WaitForSeconds(0.1f);
			Destroy(newRide);
		}
	}

	private void RenderCamToTexture(Camera cam, Texture2D tex)
	{
		// Enabled only for this manual render, so the camera draws nothing on ordinary frames.
		cam.enabled = true;
		cam.Render();

		tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tex.Apply();
		cam.enabled = false;
	}
	private void CalculateOutputTexture()
	{
		for (int y = 0; y < this.textureTransparentBackground.height; y++)
		{
			for (int x = 0; x < this.textureTransparentBackground.width; x++)
			{
				// Red alone measures coverage: an opaque pixel matches on both backgrounds (alpha
				// 1), a clear one reads 1 on white and 0 on black (alpha 0); 0.75 and 0.25 give
				// alpha 0.5.
				float alpha = textureWhite.GetPixel(x, y).r - textureBlack.GetPixel(x, y).r;
				alpha = 1.0f - alpha;
				Color color;
				if (alpha == 0)
				{
					color = Color.clear;
				}
				else
				{
					// On black a pixel is its colour scaled by alpha, so dividing recovers the
					// colour, e.g. 0.25 / 0.5 = 0.5; the alpha this division produces is replaced
					// on the next line.
					color = textureBlack.GetPixel(x, y) / alpha;
				}
				color.a = alpha;
				this.textureTransparentBackground.SetPixel(x, y, color);
			}
		}
	}

	private void MakeSnapShot(string name)
	{
		RenderCamToTexture(BlackBGCamera, textureBlack);
		RenderCamToTexture(WhiteBGCamera, textureWhite);

		CalculateOutputTexture();

		// Named after the prefab rather than the instance, so repeated runs overwrite the same
		// file.
		string outputPath = Path.Combine(Application.persistentDataPath, string.Format("{0}.png", name));
		var bytes = textureTransparentBackground.EncodeToPNG();
		System.IO.File.WriteAllBytes(outputPath, bytes);

		Debug.LogFormat("Screenshot saved at \"{0}\"", outputPath);
	}

}
