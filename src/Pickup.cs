/*
 * Runs a collectible item that deactivates itself when the ride touches it, and can come back when
 * the level is reset. On pickup it spawns an optional effect and plays an optional sound. It
 * raises the sound's pitch along a note scale for pickups taken in quick succession. Outside
 * observation mode it reports the pickup to the level manager. A diamond already collected for the
 * selected level stays hidden, both at start and on reset, except in the level editor.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Pickup : ResettableComponent 
{
    public GameObject PickupEffect;

    GameController GameController { get { return Singleton<GameController>.Instance; } }
    LevelManager LevelManager { get { return SingleSceneSingleton<LevelManager>.Instance; } }

    [SerializeField] string pickupIdentifier;

    [Header("Audio")]
    [SerializeField] string pickupAudioIdentifier;

    [SerializeField] int pitchOffset;
    [SerializeField] float timeout;

    PlayerData PlayerData { get { return GameController.PlayerData; } }

    const string diamondIdentifier = "pickup_diamond";

    /// <summary>
    /// These are static, so every pickup shares one position in the pitch scale: a run of quick
    /// pickups climbs the scale even across different items.
    /// </summary>
    static float scaleTimeStamp;
    static int scaleIndex;
    [SerializeField] List<int> scale = new List<int>();

    protected override void Start()
    {
        base.Start();

        // Dont show already collected diamond on level start
        if (!LevelManager.IsLevelEditor && pickupIdentifier == Pickup.diamondIdentifier)
        {
            // In observation mode the saved diamond state is not consulted, so the diamond is
            // shown.
            if (!GameController.IsObserving)
            {
                bool isDiamondCollected = (bool)PlayerData.LevelScores.GetDiamondCollectedById((int)PlayerData.selectedLevelIndex);
                if (isDiamondCollected)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only colliders on the LAYER_RIDE layer count
        // as a pickup; any other collider leaves the item in place.
        if (other.gameObject.layer != UphillRushHash.LAYER_RIDE) return;
        OnPickup();
    }

    public virtual void OnPickup()
    {
        if(PickupEffect)
        {
            Instantiate(PickupEffect, transform.position, Quaternion.identity);
        }

        if (!string.IsNullOrEmpty(pickupAudioIdentifier))
        {
            AudioObject audioObject = AudioController.Play(pickupAudioIdentifier);
            if (audioObject && scale.Count > 0)
            {
                // With a timeout of 0.5 and a scale of [0, 200, 400], pickups at t = 1.0, 1.3, 1.6
                // and 1.9 use indices 0, 1, 2 and 2. A gap longer than 0.5 drops back to index 0.
                if (Time.time - scaleTimeStamp > timeout)
                {
                    scaleIndex = 0;
                }
                else if (scaleIndex < scale.Count - 1)
                {
                    ++scaleIndex;
                }

                scaleTimeStamp = Time.time;

                // The offset plus the scale entry is read as cents, where 1200 cents is one
                // octave. For example, 0 + 700 gives 2^(700/1200) ≈ 1.498.
                audioObject.pitch = Mathf.Pow(2, (pitchOffset + scale[scaleIndex]) / 1200.0f);
            }
        }

        if(!GameController.IsObserving)
        {
            LevelManager.OnItemPickedUp(pickupIdentifier);

            // show next tutorial step
            if(TutorialManager.TutorialState == (int)TutorialManager.EEvents.Recover && pickupIdentifier == Pickup.diamondIdentifier)
            {
                TutorialManager.Instance.ShowStep("step_16", (int)TutorialManager.EEvents.StepCollect);
            }
        }
        // This runs in every mode, so the item disappears even when observing.
        gameObject.SetActive(false);
    }

    public override void ResetComponent()
    {
        // The diamond test here mirrors the one in Start, so a reset never brings back a diamond
        // that Start would have hidden.
        bool shouldReset = true;

        // Dont reset diamond if already collected
        if (!LevelManager.IsLevelEditor && pickupIdentifier == Pickup.diamondIdentifier && !GameController.IsObserving)
        {
            bool isDiamondCollected = (bool)PlayerData.LevelScores.GetDiamondCollectedById((int)PlayerData.selectedLevelIndex);
            if (isDiamondCollected) shouldReset = false;
        }

        if (shouldReset)
        {
            gameObject.SetActive(true);
        }
    }
}
