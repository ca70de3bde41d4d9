/*
 * Runs a looping showcase of a pack's characters and rides on preview players, either on a
 * rotating turntable or, in ramp mode, on alternating ramp spawn points at a slowed time scale.
 * LoadPackData must run before Show, because it fills the identifier lists that ReloadPool turns
 * into callback-based loads, and those callbacks fill the character and ride pools. Update waits
 * until both pools are loaded and the spawn cooldown has passed, then dresses the next preview
 * player from the pools. A pack holding every character or ride is split into batches that are
 * drained one at a time and swapped in by LoadNextBatch. Hide undoes the camera, the time scale
 * and the loads.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using ExtensionMethods;

public class PreviewModeHandler : SingleSceneSingleton<PreviewModeHandler>
{
	PlayerData PlayerData { get { return GameController.PlayerData; } }
	ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

	[SerializeField]
	Player menuPlayer;
	[SerializeField]
	Player PlayerPrefab;
	/// <summary>
	/// One preview slot: the stage object set in the inspector, and the Player that
	/// InitializePreviewPlayers instantiates under it on each Show.
	/// </summary>
	[Serializable]
	public class PreviewPlayerObject
	{
		public GameObject extraPreviewPlayerObj;
		public Player playerObj;
		public int currentSpawnIndex = 1;
	}
	[Header("General settings")]
	[SerializeField]
	List<PreviewPlayerObject> previewPlayerInstances = new List<PreviewPlayerObject>();
	[SerializeField]
	float secondsUntilNextSpawn = 4f;
	[SerializeField]
	float cameraSpeed = 1f;

	[Header("Camera settings")]
	[SerializeField]
	GameObject mainCameraContainer;
	[SerializeField]
	Camera originalCamera;
	[SerializeField]
	Camera previewCamera;
	[SerializeField]
	Transform cameraRotationPivot;
	[SerializeField]
	Transform CenterPoint;

	[Header("Character Spawnpoints")]
	[SerializeField]
	Transform beginPoint;
	[SerializeField]
	Transform firstSpawnPoint;

	[Header("Ramp mode settings")]
	[SerializeField]
	bool isInRampMode = false;
	[SerializeField]
	List<GameObject> rampmodeCollectionObjects = new List<GameObject>();
	[SerializeField]
	Camera rampCamera;
	[SerializeField]
	Transform spawnpointForRampMode;
	[SerializeField]
	Transform secondSpawnpointForRampMode;
	[SerializeField]
	float rampTiming = 2.5f;
	[SerializeField]
	float newTimeScale = 0.75f;

	/// <summary>
	/// Starts at 0 and is incremented before use, so with two or more slots the first preview shown
	/// is in slot 1.
	/// </summary>
	int selectedPreviewPlayerIndex = 0;
	/// <summary>
	/// Starts at -1 so that the first increment in InitializeNextCharacterAndRideIfPresent selects
	/// pool entry 0.
	/// </summary>
	int selectedCharacterIndex = -1;
	int selectedRideIndex = -1;
	int diamondsInPack = 0;
	[SerializeField]
	int numberOfItemsInABatch = 10;
	int currentRideBatchIndex = 0;
	int currentCharacterBatchIndex = 0;
	/// <summary>
	/// Seconds since the last spawn. It is set to the full interval on Show, so the first preview
	/// spawns as soon as both pools finish loading.
	/// </summary>
	float currentTransitionCooldown;
	float cameraAngle;
	float oldTimeScale;
	bool canLoadNextPreviewPlayer = false;
	bool hasLoadedCharacter = false;
	bool hasLoadedRide = false;
	bool isInLoadingDelay = false;
	/// <summary>
	/// Counts the load requests issued by ReloadPool and the callbacks received for them; the
	/// matching loaded flag turns true when the two counts are equal.
	/// </summary>
	int characterLoadRequests;
	int charactersLoaded;
	int rideLoadRequests;
	int ridesLoaded;
	PreviewPlayerObject nextPlayerObject;
	/// <summary>
	/// Ramp mode alternates between its two spawn points by comparing against this.
	/// </summary>
	Transform lastSpawnPoint;
	List<string> ridesInPack = new List<string>();
	List<string> charactersInPack = new List<string>();
	/// <summary>
	/// These are non-empty only while a pack grants every character or every ride, and
	/// HasAnyBatchesLoaded then switches both pools into drain-and-refill mode.
	/// </summary>
	List<List<DataCharacter>> allCharacterBatches = new List<List<DataCharacter>>();
	List<List<DataRide>> allRidesBatches = new List<List<DataRide>>();
	List<GameObject> ridePool = new List<GameObject>();
	List<CharacterScriptable> characterPool = new List<CharacterScriptable>();
	Quaternion originalRotationOfCameraRotationPivot = Quaternion.identity;
	/// <summary>
	/// Update uses this as its run gate, and other code can read it to tell whether the preview
	/// screen is up.
	/// </summary>
	public static bool IsShowingPreviewScreen { get; private set; }

	/// <summary>
	/// Deactivating the object keeps Update and LateUpdate idle until Show activates it.
	/// </summary>
	protected override void Awake()
	{
		SetInstance(this);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs the first time Show activates the object and captures the pivot rotation that Hide
	/// restores after the turntable has spun.
	/// </summary>
	void Start()
	{
		originalRotationOfCameraRotationPivot = cameraRotationPivot.rotation;
	}

	/// <summary>
	/// Resets selection and batch state, spawns the preview players and switches cameras. In ramp
	/// mode it enables the ramp objects and ramp camera instead of the turntable camera, and it
	/// saves and then lowers Time.timeScale.
	/// </summary>
	public void Show(bool rampMode = false)
	{
		isInRampMode = rampMode;
		selectedCharacterIndex = -1;
		selectedRideIndex = -1;
		selectedPreviewPlayerIndex = 0;
		currentRideBatchIndex = 0;
		currentCharacterBatchIndex = 0;
		hasLoadedCharacter = false;
		hasLoadedRide = false;
		isInLoadingDelay = false;
		// Relies on the pack lists already filled by LoadPackData; with empty lists both load
		// flags are set at once and the player's own skins are shown.
		InitializePreviewPlayers();
		rampCamera.enabled = false;
		if(isInRampMode)
		{
			for (int i = 0; i < rampmodeCollectionObjects.Count; i++)
			{
				rampmodeCollectionObjects[i].SetActive(true);
			}
			mainCameraContainer.SetActive(false);
			rampCamera.enabled = true;
			oldTimeScale = Time.timeScale;
			Time.timeScale = newTimeScale;
		}
		else
		{
			LevelManager.Instance.MainCamera.SetCamera(previewCamera, 0.0f, MainCamera.Blender.FadeCurve.Smooth);
		}
		gameObject.SetActive(true);
		PackHighlightEffect.SetHighlightEffect(false);
		IsShowingPreviewScreen = true;
	}
	/// <summary>
	/// Restores the time scale that Show saved in ramp mode. The ResetTimeScale call that follows
	/// runs in every mode and leaves the final value to GameController.
	/// </summary>
	public void Hide()
	{
		diamondsInPack = 0;
		menuPlayer.ResetPlayerReference();
		cameraAngle = 0f;
		cameraRotationPivot.rotation = originalRotationOfCameraRotationPivot;
		// Also unloads every pack asset and clears the batches, so the next LoadPackData starts
		// from nothing.
		CleanupPreviewPlayers();
		if (isInRampMode)
		{
			for (int i = 0; i < rampmodeCollectionObjects.Count; i++)
			{
				rampmodeCollectionObjects[i].SetActive(false);
			}
			mainCameraContainer.SetActive(true);
			rampCamera.enabled = false;
			Time.timeScale = oldTimeScale;
		}
		gameObject.SetActive(false);
		PackHighlightEffect.SetHighlightEffect(true);
		IsShowingPreviewScreen = false;
		GameController.Instance.ResetTimeScale();
	}

	/// <summary>
	/// Creates a fresh Player under each slot's stage object and skips slots without one. Outside
	/// ramp mode the body is kinematic and flagged as a menu player so it stays on the turntable;
	/// in ramp mode it moves under physics.
	/// </summary>
	void InitializePreviewPlayers()
	{
		ReloadPool();

		for (int i = 0; i < previewPlayerInstances.Count; i++)
		{
			PreviewPlayerObject playerObj = previewPlayerInstances[i];
			GameObject previewPlayerObj = playerObj.extraPreviewPlayerObj;
			if (previewPlayerObj == null)
			{
				continue;
			}

			previewPlayerObj.SetActive(true);
			playerObj.playerObj = Instantiate(PlayerPrefab, previewPlayerObj.transform, false);
			Player playerScript = playerObj.playerObj;
			if (playerScript == null)
			{
				continue;
			}

			PhysicalPlayer physicalPlayer = playerScript.PhysicalPlayer;
			if (physicalPlayer == null)
			{
				continue;
			}

			physicalPlayer.IsMenuPlayer = !isInRampMode;

			Rigidbody rigidbody = physicalPlayer.Rigidbody;
			if(rigidbody != null)
			{
				rigidbody.isKinematic = !isInRampMode;
			}
		}

		menuPlayer.gameObject.SetActive(false);
		currentTransitionCooldown = isInRampMode ? rampTiming : secondsUntilNextSpawn;
	}

	/// <summary>
	/// Advances to the next slot with wrap-around (with 3 slots: 1, 2, 0, 1), dresses it, and then
	/// places its rigidbody. In ramp mode the velocity is zeroed and the spawn point alternates,
	/// starting with the second ramp point because lastSpawnPoint begins null. Otherwise the body
	/// goes to beginPoint, or to firstSpawnPoint when isFirstCharacter is true.
	/// </summary>
	void LoadNextPreviewPlayer(bool isFirstCharacter = false)
	{
		selectedPreviewPlayerIndex++;
		if (selectedPreviewPlayerIndex >= previewPlayerInstances.Count)
		{
			selectedPreviewPlayerIndex = 0;
		}
		nextPlayerObject = previewPlayerInstances[selectedPreviewPlayerIndex];
		InitializeNextCharacterAndRideIfPresent();

		Rigidbody playerRigidbody = nextPlayerObject.playerObj.PhysicalPlayer.Rigidbody;
		if (playerRigidbody == null)
		{
			return;
		}

		Transform spawnPoint;

		if (isInRampMode)
		{
			if(lastSpawnPoint == secondSpawnpointForRampMode)
			{
				spawnPoint = spawnpointForRampMode;
			}
			else
			{
				spawnPoint = secondSpawnpointForRampMode;
			}
			playerRigidbody.velocity = Vector3.zero;
			playerRigidbody.rotation = spawnPoint.rotation;
		}
		else
		{
			if (isFirstCharacter)
			{
				spawnPoint = firstSpawnPoint;
			}
			else
			{
				spawnPoint = beginPoint;
			}
		}

		playerRigidbody.position = spawnPoint.position;
		lastSpawnPoint = spawnPoint;
	}

	/// <summary>
	/// Takes one character and one ride from the pools. Without batches the index cycles: a pool of
	/// 3 gives 0, 1, 2, and then 3 fails IsInRange and wraps to 0. With batches the index is forced
	/// to 0 and the entry is removed, so the pool drains front to back. Because HasAnyBatchesLoaded
	/// covers both categories, a pool of named items drains as well. An empty pool or a null entry
	/// falls back to the player's own skin.
	/// </summary>
	void InitializeNextCharacterAndRideIfPresent()
	{
		bool hasInitializedCharacter = false;
		bool hasInitializedRide = false;

		if (characterPool.Count > 0)
		{
			selectedCharacterIndex++;

			if(HasAnyBatchesLoaded())
			{
				selectedCharacterIndex = 0;
			}

			if (!characterPool.IsInRange(selectedCharacterIndex))
			{
				selectedCharacterIndex = 0;
			}

			CharacterScriptable randomPreviewPlayerCharacter = characterPool[selectedCharacterIndex];

			if(HasAnyBatchesLoaded())
			{
				characterPool.RemoveAt(selectedCharacterIndex);
			}

			if (nextPlayerObject != null && randomPreviewPlayerCharacter != null)
			{
	 			nextPlayerObject.playerObj.InitializeCharacter(randomPreviewPlayerCharacter);
				hasInitializedCharacter = true;
			}
		}

		if (ridePool.Count > 0)
		{
			selectedRideIndex++;

			if (HasAnyBatchesLoaded())
			{
				selectedRideIndex = 0;
			}
			
			if (!ridePool.IsInRange(selectedRideIndex))
			{
				selectedRideIndex = 0;
			}

			GameObject randomPreviewPlayerRide = ridePool[selectedRideIndex];
			
			if(HasAnyBatchesLoaded())
			{
				ridePool.RemoveAt(selectedRideIndex);
			}
			
			if (nextPlayerObject != null && randomPreviewPlayerRide != null)
			{
				nextPlayerObject.playerObj.Init(null,randomPreviewPlayerRide);
				hasInitializedRide = true;
			}
		}

		if (!hasInitializedCharacter)
		{
			LoadPlayerCharacter();
		}

		if (!hasInitializedRide)
		{
			LoadPlayerRide();
		}

		// Once both pools are drained in batch mode, the next batch is loaded. Its ReloadPool
		// clears the load flags, so Update waits again before the next spawn.
		if (HasAnyBatchesLoaded () && ridePool.Count == 0 && characterPool.Count == 0) {
			LoadNextBatch ();
		}
	}

	/// <summary>
	/// A spawn needs the cooldown passed, no loading delay and both load flags set.
	/// canLoadNextPreviewPlayer stays latched while loads finish, and the cooldown restarts only
	/// when a spawn actually happens.
	/// </summary>
	void Update()
	{
		if (!IsShowingPreviewScreen)
		{
			return;
		}

		currentTransitionCooldown += Time.deltaTime;
		var targetCooldown = isInRampMode ? rampTiming : secondsUntilNextSpawn;
		if (currentTransitionCooldown > targetCooldown)
		{
			canLoadNextPreviewPlayer = true;
		}

		if(canLoadNextPreviewPlayer && !isInLoadingDelay && hasLoadedCharacter && hasLoadedRide)
		{
			currentTransitionCooldown = 0f;

			LoadNextPreviewPlayer();

			canLoadNextPreviewPlayer = false;
		}
	}

	/// <summary>
	/// Turns the pivot around CenterPoint at cameraSpeed degrees per second; cameraAngle holds only
	/// this frame's step, not a running total.
	/// </summary>
	void LateUpdate()
	{
		if(isInRampMode) return;
		cameraAngle = cameraSpeed * Time.deltaTime;

		cameraRotationPivot.RotateAround(CenterPoint.position, Vector3.up, cameraAngle);
	}


	#region DataLoading
	/// <summary>
	/// Resolves the pack's gender-specific reward key and sorts its single rewards. Named
	/// characters and rides go into the pack lists, CH_ALL and RI_ALL switch that category to
	/// batches, and a diamond reward sets the count. An empty key returns without touching the
	/// lists, and int.Parse throws on a diamond value that is not an integer.
	/// </summary>
	public void LoadPackData(DataIAPPack pack)
	{
		var packRewardKey = DataSheet.IAPPacks.GetGenderSpecificRewardKey(pack.id);

		if (string.IsNullOrEmpty(packRewardKey))
		{
			return;
		}

		var singleRewards = DataSheet.General.GetSingleRewardCollectionById(packRewardKey);

		charactersInPack.Clear();
		ridesInPack.Clear();


		for (int i = 0; i < singleRewards.Count; i++)
		{
			var singleReward = singleRewards[i];

			switch (singleReward.rewardType)
			{
				case "character":

					if (singleReward.rewardValue == "CH_ALL")
					{
						LoadAllCharactersAndPrepareBatchCollection ();
						// continue skips to the next reward, so the wildcard value itself never
						// enters the list.
						continue;
					}

					charactersInPack.Add(singleReward.rewardValue);

					break;
				case "ride":

					if (singleReward.rewardValue == "RI_ALL")
					{
						LoadAllRidesAndPrepareBatchCollection ();
						continue;
					}

					ridesInPack.Add(singleReward.rewardValue);

					break;
				case "diamond":

					diamondsInPack = int.Parse(singleReward.rewardValue);

					break;
			}
		}
	}

	/// <summary>
	/// Sorts all available characters by sex, ascending when the selected gender is female and
	/// descending otherwise. It then chunks them by numberOfItemsInABatch and queues the batch at
	/// currentCharacterBatchIndex, which Show has reset to 0.
	/// </summary>
	void LoadAllCharactersAndPrepareBatchCollection()
	{
		var allCharacters = new List<DataCharacter>();

		allCharacters.AddRange (DataSheet.Characters.AvailableCharacters);


		if (PlayerData.CharacterSkinSelections.GetSelectedGender () == Sex.Female) {
			allCharacters.Sort((DataCharacter p1,DataCharacter p2) => {return p1.sex.CompareTo(p2.sex);});
		} else {
			allCharacters.Sort((DataCharacter p1,DataCharacter p2) => {return p2.sex.CompareTo(p1.sex);});
		}

		allCharacterBatches = allCharacters.ChunkBy(numberOfItemsInABatch);

		var firstBatch = allCharacterBatches[currentCharacterBatchIndex];

		for(int i = 0 ; i < firstBatch.Count ; i++)
		{
			charactersInPack.Add(firstBatch[i].identifier);
		}
	}
	/// <summary>
	/// Works like the character version but without sorting, so rides keep their data sheet order.
	/// </summary>
	void LoadAllRidesAndPrepareBatchCollection()
	{
		var rides = DataSheet.Rides.AvailableRides;

		allRidesBatches = rides.ChunkBy(numberOfItemsInABatch);

		var firstBatch = allRidesBatches[currentRideBatchIndex];

		for(int i = 0 ; i < firstBatch.Count ; i++)
		{
			ridesInPack.Add(firstBatch[i].identifier);
		}
	}

	/// <summary>
	/// Advances each batched category to its next batch, wrapping after the last one (with 3
	/// batches: 0, 1, 2, 0). It then resets that category's selection index to -1 and reloads the
	/// pools.
	/// </summary>
	void LoadNextBatch()
	{
		if (!HasAnyBatchesLoaded ()) {
			return;
		}

		// Named items of a category without batches are kept and loaded again with the next batch.
		var namedCharacters = allCharacterBatches.Count > 0 ? null : new List<string> (charactersInPack);
		var namedRides = allRidesBatches.Count > 0 ? null : new List<string> (ridesInPack);

		// Unloads by the current lists, which still hold the identifiers of the drained batch.
		UnloadPool ();

		if (namedCharacters != null) {
			charactersInPack.AddRange (namedCharacters);
		}
		if (namedRides != null) {
			ridesInPack.AddRange (namedRides);
		}

		if (allCharacterBatches.Count > 0) {
			currentCharacterBatchIndex++;
			if (!allCharacterBatches.IsInRange (currentCharacterBatchIndex)) {
				currentCharacterBatchIndex = 0;
			}
			charactersInPack.Clear ();

			var nextBatchOfCharacters = allCharacterBatches [currentCharacterBatchIndex];
			for (int i = 0; i < nextBatchOfCharacters.Count; i++) {
				charactersInPack.Add (nextBatchOfCharacters [i].identifier);
			}

			selectedCharacterIndex = -1;
		}

		if (allRidesBatches.Count > 0) {
			currentRideBatchIndex++;
			if (!allRidesBatches.IsInRange (currentRideBatchIndex)) {
				currentRideBatchIndex = 0;
			}

			ridesInPack.Clear ();

			var nextBatchOfRides = allRidesBatches [currentRideBatchIndex];
			for (int i = 0; i < nextBatchOfRides.Count; i++) {
				ridesInPack.Add (nextBatchOfRides [i].identifier);
			}

			selectedRideIndex = -1;
		}

		ReloadPool ();
	}
		
	/// <summary>
	/// Unloads every asset named in the pack lists, then empties the pools and the lists.
	/// clearBatches also drops the batch collections, which leaves HasAnyBatchesLoaded false.
	/// </summary>
	void UnloadPool(bool clearBatches = false)
	{
		for (int i = 0; i < charactersInPack.Count; i++)
		{
			string character = charactersInPack[i];
			ResourceLoader.Instance.Unload("Player/Characters/" + character);

		}

		for (int i = 0; i < ridesInPack.Count; i++)
		{
			string ride = ridesInPack[i];
			ResourceLoader.Instance.Unload("Player/Rides/" + ride);
		}

		ridePool.Clear();
		characterPool.Clear();

		charactersInPack.Clear();
		ridesInPack.Clear();

		if (clearBatches) {
			allCharacterBatches.Clear ();
			allRidesBatches.Clear ();
		}
	}

	/// <summary>
	/// Marks a category as loaded up front when its list is empty, since no callback will arrive to
	/// set the flag. The counters reset before the requests go out; for example, 4 characters give
	/// 4 requests, and the flag turns true on the fourth callback.
	/// </summary>
	void ReloadPool()
	{		
		hasLoadedRide = ridesInPack.Count == 0;
		hasLoadedCharacter = charactersInPack.Count == 0;

		characterLoadRequests = 0;
		charactersLoaded = 0;
		rideLoadRequests = 0;
		ridesLoaded = 0;
		for (int i = 0; i < charactersInPack.Count; i++)
		{
			string character = charactersInPack[i];
			characterLoadRequests++;
			ResourceLoader.Instance.Load("Player/Characters/" + character, OnCharacterLoaded);

		}

		for (int i = 0; i < ridesInPack.Count; i++)
		{
			string ride = ridesInPack[i];
			rideLoadRequests++;
			ResourceLoader.Instance.Load("Player/Rides/" + ride, OnRideLoaded);
		}
	}

	/// <summary>
	/// The as cast yields null for any other asset type, and
	/// InitializeNextCharacterAndRideIfPresent treats a null entry as missing.
	/// </summary>
	void OnCharacterLoaded(UnityEngine.Object charData)
	{
		charactersLoaded++;
		characterPool.Add(charData as CharacterScriptable);
		if(characterLoadRequests == charactersLoaded)
		{
			hasLoadedCharacter = true;
		}
	}

	/// <summary>
	/// Uses the same counting as OnCharacterLoaded, here for ride prefabs.
	/// </summary>
	void OnRideLoaded(UnityEngine.Object prefab)
	{
		ridesLoaded++;
		ridePool.Add(prefab as GameObject);
		if(rideLoadRequests == ridesLoaded)
		{
			hasLoadedRide = true;
		}
	}
	#endregion

	#region CleanupAfterClose
	/// <summary>
	/// Cleans up each slot's Player and hides its stage object, then shows the menu player, returns
	/// to the original camera and releases all pack assets and batches.
	/// </summary>
	void CleanupPreviewPlayers()
	{
		for (int i = 0; i < previewPlayerInstances.Count; i++)
		{
			PreviewPlayerObject playerObj = previewPlayerInstances[i];
			if (ReferenceEquals(playerObj,null))
			{
				continue;
			}
			GameObject previewPlayerObj = playerObj.extraPreviewPlayerObj;
			if (previewPlayerObj == null)
			{
				continue;
			}

			playerObj.playerObj.PhysicalPlayer.IsPreviewPlayer = false;
			playerObj.playerObj.Cleanup();
			previewPlayerObj.SetActive(false);
		}

		menuPlayer.gameObject.SetActive(true);
		LevelManager.Instance.MainCamera.SetCamera(originalCamera, 0.0f, MainCamera.Blender.FadeCurve.Smooth);

		UnloadPool(true);
	}
	#endregion

	#region Player
	/// <summary>
	/// Fallback when no pack character is available: shows the player's main selected character
	/// skin and marks characters as loaded.
	/// </summary>
	void LoadPlayerCharacter()
	{
		nextPlayerObject.playerObj.InitByIds(PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier ,null);
		hasLoadedCharacter = true;
	}
	
	void LoadPlayerRide()
	{
		nextPlayerObject.playerObj.InitByIds(null, PlayerData.RideSkinSelections.mainSelectedSkin.identifier);
		hasLoadedRide = true;
	}
	#endregion

	/// <summary>
	/// True when either category is batched, which puts both pools into drain mode.
	/// </summary>
	bool HasAnyBatchesLoaded()
	{
		return allCharacterBatches.Count > 0 || allRidesBatches.Count > 0;
	}
	#region getters
	/// <summary>
	/// In batch mode this reports the full available count rather than the size of the current
	/// batch.
	/// </summary>
	public int GetNumberOfRidesInPack()
	{
		return allRidesBatches.Count > 0 ? DataSheet.Rides.AvailableRides.Count : ridesInPack.Count;
	}

	public int GetNumberOfCharactersInPack()
	{
		return allCharacterBatches.Count > 0 ? DataSheet.Characters.AvailableCharacters.Count : charactersInPack.Count;
	}
	public int GetNumberOfDiamondsInPack()
	{
		return diamondsInPack;
	}
	#endregion
}
