using UnityEngine;

/// <summary>
/// Moves china's tracks representation.
/// </summary>
public class TankTracks : MonoBehaviour
{
    /// <summary>
    /// The material.
    /// </summary>
    public Material Material;
    /// <summary>
    /// The speed.
    /// </summary>
    public float Speed;

    /// <summary>
    /// tracks texture identifiers
    /// </summary>
    private int maintexShaderId = -1;
    private int normalShaderId = -1;
    private int MainTexShaderId
    {
        get
        {
            if (maintexShaderId == -1)
            {
                // Property IDs are looked up lazily once and reused each frame.
                maintexShaderId = Shader.PropertyToID("_MainTex");
            }
            return maintexShaderId;
        }
    }
    private int NormalShaderId
    {
        get
        {
            if (normalShaderId == -1)
            {
                normalShaderId = Shader.PropertyToID("_Normal");
            }
            return normalShaderId;
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        // Animates train tracks
        Material.SetTextureOffset(MainTexShaderId, new Vector2(0, Time.time * Speed));
        // Offsets the shared material asset, so every renderer using it scrolls together.
        Material.SetTextureOffset(NormalShaderId, new Vector2(0, Time.time * Speed));
    }

    /// <summary>
    /// Called when an instance gets destroyed.
    /// </summary>
    void OnDestroy()
    {
        // Resets the offset on destroy since changes to a shared material persist.
        Material.SetTextureOffset(MainTexShaderId, Vector2.zero);
        Material.SetTextureOffset(NormalShaderId, Vector2.zero);
    }
}
