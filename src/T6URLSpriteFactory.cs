using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// URL sprite factory.
/// Used for getting sprite from URL.
/// </summary>
public class T6URLSpriteFactory<T> : T6ResourceFactory<T> where T : UnityEngine.Object
{
    /// <summary>
    /// The path is handed straight to the download coroutine, so any address the web request module
    /// accepts works here.
    /// </summary>
    protected override void LoadInternal(string Path, UnityEngine.Events.UnityAction<T> Callback)
    {
        // Coroutines run on the manager singleton, so a download keeps going after the caller is
        // destroyed, as long as the manager lives.
        T6ResourceFactoryManager.Instance.StartCoroutine(
            DownloadImage(Path, Callback)
        );
    }

    /// <summary>
    /// Downloads the image.
    /// </summary>
    /// <returns>The image.</returns>
    /// <param name="URL">UR.</param>
    private IEnumerator DownloadImage(string URL, UnityEngine.Events.UnityAction<T> Callback)
    {
        // The request starts as soon as it is constructed.
        WWW www = new WWW(URL);

        // Yielding the request resumes this coroutine only once the download has finished, whether
        // it succeeded or failed.
        yield return www; // Async

        if (!string.IsNullOrEmpty(www.error))
        {
            Callback(null);
            yield break;
        }

        // The sprite covers the whole texture with its pivot at the centre, so a 256 by 128 image
        // gives a Rect of (0, 0, 256, 128).
        Sprite Sprite = Sprite.Create(
            www.texture,
            new Rect(0, 0, www.texture.width, www.texture.height),
            new Vector2(0.5f, 0.5f)
        );

        // A cast with "as" yields null when T is not Sprite or a base of it, so the callback then
        // gets null.
        Callback(Sprite as T);
    }
}
