/*
 * Builds the track list for an endless run by drawing track names from the pools in order. The
 * requested count is split evenly across pools, and the last pool also takes the remainder. Each
 * pool's share is drawn at random without repeats, and the pool is refilled once it is used up.
 * The result keeps the pools in order, shuffled only within each pool's block.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Thrill Rush/Endless Level", fileName = "Endless_Level_")]
public class SOEndlessLevelTracks : ScriptableObject
{
    [System.Serializable]
    public class EndlessLevelTrackPool
    {
        public string visualName = "Pool1";
        public string[] tracks;
    }

    public EndlessLevelTrackPool[] pools;

    public string[] GetPoolsTracksInRandomOrder(int tracksToReturn)
    {
        List<string> tracksToUse = new List<string>(tracksToReturn);

        List<string> availableTracks = new List<string>();

        int poolsLength = pools.Length;

        // Needs at least one pool, since the count is divided by it. e.g. 10 tracks over 3 pools
        // gives 3 per pool, and the last pool takes 3 + 1 = 4.
        int tracksPerPool = tracksToReturn / poolsLength;

        int tracksRemainder = tracksToReturn % poolsLength;

        int currentIndex = 0;
        EndlessLevelTrackPool currentPool = null;
        int numberOfTracks = 0;
        int amountOfTracksToAdd = 0;
        for (int i = 0; i < poolsLength; i++)
        {
            currentPool = pools[i];
            currentIndex = 0;
            availableTracks.Clear();
            amountOfTracksToAdd = tracksPerPool;
            if(i == poolsLength - 1)
            {
                amountOfTracksToAdd += tracksRemainder;
            }
            while (currentIndex < amountOfTracksToAdd)
            {
                // Refilling only when the list is empty means a name comes back only after the
                // whole pool has been drawn. Any pool asked for tracks must hold at least one.
                if (availableTracks.Count == 0)
                {
                    foreach (string s in currentPool.tracks)
                    {
                        availableTracks.Add(s);
                    }
                }

                numberOfTracks = UnityEngine.Random.Range(0, availableTracks.Count);
                tracksToUse.Add(availableTracks[numberOfTracks]);
                availableTracks.RemoveAt(numberOfTracks);
                currentIndex++;
            }
        }

        return tracksToUse.ToArray();
    }

    [ContextMenu("Test random pools tracks code")]
    void TestGetPoolsTracksInRandomOrder()
    {
        string[] tracks = GetPoolsTracksInRandomOrder(10);

        for (int i = 0; i < tracks.Length; i++)
        {
            Debug.Log(string.Format("{0} track: {1}", i, tracks[i]));
        }
    }

}
