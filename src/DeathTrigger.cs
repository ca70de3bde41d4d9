/*
 * Kills the level's player when a player collider touches this, either solidly or as a trigger.
 */
using UnityEngine;

public class DeathTrigger : MonoBehaviour
{
    void OnCollisionEnter(Collision other)
    {
        if (other.collider.GetComponentInParent<PhysicalPlayer>())
        {
            // The level manager's player dies, not the collider's.
            SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.Character.OnHitHead();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<PhysicalPlayer>())
        {
            SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.Character.OnHitHead();
        }
    }
}
