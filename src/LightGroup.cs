/*
 * Pushes one scene's lighting setup into global shader values and RenderSettings. UpdateProbes
 * sets the probe texture when one is assigned, the global color, and three ambient colors blended
 * from white by AmbientStrength. It also sets the skybox and the fog values. UpdateProbes runs on
 * enable, on inspector edits, and every frame outside play mode, since the class executes in edit
 * mode. During play, code that changes the fields, such as LightGroupFader, must call it to apply
 * them.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightGroup : SingleSceneSingleton<LightGroup> {
    #region Inspector Fields

    public Texture2D ProbeTexture;
    public Material Skybox;

    [Header("Fog Settings")]
    public bool IsFogEnabled;
    public Color FogColor;
    public float FogStartDistance;
    public float FogEndDistance;
    public float FogDensity;
    public FogMode FogMode = FogMode.Linear;

    [Header("Ambient Color")]
    [ColorUsage(true, true, 0f, 2f, 1f, 1f)]
    public Color GlobalColor = Color.white;
    [ColorUsage(true, true, 0f, 2f, 1f, 1f)]
    public Color SkyColor = Color.white;
    [ColorUsage(true, true, 0f, 2f, 1f, 1f)]
    public Color EquatorColor = Color.white;
    [ColorUsage(true, true, 0f, 2f, 1f, 1f)]
    public Color GroundColor = Color.white;
    [Range(0, 1)]
    public float AmbientStrength = 0.15f;

    #endregion

    #region Methods
    /// <summary>
    /// Update the probe texture, ambient color, skybox and fog settings
    /// </summary>
    public void UpdateProbes() {
        // With no probe texture assigned, whatever global texture was set before stays in place.
        if (ProbeTexture != null) {
            Shader.SetGlobalTexture(UphillRushHash.SHADER_PROBE_TEXTURE, ProbeTexture);
        }

        Shader.SetGlobalColor(UphillRushHash.SHADER_GLOBAL_COLOR, GlobalColor);
        // Each ambient color moves from white toward its target by AmbientStrength. With 0.15, a
        // black SkyColor gives 0.85 grey; with 0, all three are white.
        Shader.SetGlobalColor(UphillRushHash.SHADER_GLOBAL_TRILIGHT0, Color.Lerp(Color.white, SkyColor, AmbientStrength));
        Shader.SetGlobalColor(UphillRushHash.SHADER_GLOBAL_TRILIGHT1, Color.Lerp(Color.white, EquatorColor, AmbientStrength));
        Shader.SetGlobalColor(UphillRushHash.SHADER_GLOBAL_TRILIGHT2, Color.Lerp(Color.white, GroundColor, AmbientStrength));

        RenderSettings.skybox = Skybox;
        RenderSettings.fog = IsFogEnabled;
        RenderSettings.fogColor = FogColor;
        RenderSettings.fogMode = FogMode;
        RenderSettings.fogStartDistance = FogStartDistance;
        RenderSettings.fogEndDistance = FogEndDistance;
        RenderSettings.fogDensity = FogDensity;
    }

    protected override void Awake() {
        // Only registers this instance; the base Awake is not called.
        SetInstance(this);
    }

    void OnEnable() {
        UpdateProbes();
    }

    void Update() {
        // In play mode this per-frame refresh is skipped.
        if (!Application.isPlaying) {
            UpdateProbes();
        }
    }

    void OnValidate() {
        UpdateProbes();
    }

    #endregion
}
