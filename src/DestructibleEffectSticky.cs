using System.Collections.Generic;
using UnityEngine;

public class DestructibleEffectSticky : DestructibleEffect
{
    #region Variables
    /// <summary>
    /// Ride is only set once a player has initialised. Activate relies on that, while ResetEffect
    /// tolerates it being unset.
    /// </summary>
    private Ride Ride;

    public StickyItemSpawnData[] StickyItems;
    public MinMaxRange Count;

    #endregion

    #region Unity Methods

    public void Awake()
    {
        // Every time a new player component is loaded, pull the Ride component that it generates
        Player.AddOnInit((Player RidePlayer) =>
        {
            // Each new player replaces the ride used for later splatters.
            Ride = RidePlayer.GetComponentInChildren<Ride>();
        });

    }

    #endregion

    #region Public Methods

    public override void Activate()
    {
        // How many splatters will we create?
        int count = Mathf.RoundToInt(Count.GetRandom());

        // Create a list with the ride sockets that the splatters could possibly attach to
        List<T6MonoBehaviour> sockets = T6Utils.ShuffleList<T6MonoBehaviour>(new List<T6MonoBehaviour>(Ride.Sockets), 0x0001e240);

        // Capped at the socket count, so each socket holds at most one splatter. For example, 5
        // rolled with 3 sockets gives 3.
        count = Mathf.Min(sockets.Count, count);

        // While we're actively making splatters on the ride, activate their effects
        for (int i = 0; i < count; i++)
        {
            // Pull out one random socket
            T6MonoBehaviour socket = sockets[0];

            // Remove that socket from the list so that we don't try to reuse the same socket for a different splatter
            sockets.RemoveAt(0);

            // pull out random "Sticky Item" from the preset array
            StickyItemSpawnData spawnData = T6Random.RandomInArray<StickyItemSpawnData>(this.StickyItems);

            // Activating the splatter socket that we pulled from the list
            socket.transform.gameObject.SetActive(true);

            // Generate the random sticky item (eg. slime, peanut butter, ect) in the activated socket
            StickyItem item = socket.AddChild<StickyItem>(spawnData.EffectClass, true);

            // Set the duration in which the splatter should be sticking to the ride
            item.Play(spawnData.Duration.GetRandom());

        }

    }

    /// <summary>
    /// DetachChildren unparents everything under each socket, not only the splatters made here.
    /// </summary>
    public override void ResetEffect()
    {
        if (Ride != null)
        {
            foreach (T6MonoBehaviour socket in Ride.Sockets)
            {
                // Removes the splatters that were generated so that they're ready to reuse
                // Also allows us to generate new ones that are random
                socket.transform.DetachChildren();
            }
        }
    }

    #endregion
}
