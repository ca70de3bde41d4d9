using UnityEngine;

/// <summary>
/// Helpers over a GameObject's hierarchy.
/// </summary>
public static class GameObjectExtension
{
    /// <summary>
    /// Puts the object and every child below it on the layer.
    /// </summary>
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// The first object below this one (searched depth first) with the name, or null.
    /// </summary>
    public static GameObject FindChildWithName(this GameObject gameObject, string name)
    {
        foreach (Transform child in gameObject.transform)
        {
            if (child.name == name)
            {
                return child.gameObject;
            }
            GameObject found = child.gameObject.FindChildWithName(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
