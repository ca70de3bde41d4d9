using UnityEngine;

/// <summary>
/// A level on the world map. WorldController sets Locked when it initialises; the node's button
/// hands the tap to the world controller.
/// </summary>
public class WorldLevelNode : MonoBehaviour
{
    [SerializeField] private int identifier;
    [SerializeField] private GameObject objectLocked;

    private bool locked;

    public int Identifier { get { return identifier; } }

    public bool Locked
    {
        get { return locked; }
        set
        {
            locked = value;
            if (objectLocked != null)
                objectLocked.SetActive(value);
        }
    }

    public void OnNodeClicked()
    {
        if (WorldController.Instance != null)
            WorldController.Instance.OnNodeClicked(this);
    }
}
