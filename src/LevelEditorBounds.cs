using UnityEngine;

/// <summary>
/// The area of the level editor pieces may be placed in (x and y, in world units); pieces are
/// clamped into it and the built track is centred on its height.
/// </summary>
public class LevelEditorBounds : MonoBehaviour
{
    public static LevelEditorBounds Instance { get; private set; }

    public Rect Bounds = new Rect(-100f, -50f, 1000f, 100f);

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
