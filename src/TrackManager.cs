/*
 * Loads saved tracks into scene containers, drives the endless mode that chains tracks end to end,
 * and handles piece editing, saving and start and checkpoint lookups. LoadAllASync replaces the
 * track list and starts a routine that gives each track its own container. It loads each track's
 * data, spawns its pieces from resource prefabs shared through a per-load cache, then links,
 * rebuilds, batches and positions them and caches checkpoint poses. trackContainers is indexed in
 * parallel with tracks, and loading must finish before InitializeEndlessModeRoutine, EndlessUpdate
 * or the editor spawn methods use those containers. In endless mode a pool of track indices is
 * built once, and EndlessUpdate moves tracks between two active container slots as the player
 * crosses halfway points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pixelplacement;

/// <summary>
/// Scene singleton registered in Awake through SetInstance; other code reaches it through Instance.
/// </summary>
public class TrackManager : SingleSceneSingleton<TrackManager>
{
    #region EditorFields
    /// <summary>
    /// Replaced as a whole by LoadAllASync. Editor operations (Delete, Clear, editor spawning)
    /// always work on element 0.
    /// </summary>
    [SerializeField]
    List<TrackLoadData> tracks = new List<TrackLoadData>();

    /// <summary>
    /// Length of the endless order; EndlessUpdate wraps container indices with Index %
    /// endlessPoolSize, so the order repeats after this many tracks.
    /// </summary>
    [SerializeField]
    int endlessPoolSize = 8;
    /// <summary>
    /// How many most recently used track indices a random endless pick may not repeat.
    /// </summary>
    [SerializeField]
    int endlessRepeatQueueSize = 3;
    /// <summary>
    /// Height at which the endless start piece and the first endless container are placed.
    /// </summary>
    [SerializeField]
    float endlessStartingHeight = 50;
    /// <summary>
    /// Holds the prefab until LoadAllTracksRoutine replaces it with the spawned scene instance in
    /// endless mode.
    /// </summary>
    [SerializeField]
    TrackPiece endlessStartPiece;
    /// <summary>
    /// Indexed by the selected world index minus one; see SetTrackPieceInstanceSegmentSet.
    /// </summary>
    [SerializeField]
    List<TrackSegmentSet> segmentSets;
    #endregion

    #region HideInInspector
    [HideInInspector]
    public LevelEditorTableViewHandler LevelEditorTableViewHandler;
    /// <summary>
    /// One container per entry of tracks, same order, created by LoadAllTracksRoutine.
    /// </summary>
    [HideInInspector]
    public TrackContainer[] trackContainers;
    #endregion

    #region HiddenFields
    /// <summary>
    /// Set by InsertEndlessPoolOrder so the next InitializeEndlessModeRoutine keeps the supplied
    /// order instead of drawing a random one; that routine clears it again.
    /// </summary>
    bool hasInsertedEndlessPool = false;
    
    /// <summary>
    /// Running sum of container heightDelta along the pool order; element i is the rise before pool
    /// slot i, so the array has endlessPoolSize + 1 entries.
    /// </summary>
    private float[] endlessOffsets;
    /// <summary>
    /// The two endless slots; a container's slot is its Index % 2.
    /// </summary>
    private TrackContainer[] activeEndlessContainers;

    /// <summary>
    /// Containers whose track is still loading; each LoadSingleTrackRoutine removes its own, and
    /// LoadAllTracksRoutine waits until the list is empty.
    /// </summary>
    List<TrackContainer> loadingTrackContainers;

    /// <summary>
    /// Keys are "containerIndex-pieceID", for example "2-p7", or the empty string for the start
    /// line.
    /// </summary>
    Dictionary<string, Vector3> cachedCheckpointPositions = new Dictionary<string, Vector3>();
    Dictionary<string, Quaternion> cachedCheckpointRotations = new Dictionary<string, Quaternion>();

    /// <summary>
    /// Keyed by resource path. A null value means a load for that path is in progress, and other
    /// spawners wait for it to be filled.
    /// </summary>
    Dictionary<string, Piece> cachedPiecePrefabs = new Dictionary<string, Piece>();
    #endregion

    #region PublicFunctions
    /// <summary>
    /// Returns the raw saved JSON for a track, or null when the index is at or past the end of
    /// tracks.
    /// </summary>
    public string GetSavedTrackData(int trackIndex)
    {
        if (trackIndex >= tracks.Count)
        {
            return null;
        }
        TrackLoadData loadData = tracks[trackIndex];
        string trackName = loadData.levelName;
        string result = Track.LoadJson(trackName, loadData.trackFileLocation);
        return result;
    }

    /// <summary>
    /// Returns false for an index at or past the end of tracks; otherwise the result of
    /// Track.RenameFile.
    /// </summary>
    public bool RenameTrackFile(int trackIndex, string fileName)
    {
        if (trackIndex >= tracks.Count)
        {
            return false;
        }
        TrackLoadData loadData = tracks[trackIndex];
        return Track.RenameFile(loadData.levelName, fileName);
    }

    #region GettersAndSetters
    /// <summary>
    /// Track indices in the order endless mode rides them; null after ClearEndlessPoolOrder.
    /// </summary>
    public int[] EndlessPool { get; private set; }
    GameController GameController
    {
        get
        {
            return GameController.Instance;
        }
    }
    #endregion

    protected override void Awake ()
    {
        SetInstance(this);
    }

    /// <summary>
    /// Persistent pieces cannot be deleted. The removal updates track 0's block counters before the
    /// piece itself is deleted.
    /// </summary>
    public void Delete ()
    {
        if (Piece.Selected.Persistent) return;
        tracks[0].RemovePiece(Piece.Selected);
        Piece.DeleteSelected();
    }

    /// <summary>
    /// Walks Piece.Blocks from the end, skipping persistent pieces, taking every other piece out of
    /// track 0's counters and destroying it, then hides the manipulator.
    /// </summary>
    public void Clear ()
    {
        for (int i = Piece.Blocks.Count - 1; i >= 0; i--)
        {
            if (Piece.Blocks[i].Persistent) continue;
            tracks[0].RemovePiece(Piece.Blocks[i]);
            GameObject.Destroy(Piece.Blocks[i].gameObject);
        }
        Manipulator.Instance.Hide();
    }

    /// <summary>
    /// Destroys every block, persistent ones included, and empties the static list. The per-track
    /// buildingBlocks lists and counters are left as they are.
    /// </summary>
    public void ResetTrackManager()
    {
        for (int i = 0; i < Piece.Blocks.Count; i++)
        GameObject.Destroy(Piece.Blocks[i].gameObject);
        Piece.Blocks.Clear();
    }

    /// <summary>
    /// Convenience wrapper that loads exactly one track through LoadAllASync.
    /// </summary>
    public Coroutine LoadASync(TrackLoadData track)
    {
        var tracks = new List<TrackLoadData>();
        tracks.Add(track);
        return LoadAllASync(tracks);
    }

    /// <summary>
    /// The returned coroutine completes only once every track has finished loading, so callers can
    /// yield on it.
    /// </summary>
    public Coroutine LoadAllASync(List<TrackLoadData> tracks)
    {
        this.tracks = tracks;
        return StartCoroutine(LoadAllTracksRoutine());
    }

    /// <summary>
    /// Sums the count of one piece source over all tracks; a track without that source adds 0.
    /// </summary>
    public int GetBuildingBlockUsedAmount(string source)
    {
        int amount = 0;
        for (int i = 0; i < tracks.Count; i++)
        {
            int trackAmount = 0;
            if (tracks[i].buildingBlockCounter.TryGetValue(source, out trackAmount))
            {
                amount += trackAmount;
            }
        }
        return amount;
    }
    public int GetTotalBlocksUsed()
    {
        int total = 0;
        for (int i = 0; i < tracks.Count; i++)
        {
            total += tracks[i].totalBlockCounter;
        }
        return total;
    }
    #endregion

    #region LoadRegion
    /// <summary>
    /// Creates every container first so trackContainers is complete before any track routine runs.
    /// </summary>
    IEnumerator LoadAllTracksRoutine()
    {
        trackContainers = new TrackContainer[tracks.Count];
        for (int i = 0; i < tracks.Count; i++)
        {
            GameObject containerObject = new GameObject();
            trackContainers[i] = containerObject.AddComponent<TrackContainer>();
        }

        loadingTrackContainers = new List<TrackContainer>(tracks.Count);

        // The endless start piece is spawned before any track so its start-line pose is cached
        // under the empty key first.
        if (GameController.IsEndlessMode())
        {
            this.endlessStartPiece = SpawnEndlessStartPiece();
        }

        for (int i = 0; i < tracks.Count; i++)
        {
            loadingTrackContainers.Add(trackContainers[i]);

            StartCoroutine(LoadSingleTrackRoutine(tracks[i], trackContainers[i]));

            // Track loads are started 0.1 seconds apart instead of all in the same frame.
            yield return CoroutineUtil.WaitForSeconds(0.1f);
        }

        // Polls once per frame until every track routine has removed its container.
        while (loadingTrackContainers.Count > 0)
        {
            yield return null;
        }
        // Clearing the prefab cache drops this class's references to the loaded prefabs before
        // unused assets are unloaded and memory is collected.
        cachedPiecePrefabs.Clear();
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Loads one track's data, spawns its pieces, then links, rebuilds, batches and positions them,
    /// caches checkpoints and signals completion. If the track's file gives null data, the internal
    /// "TEMPLATE" track is loaded in its place.
    /// </summary>
    IEnumerator LoadSingleTrackRoutine(TrackLoadData currentTrack, TrackContainer currentContainer)
    {
        // Cleared so the wait loop below waits for this load and not for data left from an earlier
        // one.
        currentTrack.trackData = null;
        StartCoroutine(Track.LoadASyncRoutine(currentTrack.levelName, currentTrack.trackFileLocation, (trackData) =>
        {
            currentTrack.trackData = trackData;
            if (currentTrack.trackData == null)
            {
                StartCoroutine(Track.LoadASyncRoutine("TEMPLATE", TrackFileLocation.InternalFolder, (trackData2) =>
                {
                    currentTrack.trackData = trackData2;
                }));
            }
        }));

        // Waits until either the track's callback or the template fallback sets non-null data.
        while (currentTrack.trackData == null)
            yield return null;

        // Every piece routine is started before any is awaited, so prefab loads for different
        // sources overlap. The awaits then only keep the next steps from starting until all pieces
        // exist.
        Coroutine[] LoadingBlocks = new Coroutine[currentTrack.trackData.Blocks.Count];
        for (int i = 0; i < currentTrack.trackData.Blocks.Count; i++)
        {
            LoadingBlocks[i] = StartCoroutine(SpawnBuildingBlockRoutine(currentTrack, currentTrack.trackData.Blocks[i], currentContainer));
        }
        for (int i = 0; i < currentTrack.trackData.Blocks.Count; i++)
        {
            yield return LoadingBlocks[i];
        }
        // Neighbors are resolved by ID against the full block list, so this runs only after every
        // piece has spawned.
        InitializeNeighbors(currentTrack.buildingBlocks);

        // The rebuild is timed only for the debug log below.
        DateTime RebuildStart = System.DateTime.Now;

        int nrOfBlocks = currentTrack.buildingBlocks.Count;
        for (int i = 0; i < nrOfBlocks; i++)
        {
            if (currentTrack.buildingBlocks[i] != null)
            {
                currentTrack.buildingBlocks[i].Rebuild();
            }
        }

        TimeSpan RebuildDuration = DateTime.Now - RebuildStart;
        if (GameController.debugMessagesActive)
        {
            Debug.LogWarningFormat("TrackPiece Rebuild duration: {0}", RebuildDuration);
        }

        // Waits one frame between rebuilding and static batching.
        yield return null;

        Batch(currentTrack.buildingBlocks, currentContainer.gameObject);

        currentContainer.RecalculateBounds();
        currentContainer.name = currentTrack.levelName;


        // In the editor the track and the editor camera are raised by the same amount, the
        // vertical center of the editor bounds. In play the container is raised so its lowest
        // bound sits at y = 0; bounds with min.y of -12 move it up by 12.
        if (LevelManager.Instance.IsLevelEditor)
        {
            currentContainer.transform.Translate(Vector3.up * LevelEditorBounds.Instance.Bounds.center.y);
            LevelEditorCamera.Instance.transform.Translate(Vector3.up * LevelEditorBounds.Instance.Bounds.center.y);
        }
        else
        {
            currentContainer.transform.Translate(Vector3.up * -currentContainer.Bounds.min.y);
        }

        // Runs after positioning, so start lines and checkpoints are cached at their final world
        // poses.
        CacheCheckPoints(currentTrack, currentContainer);

        // Marks this track as done for LoadAllTracksRoutine. No yield follows, so the bounds
        // update below still finishes before that routine checks the list on a later frame.
        loadingTrackContainers.Remove(currentContainer);

        for (int i = 0; i < nrOfBlocks; i++)
        {
            if (currentTrack.buildingBlocks[i] != null)
            {
                currentTrack.buildingBlocks[i].UpdateBounds();
            }
        }
    }
    #endregion

    /// <summary>
    /// Distance along the ray to the plane, negative when the plane lies behind the ray origin.
    /// When Raycast reports no forward hit, the ray is reversed and the distance negated, so a
    /// plane 5 units behind the origin gives -5.
    /// </summary>
    public float SignedRaycast(Plane Plane, Ray Ray)
    {
        float Dist = 0;
        if (!Plane.Raycast(Ray, out Dist)) //we don't want to raycast against the normal
        {
            Ray.direction = -Ray.direction;
            Plane.Raycast(Ray, out Dist);
            Dist = -Dist;
        }
        return Dist;
    }

    /// <summary>
    /// Hides pieces whose x range lies farther from the camera than the view width plus a margin,
    /// and otherwise sets visibility by the frustum test. Planes 0 and 1 of CalculateFrustumPlanes
    /// are the left and right planes.
    /// </summary>
    public void UpdatePieceCulling(MainCamera MainCamera)
    {
        Plane[] cameraFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(MainCamera.Camera);

        
            float camPosX = MainCamera.transform.position.x;
            float camPosY = MainCamera.transform.position.y;

        float camAspect = MainCamera.Camera.aspect;
        float FOV = MainCamera.Camera.fieldOfView * Mathf.Deg2Rad;
        
        // The ray runs along +x at camera height. Only the difference of the two plane distances
        // is used, and it does not depend on where along x the ray starts.
        Ray cameraRight = new Ray(new Vector3(0, camPosY, 0), new Vector3(1, 0, 0));
        float DistLeft = SignedRaycast(cameraFrustumPlanes[0], cameraRight);
        float DistRight = SignedRaycast(cameraFrustumPlanes[1], cameraRight);
        float temp;
        // Swapped so DistLeft is never greater than DistRight.
        if (DistLeft > DistRight)
        {
            temp = DistRight;
            DistRight = DistLeft;
            DistLeft = temp;
        }
        // Example: plane crossings at -30 and 30 give a width of 60; with a minimum of 40 and a
        // margin of 10, CullDistance is 70.
        float MaxViewDistance = Mathf.Max(MainCamera.MinimumXCullDistance, Mathf.Abs(DistRight - DistLeft)); //distance in x between left and right
        float CullDistance = MaxViewDistance + MainCamera.PieceXCullViewDistanceMargin;

        //this is too complicated with infinite movement on the height axis, so we'll only calcualte the distance along x.

        foreach (TrackLoadData track in tracks)
        {
            foreach (Piece piece in track.buildingBlocks)
            {
                float minX, maxX;

                minX = piece.BoundsWorldSpace.min.x;
                maxX = piece.BoundsWorldSpace.max.x;

                // With camera x 20 and CullDistance 70, a piece whose min x is 100 is 80 to the
                // right and is hidden without the frustum test.
                if ((minX - camPosX > CullDistance) || (camPosX - maxX > CullDistance))
                {
                    piece.UpdateCameraVisibility(false);
                    continue;
                }

                bool visible = GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, piece.BoundsWorldSpace);

                piece.UpdateCameraVisibility(visible);
            }
        }
    }

    /// <summary>
    /// Only TrackPieces are linked. Each of their two neighbor IDs becomes the matching piece, or
    /// null when no piece or no TrackPiece has that ID.
    /// </summary>
    void InitializeNeighbors(List<Piece> blocks)
    {
        for (int i = 0; i < blocks.Count; i++)
        {
            TrackPiece trackPiece = blocks[i] as TrackPiece;
            if (trackPiece != null)
            {
                trackPiece.Neighbors[0] = FindByID(blocks, trackPiece.Data.Neighbors[0]) as TrackPiece;
                trackPiece.Neighbors[1] = FindByID(blocks, trackPiece.Data.Neighbors[1]) as TrackPiece;
            }
        }
    }

    /// <summary>
    /// Only non-null pieces whose GameObject is marked static are combined under the container
    /// root.
    /// </summary>
    void Batch(List<Piece> blocks, GameObject root)
    {
        List<GameObject> staticObjects = new List<GameObject>();
        int count = blocks.Count;
        for (int i = 0; i < count; i++)
        {
            if (blocks[i] == null) continue;
            GameObject obj = blocks[i].gameObject;
            if (obj.isStatic)
            {
                staticObjects.Add(obj);
            }
        }
        StaticBatchingUtility.Combine(staticObjects.ToArray(), root);
    }

    /// <summary>
    /// Linear search returning the first non-null piece with a matching ID, or null.
    /// </summary>
    public static Piece FindByID(List<Piece> blocks, string id)
    {
        for (int i = 0; i < blocks.Count; i++)
        {
            if (blocks[i] != null && blocks[i].Data.ID == id)
            {
                return blocks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The supplied order is used by the next InitializeEndlessModeRoutine only, which then resets
    /// the flag.
    /// </summary>
    public void InsertEndlessPoolOrder(int[] newEndlessPoolOrder)
    {
        this.EndlessPool = newEndlessPoolOrder;
        hasInsertedEndlessPool = true;
    }

    public void ClearEndlessPoolOrder()
    {
        EndlessPool = null;
        hasInsertedEndlessPool = false;
    }
    
    /// <summary>
    /// Builds the endless order, computes height offsets and places the first container above the
    /// endless start piece. Needs a finished load, since it reads trackContainers, their
    /// heightDelta and Nodes, and the spawned endlessStartPiece.
    /// </summary>
    public IEnumerator InitializeEndlessModeRoutine()
    {
        activeEndlessContainers = new TrackContainer[2]; //endless mode goes between two.

        if (!hasInsertedEndlessPool)
            EndlessPool = new int[endlessPoolSize];

        // Example: 5 tracks, pool size 8, repeat queue 3 gives maxFirstOrder 5 and threshold 2.
        int maxFirstOrder = Mathf.Min(tracks.Count, endlessPoolSize);
        int addToQeueuThreshold = maxFirstOrder - endlessRepeatQueueSize;

        Queue<int> lastUsedTrackIndexes = new Queue<int>(endlessRepeatQueueSize);
        //first order, all tracks. (no repetition)
        for (int i = 0; i < maxFirstOrder; i++)
        {
            this.EndlessPool[i] = i;
            if (i >= addToQeueuThreshold)
            {
                lastUsedTrackIndexes.Enqueue(i);
            }
        }

        int endlessPoolCounter = maxFirstOrder;
        int newTrackIndex = 0;
        if (!hasInsertedEndlessPool)
        {
            UnityEngine.Random.InitState(Guid.NewGuid().GetHashCode()); //probably not needed but it doesn't hurt

            // Continuing the example: a pick of 3 is in the queue and redrawn; a pick of 0 is
            // accepted, the queue becomes 3,4,0 and slot 5 holds 0.
            while (endlessPoolCounter < endlessPoolSize)
            {
                newTrackIndex = UnityEngine.Random.Range(0, tracks.Count);

                // A rejected pick draws again without advancing the counter. When the queue holds
                // every track, no pick is rejected.
                if (lastUsedTrackIndexes.Count < tracks.Count && lastUsedTrackIndexes.Contains(newTrackIndex))
                    continue;

                lastUsedTrackIndexes.Dequeue();
                lastUsedTrackIndexes.Enqueue(newTrackIndex);

                this.EndlessPool[endlessPoolCounter] = newTrackIndex;

                endlessPoolCounter++;
            }
        }

        // Cleared so the next initialization draws a new random order unless another one is
        // inserted first.
        hasInsertedEndlessPool = false;

        GameController.ResetRandomSeed(); //so the generation of the track is equal for all worlds

        // Example: if the first two pooled containers have heightDelta 10 and 20, offsets start 0,
        // 10, 30.
        endlessOffsets = new float[endlessPoolSize + 1]; //first path and all click tracks.
        endlessOffsets[0] = 0;
        for (int i = 0; i < endlessPoolSize; i++)
        {
            endlessOffsets[i + 1] = endlessOffsets[i] + trackContainers[EndlessPool[i]].heightDelta;
        }

        // Only container 0 stays active; the others are switched off one per frame.
        for (int i = 0; i < tracks.Count; i++)
        {
            trackContainers[i].gameObject.SetActive(i < 1);
            yield return null;
        }

        // Places container 0 so its start node meets the exit node of the endless start piece,
        // raised by endlessStartingHeight. Container Nodes come from the Start and Finish pieces
        // read in SpawnBuildingBlockRoutine.
        trackContainers[0].transform.position = endlessStartPiece.Nodes[1] - trackContainers[0].Nodes[0] + new Vector3(0, endlessStartingHeight, 0);
        trackContainers[0].Index = 0;
        trackContainers[0].IsHalfWay = false;

        activeEndlessContainers[0] = trackContainers[0];

        for (int i = 0; i < this.tracks[0].buildingBlocks.Count; i++)
        {
            this.tracks[0].buildingBlocks[i].UpdateBounds();
        }
    }

    /// <summary>
    /// Each frame, checks both active containers for a halfway crossing. On a crossing, it moves
    /// the pooled track for the neighboring index into the other slot, joined node to node. It also
    /// sets the background camera height from the progress t.
    /// </summary>
    public void EndlessUpdate(Vector3 worldPos)
    {
        if (activeEndlessContainers == null)
            return;

        for (int i = 0; i < 2; i++) //update each track
        {
            if (activeEndlessContainers.Length < i) break; //editors error handling
            if (activeEndlessContainers[i])
            {
                float t;
                if (activeEndlessContainers[i].CheckHalfWay(worldPos, out t))
                {
                    // Example: Index 3 with IsHalfWay true gives 4, slot 4 % 2 = 0 and track
                    // EndlessPool[4 % 8]. Its start node is joined to this container's node 1.
                    // With IsHalfWay false it gives 2, and that track's node 1 is joined to this
                    // container's node 0.
                    int nextTrackContainerIndex = activeEndlessContainers[i].Index + (activeEndlessContainers[i].IsHalfWay ? 1 : -1); //if then index + 1; else -1
                    if (nextTrackContainerIndex < 0) continue;

                    int newTrackContainerIndex = nextTrackContainerIndex % 2; //if nextTrackContainerIndex % 2 == 0 then newTrackContainer = Container 1; else newTrackContainer = Container 2
                    int trackToBeLoadedID = EndlessPool[nextTrackContainerIndex % endlessPoolSize];

                    int joinNodeIndex = activeEndlessContainers[i].IsHalfWay ? 1 : 0; //next node of this current track
                    int joinNodeIndexNewTrack = activeEndlessContainers[i].IsHalfWay ? 0 : 1; //the joint node is half way the end and the start.

                    //only once the new Track is loaded.
                    if (activeEndlessContainers[newTrackContainerIndex] != trackContainers[trackToBeLoadedID])
                    {
                        //deactivate current track if it's not a track that has just been disabled.
                        if (activeEndlessContainers[newTrackContainerIndex])
                        {
                            activeEndlessContainers[newTrackContainerIndex].gameObject.SetActive(false);
                        }

                        //load the new track
                        activeEndlessContainers[newTrackContainerIndex] = trackContainers[trackToBeLoadedID];
                        activeEndlessContainers[newTrackContainerIndex].gameObject.SetActive(true);
                    }
                    // The reused track's resettable components are restored and all its pieces
                    // made visible again.
                    ResetTrack(tracks[trackToBeLoadedID]);
                    //move the new track at the position of the end of the current track.
                    Vector3 joint = activeEndlessContainers[i].transform.localToWorldMatrix.MultiplyPoint3x4(activeEndlessContainers[i].Nodes[joinNodeIndex]);
                    activeEndlessContainers[newTrackContainerIndex].transform.position = joint - activeEndlessContainers[newTrackContainerIndex].Nodes[joinNodeIndexNewTrack];

                    activeEndlessContainers[newTrackContainerIndex].Index = nextTrackContainerIndex;
                    // The new container gets the opposite halfway flag of the one that triggered
                    // it.
                    activeEndlessContainers[newTrackContainerIndex].IsHalfWay = !activeEndlessContainers[i].IsHalfWay;

                    for (int k = 0; k < tracks[trackToBeLoadedID].buildingBlocks.Count; k++)
                    {
                        tracks[trackToBeLoadedID].buildingBlocks[k].UpdateBounds();
                    }
                }

                // The lerp between the two slot offsets approximates the height for the background
                // camera. Pool slot `Index % endlessPoolSize` and the next give the range, raised by one
                // whole pool's rise for each lap already ridden.
                if (t >= 0 && t < 1)
                {
                    //get approximate height offset:
                    int slot = activeEndlessContainers[i].Index % endlessPoolSize;
                    // Integer division counts the laps. With pool size 8 and Index 10: 10 / 8 = 1,
                    // so one full rise endlessOffsets[8] is added to a value between
                    // endlessOffsets[2] and endlessOffsets[3] by t.
                    float endlessOffset = activeEndlessContainers[i].Index / endlessPoolSize * endlessOffsets[endlessPoolSize] + Mathf.Lerp(endlessOffsets[slot], endlessOffsets[slot + 1], t);
                    BackgroundCamera.Instance.Offset = Vector3.up * endlessOffset;
                }

            }

        }

    }

    /// <summary>
    /// In endless mode with active slots only the two active containers are tested; otherwise every
    /// loaded container is. Null containers are skipped.
    /// </summary>
    public bool CheckPlayerInsideBounds(Vector3 worldPos)
    {
        if (GameController.IsEndlessMode() && activeEndlessContainers != null)
        {
            for (int i = 0; i < activeEndlessContainers.Length; i++)
            {
                TrackContainer container = activeEndlessContainers[i];
                if (container == null) continue;

                Bounds bounds = container.Bounds;

                if (bounds.Contains(worldPos))
                {
                    return true;
                }
            }
            return false;
        }
        else
        {
            for (int i = 0; i < trackContainers.Length; i++)
            {
                TrackContainer container = trackContainers[i];
                if (container == null) continue;
                if (container.Bounds.Contains(worldPos))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Each track's block list is rebuilt from the whole static Piece.Blocks list, stamped with the
    /// selected world and saved under its name. A track named "TEMPLATE" is first given a new local
    /// name and saved under that.
    /// </summary>
    public void Save()
    {
        for (int i = 0; i < tracks.Count; i++)
        {
            TrackLoadData track = tracks[i];
            track.trackData.Blocks.Clear();
            for (int j = 0; j < Piece.Blocks.Count; j++)
            {
                track.trackData.Blocks.Add(Piece.Blocks[j].Data);
            }

            if (track.levelName == "TEMPLATE")
            {
                track.levelName = GetNewLocalTrackName();
            }

            track.trackData.WorldIndex = GameController.PlayerData.selectedWorldIndex;

            track.trackData.SaveAs(track.levelName);
        }
    }

    /// <summary>
    /// Names sort by length, then as strings, so "local_10" comes after "local_9", and the last one
    /// is incremented. For example, a last name of "local_4" gives "local_5". With no local tracks,
    /// "local_0" is assumed and "local_1" is returned. An unparsable suffix gives "local_0".
    /// </summary>
    string GetNewLocalTrackName()
    {
        List<string> localTrackNames = Track.GetAllLocalTrackNames();
        localTrackNames.Sort((a, b) => a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b));
        if (localTrackNames.Count == 0)
        {
            localTrackNames.Add("local_0");
        }
        string lastName = localTrackNames[localTrackNames.Count - 1];
        string lastNumber = lastName.Substring("local_".Length);
        int result = -1;
        // A suffix that parses to exactly -1 is treated the same as an unparsable one.
        if (!int.TryParse(lastNumber, out result) || result == -1)
        {
            return "local_0";
        }
        string newNumber = (result + 1).ToString();
        return "local_" + newNumber;
    }

    /// <summary>
    /// Spawns one piece from its data into a container. Each resource path is loaded once per load;
    /// concurrent spawners of the same source wait for the first loader. A source with an empty
    /// name or no prefab resolves to an empty "UnknownPiece" object.
    /// </summary>
    public IEnumerator SpawnBuildingBlockRoutine(TrackLoadData track, PieceData bb, TrackContainer container = null)
    {
        string pieceLocation = "Track Data/Pieces/" + bb.Source;

        Piece loadedPiece = null;
        if (!cachedPiecePrefabs.ContainsKey(pieceLocation))
        {
            // The null placeholder claims the path, so later spawners skip the load and wait in
            // the loop below.
            cachedPiecePrefabs.Add(pieceLocation, null);
            if (!String.IsNullOrEmpty(bb.Source))
            {
                TRResourceRequest request = TRResources.LoadAsync<Piece>("Track Data/Pieces/" + bb.Source);
                while (!request.isDone)
                {
                    yield return null;
                }
                loadedPiece = request.asset as Piece;
                if (loadedPiece == null)
                {
                    Debug.LogError("TrackPiece \"" + bb.Source + "\" not found.");
                    loadedPiece = CreateEmptyPiece();
                }
            }
            else
            {
                loadedPiece = CreateEmptyPiece();
            }
            cachedPiecePrefabs[pieceLocation] = loadedPiece;
        }

        // Skipped by the spawner that did the load; others poll once per frame until the cache
        // entry is filled.
        while (loadedPiece == null)
        {
            cachedPiecePrefabs.TryGetValue(pieceLocation, out loadedPiece);
            yield return null;
        }

        // The prefab name decides the Start, Finish and Diamond handling below.
        string name = loadedPiece.name;
        // The placeholder is cached per path, so all blocks sharing that source add the same
        // object. It goes into buildingBlocks without updating the counters.
        if (loadedPiece.gameObject.name == "UnknownPiece")
        {
            track.buildingBlocks.Add(loadedPiece);
            yield break;
        }

        if (GameController.IsEndlessMode())
        {
            // In endless mode Start and Finish pieces are not spawned. Their position plus the
            // prefab's exit or entry node becomes the container's start or end node for joining
            // tracks.
            if (name == "Start")
            {
                container.Nodes[0] = bb.Position + (loadedPiece as TrackPiece).Nodes[1];
                yield break;
            }
            else if (name == "Finish")
            {
                container.Nodes[1] = bb.Position + (loadedPiece as TrackPiece).Nodes[0];
                yield break;
            }
        }

        // In the editor the Start piece waits for the user GUI scene, then moves the editor camera
        // 20 units right of the start.
        if (LevelManager.Instance.IsLevelEditor)
        {
            if (name == "Start")
            {
                while (!TSSceneManager.HasSceneLoaded("IngameGUI_UserCreated"))
                {
                    yield return null;
                }
                LevelEditorCamera.Instance.transform.position = bb.Position + Vector3.right * 20;
            }
        }

        // The container is still at the origin during loading, so the data position, given here in
        // world space, equals the local position.
        Piece instance = GameObject.Instantiate(loadedPiece, bb.Position, bb.Rotation, container.transform);
        instance.trackContainer = container;
        instance.transform.localScale = bb.Scale;
        instance.Data = bb;
        instance.name = bb.Source;

        TrackPiece tpInstance = instance as TrackPiece;
        if(tpInstance)
        {
            // Only TrackPieces receive a world index and segment set.
            SetTrackPieceInstanceSegmentSet(ref tpInstance);
        }
        track.AddPiece(instance);

        // Diamonds are spawned and counted but deactivated in endless mode.
        if (GameController.IsEndlessMode() && name == "Diamond")
        {
            instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A selected world of 0 is changed to 1 in player data. The piece's world index is the
    /// selected world minus one, falling back to 0 when past the set list; with 2 sets, world 3
    /// gives index 2 and so 0. A set is assigned only when the list is non-empty.
    /// </summary>
    private void SetTrackPieceInstanceSegmentSet(ref TrackPiece tpInstance)
    {
        if (GameController.PlayerData.selectedWorldIndex == 0)
        {
            GameController.PlayerData.selectedWorldIndex = 1;
        }
        tpInstance.WorldIndex = GameController.PlayerData.selectedWorldIndex - 1;
        if (tpInstance.WorldIndex >= segmentSets.Count)
        {
            tpInstance.WorldIndex = 0;
        }

        if (segmentSets.Count > 0)
        {
            tpInstance.SegmentSet = segmentSets[tpInstance.WorldIndex];
        }
    }

    private Piece CreateEmptyPiece()
    {
        GameObject gameObj = new GameObject();
        gameObj.name = "UnknownPiece";
        gameObj.AddComponent<Piece>();
        return gameObj.GetComponent<Piece>();
    }

    /// <summary>
    /// Caches a pose for every non-null piece, added or overwritten. Start pieces use the empty key
    /// and their StartLine child's world pose. Checkpoints use their CheckPoint child, inactive
    /// children included. All other pieces keep the data pose.
    /// </summary>
    void CacheCheckPoints(TrackLoadData track, TrackContainer container)
    {
        for (int i = 0; i < track.buildingBlocks.Count; i++)
        {
            if (track.buildingBlocks[i] == null) continue;

            PieceData pieceData = track.buildingBlocks[i].Data;

            string id = string.Format("{0}-{1}", container.Index, pieceData.ID);
            Vector3 pos = pieceData.Position;
            Quaternion rot = pieceData.Rotation;

            if (pieceData.IsStart)
            {
                id = string.Empty;
                StartLine startLine = track.buildingBlocks[i].GetComponentInChildren<StartLine>();
                if (startLine != null)
                {
                    pos = startLine.transform.position;
                    rot = startLine.transform.rotation;
                }
                else
                {
                    Debug.LogError("Startline object does not have a startline script!");
                }
            }
            else if (pieceData.IsCheckpoint)
            {
                CheckPoint checkPoint = track.buildingBlocks[i].GetComponentInChildren<CheckPoint>(true);
                if (checkPoint != null)
                {
                    pos = checkPoint.transform.position;
                    rot = checkPoint.transform.rotation;
                }
                else
                {
                    Debug.LogError("Checkpoint object does not have a checkpoint script!");
                }
            }
            if (!cachedCheckpointPositions.ContainsKey(id))
            {
                cachedCheckpointPositions.Add(id, pos);
            }
            else
            {
                cachedCheckpointPositions[id] = pos;
            }
            if (!cachedCheckpointRotations.ContainsKey(id))
            {
                cachedCheckpointRotations.Add(id, rot);
            }
            else
            {
                cachedCheckpointRotations[id] = rot;
            }
        }
    }

    /// <summary>
    /// Returns null when no start prefab is set. The clone shares its Data with the source and is
    /// placed at endlessStartingHeight. Its start-line pose is cached under the empty key only if
    /// that key is still free.
    /// </summary>
    public TrackPiece SpawnEndlessStartPiece()
    {
        if (endlessStartPiece == null)
        {
            return null;
        }
        TrackPiece startPiece = GameObject.Instantiate(endlessStartPiece);
        startPiece.transform.localPosition = new Vector3(0, endlessStartingHeight, 0);
        startPiece.transform.localRotation = Quaternion.identity;
        startPiece.transform.localScale = Vector3.one;

        startPiece.Data = endlessStartPiece.Data;
        startPiece.name = "Start (Endless)";

        TrackPiece tpInstance = startPiece;
        if (tpInstance)
        {
            SetTrackPieceInstanceSegmentSet(ref tpInstance);
        }

        Vector3 pos = startPiece.transform.localPosition;
        Quaternion rot = startPiece.transform.localRotation;

        StartLine startLine = startPiece.GetComponentInChildren<StartLine>();
        if (startLine != null)
        {
            pos = startLine.transform.position;
            rot = startLine.transform.rotation;
        }

        if (!cachedCheckpointPositions.ContainsKey(string.Empty))
        {
            cachedCheckpointPositions.Add(string.Empty, pos);
        }
        if (!cachedCheckpointRotations.ContainsKey(string.Empty))
        {
            cachedCheckpointRotations.Add(string.Empty, rot);
        }

        startPiece.Rebuild();

        return startPiece;
    }

    /// <summary>
    /// Makes each non-null piece visible and resets each of its non-null resettable components.
    /// </summary>
    public void ResetTrack(TrackLoadData track)
    {
        for (int i = 0; i < track.buildingBlocks.Count; i++)
        {
            if (track.buildingBlocks[i] == null) continue;
            Piece piece = track.buildingBlocks[i];
            piece.UpdateCameraVisibility(true);

            List<ResettableComponent> resettableComponents = track.buildingBlocks[i].ResettableComponents;
            for (int j = 0; j < resettableComponents.Count; j++)
            {
                if (resettableComponents[j] != null)
                {
                    resettableComponents[j].ResetComponent();
                }
            }
        }
    }
    /// <summary>
    /// Does all resets at once and always returns null.
    /// </summary>
    public Coroutine ResetTracks()
    {
        for (int i = 0; i < tracks.Count; i++)
        {
            TrackLoadData track = tracks[i];
            ResetTrack(track);
        }

        return null;
    }

    /// <summary>
    /// Loads the prefab synchronously and places it with local coordinates under the parent. It
    /// always joins track 0 and container 0 and is rebuilt at once. Returns null with an error when
    /// the prefab is not found.
    /// </summary>
    public Piece SpawnBuildingBlockEditor(PieceData bb, Transform parent = null)
    {
        Piece prefab = TRResources.Load<Piece>("Track Data/Pieces/" + bb.Source);
        if (!prefab)
        {
            Debug.LogError("TrackPiece \"" + bb.Source + "\" not found.");
            return null;
        }

        Piece instance = GameObject.Instantiate(prefab, parent);
        instance.transform.localScale = bb.Scale;
        instance.transform.localPosition = bb.Position;
        instance.transform.localRotation = bb.Rotation;
        instance.Data = bb;
        instance.name = bb.Source;
        instance.trackContainer = trackContainers[0];
        TrackPiece tpInstance = instance as TrackPiece;
        if (tpInstance)
        {
            SetTrackPieceInstanceSegmentSet(ref tpInstance);
        }
        tracks[0].AddPiece(instance);
        instance.Rebuild();

        return instance;
    }

    /// <summary>
    /// The world point is made local to container 0, then offset by the piece's pivot so the pivot
    /// lands on it. Rotation is identity and scale one. A failed spawn leaves nothing selected.
    /// </summary>
    public void SpawnPieceAt(Piece piece, Vector3 pos, bool select = true)
    {
        Vector3 gridPosRelativeToTrackContainer = trackContainers[0].transform.worldToLocalMatrix.MultiplyPoint3x4(pos);

        PieceData pieceData = new PieceData(piece.name, gridPosRelativeToTrackContainer - piece.LocalPivotPosition, Quaternion.identity, Vector3.one);
        Piece spawnedPiece = SpawnBuildingBlockEditor(pieceData, trackContainers[0].transform);
        if (select)
        {
            Piece.Selected = spawnedPiece;            
        }
        else
        {
            Piece.Selected = null;
        }
    }

    /// <summary>
    /// In the editor the checkpoint cache is rebuilt on every call. In endless mode a null
    /// identifier means the empty key, the start line. Otherwise an uncached identifier falls back
    /// to the first start piece in track order, then to Vector3.zero.
    /// </summary>
    public Vector3 GetStartingPosition(string currentCheckpointIdentifier)
    {
        if (LevelManager.Instance.IsLevelEditor)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                CacheCheckPoints(tracks[i], trackContainers[i]);
            }
        }
        if (GameController.IsEndlessMode() && currentCheckpointIdentifier == null)
        {
            currentCheckpointIdentifier = string.Empty;
        }

        if (currentCheckpointIdentifier != null && cachedCheckpointPositions.ContainsKey(currentCheckpointIdentifier))
        {
            return cachedCheckpointPositions[currentCheckpointIdentifier];
        }

        for (int i = 0; i < tracks.Count; i++)
        {
            TrackLoadData track = tracks[i];
            for (int k = 0; k < track.buildingBlocks.Count; k++)
            {
                Piece buildingBlock = track.buildingBlocks[k];
                if (buildingBlock == null) continue;
                if (buildingBlock.Data.IsStart)
                {
                    buildingBlock.UpdateCameraVisibility(true);
                    StartLine startLine = buildingBlock.GetComponentInChildren<StartLine>();
                    if (startLine != null)
                    {
                        return startLine.transform.position;
                    }
                    return buildingBlock.Data.Position;
                }
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// A cached identifier wins. Endless mode otherwise gives identity; elsewhere the first start
    /// piece's StartLine rotation or data rotation is used, then identity.
    /// </summary>
    public Quaternion GetStartingRotation(string currentCheckpointIdentifier)
    {
        if (currentCheckpointIdentifier != null && cachedCheckpointRotations.ContainsKey(currentCheckpointIdentifier))
        {
            return cachedCheckpointRotations[currentCheckpointIdentifier];
        }

        if (GameController.IsEndlessMode())
        {
            return Quaternion.identity;
        }

        for (int i = 0; i < tracks.Count; i++)
        {
            TrackLoadData track = tracks[i];
            for (int k = 0; k < track.buildingBlocks.Count; k++)
            {
                Piece buildingBlock = track.buildingBlocks[k];
                if (buildingBlock == null) continue;
                if (buildingBlock.Data.IsStart)
                {
                    StartLine startLine = buildingBlock.GetComponentInChildren<StartLine>();
                    if (startLine != null)
                    {
                        return startLine.transform.rotation;
                    }
                    return buildingBlock.Data.Rotation;
                }
            }
        }
        return Quaternion.identity;
    }



    /// <summary>
    /// Per-track load settings plus runtime state: the loaded data, the spawned pieces and
    /// per-source and total counts.
    /// </summary>
    [Serializable]
    public class TrackLoadData
    {
        public string levelName;
        public TrackFileLocation trackFileLocation;
        public Track trackData;
        public int totalBlockCounter = 0;
        public List<Piece> buildingBlocks = new List<Piece> ();
        public Dictionary<string, int> buildingBlockCounter = new Dictionary<string, int>();


        /// <summary>
        /// Counts per source and in total; the piece's Data must already be set.
        /// </summary>
        public void AddPiece(Piece piece)
        {
            buildingBlocks.Add(piece);
            if (buildingBlockCounter.ContainsKey(piece.Data.Source))
            {
                buildingBlockCounter[piece.Data.Source]++;
            }
            else
            {
                buildingBlockCounter.Add(piece.Data.Source, 1);
            }
            totalBlockCounter++;
        }

        /// <summary>
        /// Counters change only when the piece was actually in the list. A source's entry is
        /// removed when its count reaches zero.
        /// </summary>
        public void RemovePiece(Piece piece)
        {
            if (buildingBlocks.Remove(piece))
            {
                if(--buildingBlockCounter[piece.Data.Source] == 0)
                {
                    buildingBlockCounter.Remove(piece.Data.Source);
                }
                totalBlockCounter--;
            }
        }
    }
}
