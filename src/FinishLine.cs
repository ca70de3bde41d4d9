/// <summary>
/// Wins the level on any entry, bypassing the checkpoint logic.
/// </summary>
public sealed class FinishLine : CheckPoint
{
  public override void OnTriggerEnter(UnityEngine.Collider other)
  {
    SingleSceneSingleton<LevelManager>.Instance.OnWinGame();
  }
}
