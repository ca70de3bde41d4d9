using System.Collections;
using UnityEngine;


public class Bootstrap : MonoBehaviour
{
    [SerializeField]
    private GameObject RestartPopup;

    [SerializeField]
    private bool LOGGING = true;

    private IEnumerator Start()
    {
        // Dropping stack traces from plain log messages keeps logging cheap on device.
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        // Waits one frame before starting the bundle preload.
        yield return null;
        StartCoroutine(Singleton<AssetBundleLoader>.Instance.PreloadAllAsync((bool Success) =>
        {
            if (Success)
            {
                LoadMenu();
            }
            else
            {
                // Something happened, e.g. the bundles couldn't be found. 
                // This can happen due to a corrupted install. Best choice is to quit the app.
                PopupUtil.Show("installIsCorrupt", true, null, null, OnClickedOkIsCorrupt);
            }
        }
        ));
    }

    public void LoadMenu()
    {
        // Menu bundles load only after the preload succeeds; bundles already loaded are skipped by
        // the loader.
        StartCoroutine(Singleton<AssetBundleLoader>.Instance.LoadAsync((bool Success) =>
        {
            if (Success)
            {
                TSSceneManager.LoadScene("LaunchScene");
            }
            else
            {
                // Something happened, e.g. the bundles couldn't be found. 
                // This can happen due to a corrupted install. Best choice is to quit the app.
                PopupUtil.Show("installIsCorrupt", true, null, null, OnClickedOkIsCorrupt);
            }
        }
        , AssetBundleLoader.MenuBundleNames));
    }

    public void OnClickedOkIsCorrupt()
    {
        // Quitting is the only way out because the app cannot run without its bundles.
        Application.Quit();
    }
}
