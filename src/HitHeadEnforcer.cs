/*
 * Any trigger entry or collision on this object's collider calls the level's physical player
 * character's OnHitHead.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class HitHeadEnforcer : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        Die();
    }

    private void OnCollisionEnter(Collision collision)
    {
        Die();
    }

    private void Die()
    {
        SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.Character.OnHitHead();
    }
}
