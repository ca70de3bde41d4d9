using UnityEngine;

/// <summary>
/// A character asset: the prefab spawned for it, its body type (which picks the IK type) and the
/// materials put on its skin.
/// </summary>
public class CharacterScriptable : ScriptableObject
{
    public GameObject Prefab;
    public BodyType BodyType;
    public Material[] Materials;
}
