using UnityEngine;

/// <summary>
/// The level editor's camera; TrackManager moves it to the start piece when a track loads.
/// </summary>
public class LevelEditorCamera : MonoBehaviour
{
    public static LevelEditorCamera Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
