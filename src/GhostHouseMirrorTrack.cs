using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class GhostHouseMirrorTrack : T6MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Cleared when this track is destroyed, so later player inits no longer start a check.
    /// </summary>
    private bool Enabled = true;

    private GhostHouseMirrorTrackTrigger Trigger;
    private GhostHouseMirrorPlayerComponent Component;
    private Coroutine CheckRoutine;

    #endregion

    #region Unity Methods

    public void Awake()
    {
        Trigger = GetComponentInChildren<GhostHouseMirrorTrackTrigger>();

        if (Trigger)
        {
            // Run this everytime a player gets generated, so that if they fall off the river during checking distance, the running coroutine doesn't kill the effect
            Player.AddOnInit((Player Player) =>
            {
                if (Enabled) // do nothing if Destructible Effect isn't longer enabled
                {
                    // Stops the previous player's check, so at most one CheckDistance runs per
                    // track.
                    KillCheckDistance();

                    Component = Player.transform.GetComponentInChildren<GhostHouseMirrorPlayerComponent>();

                    if (Component != null)
                    {
                        // Stops checking if the player's mirror component is destroyed first.
                        Component.OnDestroyEvent += KillCheckDistance;
                        CheckRoutine = StartCoroutine(CheckDistance(Player));
                        OnDestroyEvent += KillCheckDistance;
                        OnDestroyEvent += Disable;
                    }
                    else
                    {
                        Debug.LogError("Player does not have a GhostHouseMirrorPlayerComponent");
                    }
                }
            });
        }
        else
        {
            Debug.LogWarning("Trigger missing from destructible track: " + gameObject.name);
        }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Checks if player is in triggers, and then disable player reflection component and activate the opposite.
    /// </summary>
    protected IEnumerator CheckDistance(Player PlayerToCheck)
    {
        PhysicalPlayer Target = PlayerToCheck.PhysicalPlayer;

        if (Target)
        {
            // Alternates between entering and leaving the range. It ends through
            // KillCheckDistance, when this object stops its coroutines, or when the target is destroyed.
            while (true)
            {
                // Wait until the user is inside the range of the trigger
                yield return new T6WaitWhile(delegate ()
                {
                    if (Target)
                    {
                        // Distance is measured straight from the trigger's position, so the range
                        // forms a shell around that point in every direction.
                        return !Trigger.Range.IsInRange(Vector3.Distance(Target.transform.position, Trigger.transform.position), true);
                    }
                    else return false;
                });

                if (!Target) yield break;

                // When the player is in range, activate the component
                Component.Activate();

                // Wait until the user is outside of the range
                yield return new T6WaitWhile(delegate ()
                {
                    if (Target)
                    {
                        return Trigger.Range.IsInRange(Vector3.Distance(Target.transform.position, Trigger.transform.position), true);
                    }
                    else return false;
                });

                if (!Target) yield break;

                // When the player is out of range, deactivate the component
                Component.Deactivate();
            }
        }
    }

    private void KillCheckDistance()
    {
        if (CheckRoutine != null)
        {
            StopCoroutine(CheckRoutine);
            CheckRoutine = null;
        }
    }

    private void Disable()
    {
        Enabled = false;
    }

    #endregion
}
