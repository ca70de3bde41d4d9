/*
 * Before its camera renders, stretches the assigned texture over the whole screen as a backdrop;
 * does nothing when no texture is set.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Backdrop : MonoBehaviour {
    #region Inspector Fields

    [SerializeField]
    Texture Texture;

    #endregion

    #region Methods

    void OnPreRender() {
        if (!Texture) {
			return;
		}

		GL.PushMatrix();
		// Bottom is Screen.height and top is 0, so y runs downward to match the Rect below; the
		// push and pop restore the camera's own matrices.
		GL.LoadPixelMatrix(0.0f, Screen.width, Screen.height, 0.0f);
		Graphics.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), Texture);
		GL.PopMatrix();
	}

    #endregion
}
