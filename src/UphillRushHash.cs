/*
 * Holds shader property IDs, layer indices and animator name hashes, each computed once by a
 * static readonly initializer, so callers can pass ints instead of strings to Unity calls.
 */
using UnityEngine;

public class UphillRushHash 
{
	/* SHADERS */
	public static readonly int SHADER_UNIVERSALFLAME = Shader.PropertyToID("_UniversalFlame");
	public static readonly int SHADER_REALTIME = Shader.PropertyToID("_RealTime");
	public static readonly int SHADER_PROBE_TEXTURE = Shader.PropertyToID("_PROBE_TEXTURE");

	public static readonly int SHADER_GLOBAL_COLOR = Shader.PropertyToID("_GLOBAL_COLOR");
	public static readonly int SHADER_GLOBAL_TRILIGHT0 = Shader.PropertyToID("_GLOBAL_TRILIGHT0");
	public static readonly int SHADER_GLOBAL_TRILIGHT1 = Shader.PropertyToID("_GLOBAL_TRILIGHT1");
	public static readonly int SHADER_GLOBAL_TRILIGHT2 = Shader.PropertyToID("_GLOBAL_TRILIGHT2");

	public static readonly int SHADER_GHOST_FADE = Shader.PropertyToID("_GhostFade");

	/* MATERIALS */
	public static readonly int MATERIAL_TINTCOLOR = Shader.PropertyToID("_TintColor");

	/* LAYERS */
	public static readonly int LAYER_TRACK = LayerMask.NameToLayer("Track");
	/// <summary>
	/// LayerMask.NameToLayer returns -1 for a layer name missing from the project settings, so
	/// renaming a layer leaves -1 here.
	/// </summary>
	public static readonly int LAYER_OBSTACLE = LayerMask.NameToLayer("Obstacle"); 
	public static readonly int LAYER_DESTRUCTIBLE = LayerMask.NameToLayer("Destructible");
	/// <summary>
	/// These are layer indices, not masks: use 1 &lt;&lt; LAYER_CHARACTER where a LayerMask is
	/// expected.
	/// </summary>
	public static readonly int LAYER_CHARACTER = LayerMask.NameToLayer("Character");
	public static readonly int LAYER_RIDE = LayerMask.NameToLayer("Ride");
	public static readonly int LAYER_UI = LayerMask.NameToLayer("UI");
	public static readonly int LAYER_GHOST = LayerMask.NameToLayer("Ghost");


	/* TAGS */
	public static readonly string TAG_IGNORE_FORCES = "IgnoreForces";

	/* ANIMATIONS / CLIPS */
	public static readonly int ANIMATION_BLINK = Animator.StringToHash("Blink");
	/// <summary>
	/// StringToHash is case-sensitive, so these must match the Animator names exactly.
	/// </summary>
	public static readonly int ANIMATION_HAIR = Animator.StringToHash("WavingHair");
	public static readonly int ANIMATION_ANIMATION = Animator.StringToHash("Animation");
}
