/*
 * Shows the loading scene for at least MinDuration real seconds, then loads
 * T6SceneManager.TargetSceneName. When a T6ScreenFade exists, the load runs with activation held
 * back, the screen fades out, and only then does the scene activate. Start fades the screen in.
 * Once the target scene reports loaded, any additive scenes queued in T6SceneManager are loaded
 * and the sceneLoaded handler unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class T6LoadingScreen : T6MonoBehaviour
{
    private T6ScreenFade ScreenFade;
    public float MinDuration = 1.0f;

    public void Awake()
    {
        Time.timeScale = 1;
        ScreenFade = FindObjectOfType<T6ScreenFade>();
        SceneManager.sceneLoaded += OnSceneLoaded;
        StartCoroutine(Timer(delegate () {
            if (ScreenFade != null)
                StartCoroutine(LoadWithFadeInOut());
            else
            {
                AsyncOperation sao = (
                    SceneManager.LoadSceneAsync(T6SceneManager.TargetSceneName));
            }
        }));
                
    }

    public void Start()
    {
        if (ScreenFade != null)
        {
            ScreenFade.FadeIn(null);
        }
    }

    private IEnumerator Timer(UnityAction Completed)
    {
        // A real-time wait, so a changed timeScale does not stretch or freeze the minimum
        // duration.
        yield return new WaitForSecondsRealtime(MinDuration);
        Completed.Invoke();
    }

    private IEnumerator LoadWithFadeInOut()
    {
        AsyncOperation LoadingOperation 
            = SceneManager.LoadSceneAsync(T6SceneManager.TargetSceneName);
        if (LoadingOperation == null)
        {
            Debug.LogErrorFormat("Can not start loading target scene: {0}",
                T6SceneManager.TargetSceneName);
            yield break;
        }

        // While activation is held back, Unity stops reporting progress at 0.9, so this loop waits
        // for the load to be ready rather than for completion.
        LoadingOperation.allowSceneActivation = false;
        while(LoadingOperation.progress < 0.9f)
        {
           
            yield return null;
        }
        
        Scene LoadedScene = SceneManager.GetSceneByName(
            T6SceneManager.TargetSceneName);

        ScreenFade.FadeOut((delegate ()
        {
            // Activation happens only in the fade-out callback, so the new scene appears after the
            // screen has gone dark.
            LoadingOperation.allowSceneActivation = true;
            
        }));
    }

    public void OnSceneLoaded(Scene Scene, LoadSceneMode SceneMode)
    {
        if (Scene.name == T6SceneManager.TargetSceneName)
        {
            if (T6SceneManager.AdditiveScenesToLoad != null)
            {
                foreach(string AdditiveScene in T6SceneManager.AdditiveScenesToLoad)
                {
                    SceneManager.LoadSceneAsync(AdditiveScene, LoadSceneMode.Additive);
                    // foreach keeps walking the array it started with, so every queued scene still
                    // loads; the emptied array keeps a later load from loading them again.
                    T6SceneManager.AdditiveScenesToLoad = new string[0];
                }
            }
            // Loads of other scenes are ignored, and the handler stays subscribed until the target
            // scene arrives.
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
