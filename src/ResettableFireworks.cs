/// <summary>
/// Listens for session stop and sets the underlying GameObject inactive.
/// </summary>
public class ResettableFireworks : ResettableComponent
{
    [UnityEngine.SerializeField] private string SoundEffect;

    /// <summary>
    /// Play firework SFX when firework prefab is enabled
    /// </summary>
    private void OnEnable()
    {
        // Plays on every enable, so each reactivation after ResetComponent plays the sound again.
        AudioController.Play(SoundEffect);
    }

    /// <summary>
    /// Deactivate the gameObject in response to SESSION_STOPPED messages.
    /// </summary>
    public override void ResetComponent()
    {
        // Only deactivates; the object is kept for reuse, not destroyed.
        gameObject.SetActive(false);
    }
}
