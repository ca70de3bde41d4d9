using TSGUI;

/// <summary>
/// The world map's "unlock all worlds" offer screen; the level selection screen pushes it, its
/// contents are set up in the scene.
/// </summary>
public class IAPUnlockAllWorldsView : TSViewController
{
}
