/*
 * Replays a recorded run as a translucent ghost rider that the player races against or watches.
 * LoadRecording decodes the recording bytes, picks the character and ride identifiers, and calls
 * InitByIds. InitByIds loads both assets and, through InitializeCharacter or Init, creates them
 * under their containers and swaps their materials to the ghost shader. Once both instances exist,
 * didFinishLoading opens Update, which fades the ghost by its distance to the physical player and
 * moves it to the interpolated recorded pose for the current game time. Reaching the final record
 * marks the ghost finished, arms the trigger collider and lets FixedUpdate start the break
 * routine, which ends by raising OnDidFinishGhost.
 */
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using StringExt;
using UnityEngine;

public class GhostPlayer : MonoBehaviour
{
    #region Members
    /// <summary>
    /// Raised at the end of PlayGhostDeathRoutine, whether its full second ran out or it stopped
    /// early because the trigger collider was turned off.
    /// </summary>
    public System.Action OnDidFinishGhost;
    /// <summary>
    /// Parent of the character instance, which is created at the origin and attached without
    /// keeping world position, so it sits at the container's local origin.
    /// </summary>
    public Transform characterContainer;
    /// <summary>
    /// Parent of the ride instance, attached the same way as the character.
    /// </summary>
    public Transform rideContainer;
    /// <summary>
    /// Set on every swapped material of the character and ride; it must expose the fade float that
    /// Update writes.
    /// </summary>
    public Shader ghostShader;

    [HideInInspector]
    public Character CharInstance;
    [HideInInspector]
    public Ride RideInstance;

    /// <summary>
    /// Set by InternalInit once both instances exist, or by LoadRecording when it skips or fails;
    /// until it is set, Update does nothing.
    /// </summary>
    private bool didFinishLoading = false;

    /// <summary>
    /// Renderers whose materials got the ghost shader. A renderer is added once per swapped
    /// material, so it can appear several times.
    /// </summary>
    List<Renderer> ghostRenderers = new List<Renderer>();
    /// <summary>
    /// Squared distance at which the raw fade term reaches one half; see Update.
    /// </summary>
    private const float C_halfAlphaDistSqr = 1f;
    /// <summary>
    /// Last fade written to the materials. -1 lies outside the computed range, so setting it back
    /// to -1 makes the next Update write again.
    /// </summary>
    private float lastSetAlpha = -1;

    /// <summary>
    /// Index of the last record. GetPositionForGameTime scans only up to it and needs it above zero
    /// to scan at all.
    /// </summary>
    private int maxLoadedRecordingIndexNr = 0;
    /// <summary>
    /// Reused result of GetPositionForGameTime for interpolated poses, overwritten on each call.
    /// </summary>
    private RecordObject cachedRecordObj = new RecordObject();
    /// <summary>
    /// Decoded records. LoadRecording clears and refills this list, then points loadedRecording at
    /// the same list.
    /// </summary>
    private List<RecordObject> cachedRecording = new List<RecordObject>();
    /// <summary>
    /// Stored by InternalInitByIds. InternalInit checks them against the universal character prefix
    /// and the list of incompatible rides.
    /// </summary>
    private string rideIdentifier = string.Empty;
    private string characterIdentifier = string.Empty;

    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    private GameController GameController { get { return Singleton<GameController>.Instance; } }
    #endregion

    #region Properties
    [HideInInspector]
    public float FurthestDistance { get; private set; }

    /// <summary>
    /// True once loading finished or was given up, so on its own it does not mean both instances
    /// exist.
    /// </summary>
    public bool IsFullyInitialized
    {
        get
        {
            if (didFinishLoading)
            {
                return true;
            }

            return false;
        }
    }

    private bool IsObservingGhost
    {
        get { return GameController.IsObserving; }
    }
    #endregion

    #region UnityMethods
    /// <summary>
    /// Seeds oldpos so the first CalculateVelocity measures from the spawn point rather than from
    /// the world origin.
    /// </summary>
    private void Awake()
    {
        FurthestDistance = 0f;

        oldpos = transform.position;
    }
    #endregion

    public void InitByIds(string characterIdentifier, string rideIdentifier)
    {
        // Runs the loads as a coroutine so the character and ride requests are issued on separate
        // frames.
        StartCoroutine(InternalInitByIds(characterIdentifier, rideIdentifier));
    }

    public IEnumerator InternalInitByIds(string characterIdentifier, string rideIdentifier)
    {
        // The character callback ends in Init(null, null) and the ride callback passes the ride
        // prefab to Init. Whichever InternalInit runs with both instances in place completes the
        // setup.
        ResourceLoader.Instance.Load("Player/Characters/" + characterIdentifier, OnCharacterLoaded);
        yield return null;
        ResourceLoader.Instance.Load("Player/Rides/" + rideIdentifier, OnRideLoaded);

        // The identifiers are stored only after both requests are issued; InternalInit reads them
        // when it swaps shaders.
        this.rideIdentifier = rideIdentifier;
        this.characterIdentifier = characterIdentifier;
    }

    /// <summary>
    /// Used when the requested character is missing; the identifier comes from the data sheet
    /// settings. If this load also yields nothing, InitializeCharacter gets null and only
    /// Init(null, null) runs.
    /// </summary>
    private void LoadFallbackCharacter()
    {
        string characterIdentifier = DataSheet.Settings.Get("fallback_character_identifier");
        ResourceLoader.Instance.Load("Player/Characters/" + characterIdentifier,
            (obj) =>
            {
                InitializeCharacter(obj as CharacterScriptable);
            }
        );
    }
    /// <summary>
    /// Same fallback for the ride, passing the loaded prefab straight to Init.
    /// </summary>
    private void LoadFallbackRide()
    {
        string rideIdentifier = DataSheet.Settings.Get("fallback_ride_identifier");
        ResourceLoader.Instance.Load("Player/Rides/" + rideIdentifier,
            (obj) =>
            {
                Init(null, obj as GameObject);
            }
        );
    }

    /// <summary>
    /// A null result from the loader means the asset was not found, so the fallback is loaded
    /// instead.
    /// </summary>
    void OnCharacterLoaded(Object charData)
    {
        if (charData == null)
        {
            LoadFallbackCharacter();
        }
        else
        {
            InitializeCharacter(charData as CharacterScriptable);
        }
    }

    void OnRideLoaded(Object ridePrefab)
    {
        if (ridePrefab == null)
        {
            LoadFallbackRide();
        }
        else
        {
            Init(null, ridePrefab as GameObject);
        }
    }

    /// <summary>
    /// Keeps the current character instance when it was built from the same prefab and only
    /// reinitialises it; a different prefab destroys it and creates a new one. The Character
    /// component is disabled so this object drives the pose. Init(null, null) then reruns setup,
    /// which completes only if a ride instance already exists.
    /// </summary>
    public void InitializeCharacter(CharacterScriptable characterData)
    {
        if (characterData != null)
        {
            if (CharInstance != null && CharInstance.CharData.Prefab != characterData.Prefab)
            {
                Destroy(CharInstance.gameObject);
                CharInstance = null;
            }

            if (CharInstance == null)
            {
                var res = Instantiate(characterData.Prefab, Vector3.zero, Quaternion.identity);
                CharInstance = res.GetComponent<Character>();
            }

            CharInstance.Init(characterData);
            CharInstance.transform.SetParent(characterContainer.transform, false);
            CharInstance.enabled = false;
        }

        Init(null, null);
    }

    /// <summary>
    /// Either prefab may be null, in which case that instance is left as it is.
    /// </summary>
    public void Init(GameObject characterPrefab, GameObject ridePrefab)
    {
        StartCoroutine(InternalInit(characterPrefab, ridePrefab));
    }

    IEnumerator InternalInit(GameObject characterPrefab, GameObject ridePrefab)
    {
        // Makes Update rewrite the fade onto the new materials, and drops renderers that may
        // belong to destroyed instances.
        lastSetAlpha = -1;
        ghostRenderers.Clear();
        if (characterPrefab != null)
        {
            if (CharInstance != null)
            {
                Destroy(CharInstance.gameObject);
            }

            var res = Instantiate(characterPrefab, Vector3.zero, Quaternion.identity);
            CharInstance = res.GetComponent<Character>();
            if (CharInstance != null)
            {
                CharInstance.transform.SetParent(characterContainer.transform, false);
                CharInstance.enabled = false;

                if (!IsObservingGhost)
                {
                    //Disable all inside colliders and rigidbodies of the ride, else ragdoll dies easily due to rigidbody physics
                    var colliders = RideInstance.GetComponentsInChildren<Collider>();
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        colliders[i].enabled = false;
                    }

                    var rigidbodies = RideInstance.GetComponentsInChildren<Rigidbody>();
                    for (int i = 0; i < rigidbodies.Length; i++)
                    {
                        rigidbodies[i].Sleep();
                    }
                }
            }
        }
        yield return null;
        if (ridePrefab != null)
        {
            if (RideInstance != null)
            {
                Destroy(RideInstance.gameObject);
            }

            // The new ride is attached without keeping world position, and its Ride component is
            // disabled so playback drives it.
            var res = Instantiate(ridePrefab, Vector3.zero, Quaternion.identity);
            RideInstance = res.GetComponent<Ride>();
            if (RideInstance != null)
            {
                RideInstance.transform.SetParent(rideContainer.transform, false);
                RideInstance.enabled = false;

                if (!IsObservingGhost)
                {
                    //Disable all inside colliders and rigidbodies of the ride, else ragdoll dies easily due to rigidbody physics
                    var colliders = RideInstance.GetComponentsInChildren<Collider>();
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        colliders[i].enabled = false;
                    }

                    var rigidbodies = RideInstance.GetComponentsInChildren<Rigidbody>();
                    for (int i = 0; i < rigidbodies.Length; i++)
                    {
                        rigidbodies[i].Sleep();
                    }
                }
            }
        }
        yield return null;

        // When racing, the whole hierarchy goes to the ghost layer while the trigger collider is
        // moved to the obstacle layer. When observing, the layers are left as they are.
        if (!IsObservingGhost)
        {
            gameObject.SetLayerRecursively(UphillRushHash.LAYER_GHOST);
            ghostPlayerTrigger.SetLayer(UphillRushHash.LAYER_OBSTACLE);

            //Disable destructible dummies
            destructibleCollider.enabled = false;
        }
        else
        {
            //Enable destructible dummies
            destructibleCollider.enabled = true;
        }

        // Setup completes only when both instances exist. The IK of the character is linked to the
        // ride's IK controller before it is initialised.
        if (CharInstance != null && RideInstance != null)
        {
            CharInstance.CharacterIK.RideIK = RideInstance.GetComponent<RideIKController>();
            CharInstance.CharacterIK.InitIK();
            ghostRenderers.Clear();
            // Characters whose identifier starts with CH_Universal keep their materials and get no
            // fade.
            if (!characterIdentifier.StartsWithFast("CH_Universal"))
            {
                var charRenderers = CharInstance.GetComponentsInChildren<Renderer>();

                for (int i = 0; i < charRenderers.Length; i++)
                {
                    // Only mesh and skinned mesh renderers are converted; any other renderer keeps
                    // its shader.
                    if (!(charRenderers[i] is MeshRenderer) && !(charRenderers[i] is SkinnedMeshRenderer))
                    {
                        continue;
                    }

                    for (int j = 0; j < charRenderers[i].materials.Length; j++)
                    {
                        // Materials whose name begins with NULL are left alone.
                        if (!charRenderers[i].materials[j].name.StartsWithFast("NULL"))
                        {
                            charRenderers[i].materials[j].shader = ghostShader;
                            ghostRenderers.Add(charRenderers[i]);
                        }
                    }
                }
            }

            // Rides listed as incompatible keep their own materials, so only the character fades.
            bool ridesFound = !Constants.C_INCOMPATIBLE_RIDES_FOR_GHOST_SHADER.Contains(rideIdentifier);

            if (ridesFound)
            {
                var rideRenderers = RideInstance.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < rideRenderers.Length; i++)
                {
                    if (!(rideRenderers[i] is MeshRenderer) && !(rideRenderers[i] is SkinnedMeshRenderer))
                    {
                        continue;
                    }

                    for (int j = 0; j < rideRenderers[i].materials.Length; j++)
                    {
                        if (!rideRenderers[i].materials[j].name.StartsWithFast("NULL"))
                        {
                            rideRenderers[i].materials[j].shader = ghostShader;
                            ghostRenderers.Add(rideRenderers[i]);
                        }
                    }
                }
            }

            // An observed ghost becomes the camera target with zero blend time; when racing, the
            // ride camera is switched off. The character camera is switched off in both cases.
            if (GameController.IsObserving)
            {
                RideInstance.FollowingCamera.gameObject.SetActive(true);
                LevelManager.Instance.MainCamera.SetCamera(RideInstance.FollowingCamera, 0f, MainCamera.Blender.FadeCurve.Smooth);
            }
            else
            {
                RideInstance.FollowingCamera.gameObject.SetActive(false);
            }
            CharInstance.FollowingCamera.gameObject.SetActive(false);

            // A successful load marks the ghost ready only at this point.
            didFinishLoading = true;
        }
    }

    /// <summary>
    /// Loads the bundled recording for the selected track and returns null when that asset is
    /// absent.
    /// </summary>
    private byte[] GetBytesFromRecordingFile()
    {
        byte[] bytes = null;

        string resourceName = GameController.Instance.GetPlayerSelectedTrackResourceName();
        TextAsset file = TRResources.Load("Track Data/Recordings/" + resourceName) as TextAsset;

        if (file)
        {
            bytes = file.bytes;
        }

        return bytes;
    }

    /// <summary>
    /// Decodes a recording and starts loading the ghost's character and ride. Passing null means no
    /// ghost in daily challenge, and the track's bundled recording otherwise. Any exception,
    /// including one from a recording with no records (index -1), is logged and still marks loading
    /// finished, so IsFullyInitialized turns true anyway.
    /// </summary>
    public void LoadRecording(byte[] bytes)
    {
        // Any tutorial state other than -1 skips the ghost entirely but reports it as loaded.
        if (TutorialManager.TutorialState != -1)
        {
            didFinishLoading = true;
            return;
        }

        // Cleared first so that a failed load leaves no stale records for PlayRecording.
        loadedRecording.Clear();

        try
        {
            if (GameController.GameMode == GameMode.DailyChallenge)
            {
                if (bytes == null)
                {
                    didFinishLoading = true;
                    return;
                }
            }
            else
            {
                //First try to get bytes from binary file in the game
                if (bytes == null)
                {
                    bytes = GetBytesFromRecordingFile();
                }
            }

            var recordingContainer = RecordingContainerBinary.ToObject(bytes);
            int levelIndex = (int)PlayerData.selectedLevelIndex;

            //Set levels ride and character
            string levelCharacterIdentifier = recordingContainer.characterId;
            string levelRideIdentifier = recordingContainer.rideId;

            // Identifier priority: the recording's own ids are kept in endless mode or when
            // observing. Otherwise the level's data sheet entries replace them. Finally, the
            // random override, when enabled outside endless mode, replaces each id for which it
            // returns a non-empty value.
            if (!GameController.IsEndlessMode() && !GameController.IsObserving)
            {
                levelCharacterIdentifier = DataSheet.Levels.GetGhostCharacterIdForLevelBasedOnGender(levelIndex);
                levelRideIdentifier = DataSheet.Levels.GetGhostRideIdForLevel(levelIndex);
            }

            //Last, check if we want to use default identifiers for ride and character
            if (DataSheet.Settings.GetBool("ghost_override_charride_enabled") && !GameController.IsEndlessMode())
            {
                string characterIdentifier = DataSheet.Settings.GetRandomOverrideGhostCharacter();
                if (!string.IsNullOrEmpty(characterIdentifier))
                {
                    levelCharacterIdentifier = characterIdentifier;
                }

                string rideIdentifier = DataSheet.Settings.GetRandomOverrideGhostRide();
                if (!string.IsNullOrEmpty(rideIdentifier))
                {
                    levelRideIdentifier = rideIdentifier;
                }
            }

            if (string.IsNullOrEmpty(levelCharacterIdentifier) || string.IsNullOrEmpty(levelRideIdentifier))
            {
                throw new System.Exception("Unable to get identifiers");
            }

            // Asset loading runs in a coroutine while the records below are decoded.
            InitByIds(levelCharacterIdentifier, levelRideIdentifier);

            cachedRecording.Clear();
            foreach (var recordObjBinary in recordingContainer.recording)
            {
                cachedRecording.Add(new RecordObject(recordObjBinary));
            }

            // The last record doubles as the end marker: UpdateTransformAndVelocity compares the
            // returned pose with lastRecordObj by reference.
            loadedRecording = cachedRecording;

            maxLoadedRecordingIndexNr = loadedRecording.Count - 1;
            lastRecordObj = loadedRecording[maxLoadedRecordingIndexNr];
        }
        catch (System.Exception ex)
        {
            Debug.LogError("An error occurred loading the ghost player recording! Output : " + ex);
            didFinishLoading = true;
        }
    }
    /// <summary>
    /// Destroys both instances and then this object.
    /// </summary>
    public void Cleanup()
    {
        if (RideInstance != null)
        {
            Destroy(RideInstance.gameObject);
        }

        if (CharInstance != null)
        {
            Destroy(CharInstance.gameObject);
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Scan start for GetPositionForGameTime. It moves only when the end record is reached, and
    /// ResetGhost puts it back to 0.
    /// </summary>
    private int cachedRecordObjIdx = 0;
    private RecordObject lastRecordObj = null;

    #region Ghost_Observing
    /// <summary>
    /// Runs only after loading is done. It fades the ghost, resets state when a new run starts, and
    /// moves the ghost along the recording until it finishes.
    /// </summary>
    void Update()
    {
        if (!IsFullyInitialized)
        {
            return;
        }

        // Falls back to this object's own position when there is no physical player, which gives a
        // distance of zero.
        Vector3 physPlayerPos = SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer != null ? SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.transform.position : transform.position;
        float finalAlpha = 1f;

        //Ref : https://stackoverflow.com/questions/33541230/c-sharp-converting-a-value-from-a-range-to-a-0-1-range

        //Get distance sqr
        Vector3 distVec = transform.position - physPlayerPos;
        float distVecMagSqr = distVec.sqrMagnitude;

        if (!GameController.IsObserving && !DidFinishGhost)
        {
            //Get dist power
            finalAlpha = 1 - Mathf.Pow(2, -(distVecMagSqr) / C_halfAlphaDistSqr);

            finalAlpha = (finalAlpha + 1) / 2f;
        }
        else
        {
            // While observing, or after the ghost has finished, it is fully opaque.
            finalAlpha = 1f;
        }

        // Materials are written only when the value changes.
        if (lastSetAlpha != finalAlpha)
        {
            lastSetAlpha = finalAlpha;
            for (int i = 0; i < ghostRenderers.Count; i++)
            {
                var ren = ghostRenderers[i];

                foreach (var mat in ren.materials)
                {
                    mat.SetFloat(UphillRushHash.SHADER_GHOST_FADE, finalAlpha);
                }
            }
        }

        // A game time of at most 0.1 is treated as a started or restarted run. bResetCompleted
        // makes ResetGhost run once per start, and the flag is cleared once time moves past 0.1.
        if (LevelManager.Instance.GameTime <= 0.1f)
        {
            if (!bResetCompleted)
            {
                ResetGhost();
            }
        }
        else
        {
            if (bResetCompleted)
            {
                bResetCompleted = false;
            }
        }

        if (!DidFinishGhost)
        {
            DidStart = !DidStart && LevelManager.Instance.GameTime >= 0.5f;
            UpdateLastGameTime();
            // Playback samples the recording at the level's game time.
            UpdateTransformAndVelocity(LevelManager.Instance.GameTime);
        }
    }
    #endregion

    #region PlayRecording_Original
    bool bResetCompleted = false;
    /// <summary>
    /// Gates FixedUpdate. It is set by PlayRecording or UnpauseRecording and cleared by
    /// PauseRecording or at the end of the break routine.
    /// </summary>
    bool isPlaying = false;

    /// <summary>
    /// Drift state for UpdateCalculatedTime; ResetGhost restores the offset, cooldown and strength.
    /// </summary>
    private float CalculatedTime = 0.0f;
    private float TimeOffset = 0.5f;
    private float TimeOffsetCooldown = 0.0f;
    private float TimeOffsetStrength = -1.0f;
    private const float initialStrength = -1f;
    private const float TimeOffsetStrengthMax = 5.0f;
    private const float TimeOffsetStrengthRatePlus = 0.02f;
    private const float TimeOffsetStrengthRateMinus = 0.05f;
    private float TimeOffsetRate = 0.01f;
    private float TimeOffsetValuePerUpdate = 0.1f;
    private bool TimeOffsetState = false;

    private bool DidStart = false;

    /// <summary>
    /// Set when playback returns the final record. It stops movement in Update and lets FixedUpdate
    /// start the break routine.
    /// </summary>
    private bool DidFinishGhost = false;
    private Coroutine ghostBreakRoutine = null;

    [SerializeField]
    private AnimationCurve ghostBreakCurve = null;

    [SerializeField]
    private Collider destructibleCollider = null;
    [SerializeField]
    private GhostPlayerTrigger ghostPlayerTrigger = null;

    [SerializeField]
    private List<DeathCurves> ghostDeathCurves = new List<DeathCurves>();

    /// <summary>
    /// Nudges a time offset based on a position difference, at most once every TimeOffsetRate
    /// seconds. A difference longer than 3 units changes the strength. A sample whose x sign
    /// differs from TimeOffsetState only flips the state. Repeated samples add 0.02 when x is
    /// negative and subtract 0.05 otherwise, clamped to plus or minus 5. Each step adds 0.1 *
    /// strength * deltaTime; strength -1 and deltaTime 0.02 give -0.002 seconds.
    /// </summary>
    private void UpdateCalculatedTime(Vector3 InPositionDiff)
    {
        // Once game time reaches 0.5 while DidStart is still false, the offset is zeroed.
        if (!DidStart && LevelManager.Instance.GameTime >= 0.5f)
        {
            TimeOffset = 0f;
        }

        if (TimeOffsetCooldown < 0f)
        {
            if (InPositionDiff.sqrMagnitude > 3f * 3f)
            {
                if (InPositionDiff.x < 0f)
                {
                    if (TimeOffsetState)
                    {
                        TimeOffsetState = false;
                    }
                    else
                    {
                        TimeOffsetStrength += TimeOffsetStrengthRatePlus;
                    }
                }
                else
                {
                    if (!TimeOffsetState)
                    {
                        TimeOffsetState = true;
                    }
                    else
                    {
                        TimeOffsetStrength -= TimeOffsetStrengthRateMinus;
                    }
                }
                TimeOffsetStrength = Mathf.Clamp(TimeOffsetStrength, -TimeOffsetStrengthMax, TimeOffsetStrengthMax);
            }
            TimeOffset += TimeOffsetValuePerUpdate * TimeOffsetStrength * Time.deltaTime;
            TimeOffsetCooldown = TimeOffsetRate;
        }
        else
        {
            TimeOffsetCooldown -= Time.deltaTime;
        }

        CalculatedTime = LevelManager.Instance.GameTime + TimeOffset;
    }
    /// <summary>
    /// Stores CalculatedTime in lastGameTime, or 0.5 before the ghost has started.
    /// </summary>
    void UpdateLastGameTime()
    {
        float GameTime = CalculatedTime;

        if (!DidStart)
        {
            GameTime = 0.5f;
        }

        if (lastGameTime == GameTime)
        {
            return;
        }

        lastGameTime = GameTime;
    }

    /// <summary>
    /// Places the ghost at the recorded pose for InGameTime, and leaves it where it is when no pose
    /// is found.
    /// </summary>
    void UpdateTransformAndVelocity(float InGameTime)
    {
        var pos = GetPositionForGameTime(InGameTime);

        if (pos != null)
        {
            transform.SetPositionAndRotation(pos.position, pos.rotation);

            CalculateVelocity();

            // Example: a velocity of (10, 0, 0) gives (0, 0.5, 0) - (1, 0, 0) = (-1, 0.5, 0) for
            // the global flame vector.
            Shader.SetGlobalVector(UphillRushHash.SHADER_UNIVERSALFLAME, (Vector3.up * 0.5f) - (Velocity * 0.1f));

            if (GameController.IsObserving)
            {
                // An observed ghost drives the endless track update in place of the player.
                SingleSceneSingleton<TrackManager>.Instance.EndlessUpdate(transform.position);
            }

            // Furthest progress is measured along world x only.
            FurthestDistance = Mathf.Max(FurthestDistance, this.transform.position.x);

            // Reference equality with the final record marks the end and enables the trigger
            // collider, so the player can then run into the ghost.
            if (pos == lastRecordObj)
            {
                DidFinishGhost = true;
                ghostPlayerTrigger.SetCollider(true);
            }
        }
    }

    /// <summary>
    /// Does nothing without records or when already playing; UnpauseRecording sets the flag without
    /// these checks.
    /// </summary>
    public void PlayRecording()
    {
        if (loadedRecording.Count == 0)
        {
            return;
        }

        if (isPlaying)
        {
            return;
        }

        isPlaying = true;
    }
    public void UnpauseRecording()
    {
        isPlaying = true;
    }
    public void PauseRecording()
    {
        isPlaying = false;
    }

    /// <summary>
    /// Plays the break animation from where the ghost finished. 300 samples of ghostBreakCurve
    /// become x offsets, which are stepped through over one second. The loop stops early when the
    /// trigger collider is off, as GhostPlayerTrigger does on contact. Either way, playback then
    /// stops and OnDidFinishGhost is raised.
    /// </summary>
    IEnumerator PlayGhostDeathRoutine()
    {
        Vector3 finishPosition = transform.position;

        List<Vector3> playDeathList = new List<Vector3>();
        int sampleCount = 300;
        for (int i = 0; i < sampleCount; i++)
        {
            float posVal = (i) / (float)sampleCount;

            float curveValue = ghostBreakCurve.Evaluate(posVal);
            playDeathList.Add(new Vector3(curveValue, 0f, 0f));
        }

        float duration = 1f;
        float time = 0f;

        while (time < duration)
        {
            if (!ghostPlayerTrigger.GetColliderState())
                break;

            float progress = time / duration;
            // The index reaches 300 at the end of the second, one past the last sample 299, hence
            // the clamp below. At time 0.5 the index is 150.
            float val = Mathf.Lerp(0, sampleCount, progress);
            int index = Mathf.RoundToInt(val);

            if (index >= playDeathList.Count)
            {
                index = playDeathList.Count - 1;
            }
            Vector3 positionToTake = playDeathList[index];

            transform.position = (finishPosition + positionToTake);

            time += Time.deltaTime;
            yield return null;
        }

        isPlaying = false;

        if (OnDidFinishGhost != null)
        {
            OnDidFinishGhost();
        }
    }

    /// <summary>
    /// Returns playback to the start: scan index 0, offset 0.5, initial strength, not started, not
    /// finished, trigger off and no distance. A running break routine is stopped so it cannot keep
    /// moving the ghost.
    /// </summary>
    internal void ResetGhost()
    {
        cachedRecordObj = new RecordObject();
        cachedRecordObjIdx = 0;

        TimeOffset = 0.5f;
        TimeOffsetCooldown = TimeOffsetRate;
        TimeOffsetStrength = initialStrength;
        DidStart = false;
        DidFinishGhost = false;
        ghostPlayerTrigger.SetCollider(false);
        FurthestDistance = 0f;

        if (ghostBreakRoutine != null)
        {
            StopCoroutine(ghostBreakRoutine);
            ghostBreakRoutine = null;
        }

        bResetCompleted = true;
    }

    Vector3 newpos;
    public Vector3 Velocity;
    Vector3 oldpos;
    /// <summary>
    /// Finite difference per frame: moving 0.2 units in a 0.02 second frame gives 10 units per
    /// second.
    /// </summary>
    void CalculateVelocity()
    {
        newpos = transform.position;
        Velocity = (newpos - oldpos) / Time.deltaTime;
        oldpos = newpos;
        newpos = transform.position;
    }

    /// <summary>
    /// While playing, keeps the break routine in step with DidFinishGhost. It is started once when
    /// the ghost finishes and stopped when a reset clears the flag.
    /// </summary>
    void FixedUpdate()
    {
        if (!isPlaying)
            return;

        if (!DidFinishGhost)
        {
            if (ghostBreakRoutine != null)
            {
                StopCoroutine(ghostBreakRoutine);
                ghostBreakRoutine = null;
            }
        }
        else
        {
            if (ghostBreakRoutine == null)
            {
                ghostBreakRoutine = StartCoroutine(PlayGhostDeathRoutine());
            }
        }
    }

    #region Recording_Original
    #region Playback_Original

    private List<RecordObject> loadedRecording = new List<RecordObject>();
    private float lastGameTime = -1f;

    /// <summary>
    /// Finds the pose at gameTime by scanning pairs of adjacent records from cachedRecordObjIdx.
    /// The first pair whose later timestamp exceeds gameTime is interpolated into the shared
    /// cachedRecordObj. If no pair does, the scan reaches the last record, pairs it with itself and
    /// returns it, and moves the scan start there. Lerp clamps the fraction, so a time before the
    /// first record yields the first pose. With fewer than two records the loop does not run and
    /// null is returned.
    /// </summary>
    RecordObject GetPositionForGameTime(float gameTime)
    {
        if (cachedRecordObj == null)
        {
            cachedRecordObj = new RecordObject();
        }

        for (int i = cachedRecordObjIdx; i <= maxLoadedRecordingIndexNr && maxLoadedRecordingIndexNr > 0; i++)
        {
            RecordObject prevObj = loadedRecording[i];
            RecordObject currObj = i == maxLoadedRecordingIndexNr ? loadedRecording[i] : loadedRecording[i + 1];

            //End case 0 -> 0, endRecord -> endRecord 
            //Used to mark recording as finished
            if (prevObj == currObj)
            {
                cachedRecordObjIdx = i;
                return prevObj;
            }

            if (currObj.timestamp > gameTime)
            {
                //Get interpolation fraction

                var timeDiff = currObj.timestamp - prevObj.timestamp;
                var gameTimeDiff = gameTime - prevObj.timestamp;
                // Example: records at 1.0 s (x = 10) and 1.15 s (x = 13), with gameTime 1.1, give
                // a fraction of 0.1 / 0.15 ≈ 0.667 and x = 12.
                var interpFrac = gameTimeDiff / timeDiff;

                //Get position of point on x axis where time is gameTime
                Vector3 finalPos = Vector3.Lerp(prevObj.position, currObj.position, interpFrac);
                Quaternion finalRot = Quaternion.Lerp(prevObj.rotation, currObj.rotation, interpFrac);

                cachedRecordObj.position = finalPos;
                cachedRecordObj.rotation = finalRot;
                cachedRecordObj.timestamp = gameTime;
                return cachedRecordObj;
            }
        }

        return null;
    }

    #region GhostDeath
    /// <summary>
    /// Picks one of the configured death curve sets at random; the list must not be empty.
    /// </summary>
    public void TriggerDeath()
    {
        int rand = Random.Range(0, ghostDeathCurves.Count);
        DeathCurves curves = ghostDeathCurves[rand];
        StartCoroutine(PlayCurves(curves));
    }

    [System.Serializable]
    public class DeathCurves
    {
        public AnimationCurve posX;
        public AnimationCurve posY;
        public AnimationCurve posZ;
    }

    /// <summary>
    /// Moves the ghost along three sampled curves for two seconds, adding the offsets to the
    /// position at the moment of death. The index runs only up to 299, the last sample, so no clamp
    /// is needed. At 0.5 s, progress 0.25 gives 74.75, which rounds to 75.
    /// </summary>
    IEnumerator PlayCurves(DeathCurves curves)
    {
        Vector3 initialPosition = transform.position;

        List<Vector3> playDeathList = new List<Vector3>();
        int sampleCount = 300;
        for (int i = 0; i < sampleCount; i++)
        {
            float posVal = (i) / (float)sampleCount;

            float posXCurveVal = curves.posX.Evaluate(posVal);
            float posYCurveVal = curves.posY.Evaluate(posVal);
            float posZCurveVal = curves.posZ.Evaluate(posVal);
            playDeathList.Add(new Vector3(posXCurveVal, posYCurveVal, posZCurveVal));
        }

        float duration = 2f;
        float time = 0f;

        while (time < duration)
        {
            float progress = time / duration;
            float val = Mathf.Lerp(0, sampleCount - 1, progress);
            int index = Mathf.RoundToInt(val);
            Vector3 positionToTake = playDeathList[index];

            transform.position = (initialPosition + positionToTake);

            time += Time.deltaTime;
            yield return null;
        }
    }
    #endregion
    #endregion
    #endregion
    #endregion
}
