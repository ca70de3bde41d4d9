using UnityEngine;

/// <summary>
/// The level editor's move handle: shown while a piece is selected, it stays on the selected
/// piece's pivot.
/// </summary>
public class Manipulator : MonoBehaviour
{
    public static Manipulator Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        LateUpdate();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if (Piece.Selected != null)
            transform.position = Piece.Selected.PivotPosition;
    }
}
