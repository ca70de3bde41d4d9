/*
 * Breaks an object apart by flinging each of its mesh pieces. Awake records every child
 * MeshRenderer's local position and rotation in lists whose indexes match the Children array.
 * Activate starts one Explode coroutine per piece and keeps each handle. Each coroutine moves and
 * spins its piece under falling vertical speed for Duration fixed-update steps, then deactivates
 * it. ResetEffect stops the stored coroutines, then reactivates each piece and restores its
 * recorded transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DestructibleEffectExplode : DestructibleEffect
{
    #region Variables
    private MeshRenderer[] Children;
    private List<Vector3> startPositions;
    private List<Quaternion> startRotations;
    /// <summary>
    /// Holds the handles from Activate so that ResetEffect can stop pieces still in flight.
    /// ResetEffect clears the list afterwards.
    /// </summary>
    private List<Coroutine> explodeRoutines = new List<Coroutine>();

    /// <summary>
    /// Counted in fixed-update steps rather than seconds, because Explode advances once per wait.
    /// </summary>
    public float Duration = 200f;
    public Point VelocityRangeX = new Point(0.4f, 0.6f);
    public Point VelocityRangeY = new Point(0.8f, 1.2f);
    public Point VelocityRangeZ = new Point(0.3f, 0.5f);
    public float AngularVelocity = 4.0f;
    /// <summary>
    /// Subtracted from the vertical speed on every step.
    /// </summary>
    public float Gravity = 0.02f;

    #endregion

    #region Unity Methods

    public void Awake()
    {
        Children = GetComponentsInChildren<MeshRenderer>();

        startPositions = new List<Vector3>();
        startRotations = new List<Quaternion>();

        // Store the starting transform states when everything intially loads

        foreach (MeshRenderer child in Children)
        {
            startPositions.Add(child.gameObject.transform.localPosition);
            startRotations.Add(child.gameObject.transform.localRotation);
        }
    }

    #endregion

    #region Public Methods

    public override void Activate()
    {
        // Cycle through all the pieces of this destructible effect and initiate the destruction

        foreach (MeshRenderer child in Children)
        {
            explodeRoutines.Add(StartCoroutine(Explode(child.gameObject)));
        }
    }

    #endregion

    #region Protected Methods

    protected IEnumerator Explode(GameObject Target, UnityAction Callback = null)
    {
        // Specify some random vars
        int Dir = T6Random.Range(0, 1) != 0 ? 1 : -1;

        // Spin randomly through the X and Z direction based off the random number generated above
        // Also spin up with a a random Y direction
        Vector3 Delta = new Vector3(VelocityRangeX.GetRandom() * Dir, VelocityRangeY.GetRandom(), VelocityRangeZ.GetRandom() * Dir);

        // With the defaults and a starting vertical speed of 1.0, the piece rises for 50 steps
        // (1.0 / 0.02). It ends the run at 1.0 - 200 × 0.02 = -3.0.
        for (float i = 0; i < Duration; i++)
        {
            // Moves world position by a fifth of Delta per step.
            Target.transform.position += Delta * 0.2f;

            // Spin reuses Delta scaled by AngularVelocity, so the Y spin slows and reverses as
            // gravity lowers Delta.y.
            Target.transform.localEulerAngles += Vector3.Scale(Delta, Vector3.one * AngularVelocity);

            Delta.y -= Gravity;

            yield return CoroutineUtil.WaitForFixedUpdate;
        }

        // The hidden piece stays inactive until ResetEffect turns it back on.
        Target.SetActive(false);

        // Activate passes no callback, so this runs only for other callers.
        if (Callback != null)
        {
            Callback();
        }
    }

    public override void ResetEffect()
    {
        foreach (Coroutine routine in explodeRoutines)
        {
            if (routine != null)
            {
                StopCoroutine(routine);
            }
        }
        explodeRoutines.Clear();
        // Loops over the recorded states, which line up index for index with Children. Pieces that
        // Unity reports as null are skipped.
        for(int i = 0; i < startPositions.Count; i++)
        {
            if (Children[i] != null)
            {
                Children[i].gameObject.SetActive(true);
                Children[i].gameObject.transform.localPosition = startPositions[i];
                Children[i].gameObject.transform.localRotation = startRotations[i];
            }
        }
    }
    #endregion
}
