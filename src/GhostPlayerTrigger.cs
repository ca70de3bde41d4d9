/*
 * Trigger collider on the ghost that reacts once to the physical player: on contact it switches
 * itself off and starts GhostPlayer's random death animation. GhostPlayer turns the collider on
 * when the ghost finishes, turns it off on reset, and reads its state to end the break animation
 * early.
 */
using UnityEngine;

public class GhostPlayerTrigger : MonoBehaviour
{
    #region Members
    [SerializeField]
    private Collider ghostCollider = null;
    [SerializeField]
    private GhostPlayer ghostPlayer = null;
    #endregion

    #region UnityMethods
    private void OnTriggerEnter(Collider other)
    {
        if (!GetColliderState())
        {
            return;
        }

        PhysicalPlayer physPlayer = other.GetComponent<PhysicalPlayer>();

        if (!physPlayer)
        {
            return;
        }

        SetCollider(false);
        ghostPlayer.TriggerDeath();
    }
    #endregion

    #region ColliderMethods
    public void SetCollider(bool state)
    {
        ghostCollider.enabled = state;
    }
    public bool GetColliderState()
    {
        return ghostCollider.enabled;
    }
    public void SetLayer(int mask)
    {
        ghostCollider.gameObject.layer = mask;
    }
    #endregion
}
