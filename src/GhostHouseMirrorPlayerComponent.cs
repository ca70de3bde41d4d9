/*
 * Swaps the player's visible body for a skeleton instance. Awake registers a player-init callback
 * that finds or adds a T6MonoBehaviour on the physical player to act as SkeletonParent. It also
 * caches the GhoustHouseMirrorHips child as PlayerHips. Activate needs that parent to be set
 * already: it creates one SkeletonClass instance, places it from the hips, and disables the
 * skinned mesh renderers under the parent. Deactivate turns those renderers back on and destroys
 * the instance.
 */
using UnityEngine;
using UnityEngine.Events;

public class GhostHouseMirrorPlayerComponent : T6MonoBehaviour
{
    #region Variables

    public GameObject SkeletonClass;
    private GameObject Skeleton;
    private T6MonoBehaviour SkeletonParent;
    private T6MonoBehaviour PlayerHips;

    #endregion

    #region Unity Methods

    public void Awake()
    {
        // When generated, we need a SkeletonParent on the physical player, which will hold the Skeleton.
        Player.AddOnInit((Player AwakePlayer) =>
        {
            // Once a parent is set, later init callbacks keep it.
            if (!SkeletonParent)
            {
                SkeletonParent = AwakePlayer.PhysicalPlayer.GetComponent<T6MonoBehaviour>();

                if (!SkeletonParent)
                {
                    SkeletonParent = AwakePlayer.PhysicalPlayer.gameObject.AddComponent<T6MonoBehaviour>();
                }
            }
        });

        if (!PlayerHips)
        {
            PlayerHips = gameObject.GetComponentInChildren<GhoustHouseMirrorHips>();
        }
    }

    #endregion

    #region Public Methods

    public void Activate()
    {
        // While a skeleton exists, repeated Activate calls do nothing.
        if (!Skeleton)
        {
            Skeleton = SkeletonParent.AddGameObject(SkeletonClass); // attach skeleton to the new skeletonholder
            // The two-argument constructor leaves z at 0, and the hips' z becomes x. For example,
            // hips at (0.1, 0.9, 0.3) give (0.3, 0.9, 0).
            Skeleton.transform.localPosition = new Vector3(PlayerHips.transform.localPosition.z, PlayerHips.transform.localPosition.y); // set its position to the hips of the player
            Skeleton.transform.localRotation = Quaternion.Euler(0f, 90f, 0f); // give it a 90 degree rotation

            SetPlayerRenderer(false);
        }
    }

    public void Deactivate()
    {
        // Renderers are re-enabled even when no skeleton exists.
        SetPlayerRenderer(true);

        if (Skeleton)
        {
            Destroy(Skeleton);

            Skeleton = null;
        }
    }

    public void SetPlayerRenderer(bool ShouldRender)
    {
        foreach (SkinnedMeshRenderer renderer in SkeletonParent.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.enabled = ShouldRender;
        }
    }

    #endregion
}
