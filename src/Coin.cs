/*
 * Switches a coin's material and pickup effect between the normal and doubled looks when the level
 * manager raises its coin material event. Endless mode skips both capture and subscription.
 */
using UnityEngine;

[RequireComponent(typeof(Pickup))]
public class Coin : MonoBehaviour
{
  [SerializeField] MeshRenderer meshRenderer;
  [Header("References")]
  [SerializeField] Material coinNormal;
  [SerializeField] Material coinDoubled;
  [SerializeField] GameObject pickupEffectDoubled;
  [SerializeField] Pickup pickupScript;
  GameObject pickupEffectOld;
  /// <summary>
  /// Prevents a double subscription and an unsubscribe with no subscription; subscribing needs a
  /// LevelManager to exist at enable time.
  /// </summary>
  bool hasAddedEvent;
  bool doubledEffectIsActive;

  void Awake()
  {
    if (Singleton<GameController>.Instance.IsEndlessMode())
      return;

    if (pickupScript == null)
      pickupScript = GetComponent<Pickup>();
    // Captured so that turning doubling off can restore it.
    pickupEffectOld = pickupScript.PickupEffect;
  }

  void OnEnable()
  {
    if (hasAddedEvent)
      return;

    if (Singleton<GameController>.Instance.IsEndlessMode())
      return;

    if (SingleSceneSingleton<LevelManager>.Exists)
    {
      SingleSceneSingleton<LevelManager>.Instance.onCoinMaterialsUpdate += OnCoinMaterialRefresh;
      hasAddedEvent = true;
    }
  }

  void OnDisable()
  {
    if (!hasAddedEvent)
      return;

    if (SingleSceneSingleton<LevelManager>.Exists)
    {
      SingleSceneSingleton<LevelManager>.Instance.onCoinMaterialsUpdate -= OnCoinMaterialRefresh;
      hasAddedEvent = false;
    }
  }

  void OnCoinMaterialRefresh(bool enableDoubledEffect)
  {
    // A repeated event with the same state does nothing.
    if (doubledEffectIsActive == enableDoubledEffect)
      return;

    doubledEffectIsActive = enableDoubledEffect;

    meshRenderer.material = enableDoubledEffect ? coinDoubled : coinNormal;
    pickupScript.PickupEffect = enableDoubledEffect ? pickupEffectDoubled : pickupEffectOld;
  }
}
