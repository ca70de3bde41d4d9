/*
 * Registers a respawn point with the level manager the first time something enters the trigger,
 * and ResetComponent arms it again.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CheckPoint : ResettableComponent
{
    public Piece owner;

    private bool isChecked;

    public virtual void OnTriggerEnter(Collider other)
    {
        if (isChecked) return;

        if (owner != null)
        {
            // The key joins the track index and piece ID with a dash, so track 2 with piece 17
            // gives "2-17".
            string pieceId = string.Format("{0}-{1}", owner.trackContainer.Index.ToString(), owner.Data.ID);
            SingleSceneSingleton<LevelManager>.Instance.SetCheckPoint(pieceId, transform.position, transform.rotation);
            isChecked = true;
        }
        else
        {
            Debug.LogError("Piece containing checkpoint does not have an owner! Please set the reference in the prefab.");
        }
    }

    public override void ResetComponent()
    {
        isChecked = false;
    }
}
