/*
 * Builds the player out of a character instance and a ride instance placed in two container
 * transforms. The parts are loaded by identifier, and a fallback identifier from the settings
 * sheet is used when a load returns nothing. Every path ends in Init, which runs the InternalInit
 * coroutine at once, or stores its arguments until OnEnable when the object is inactive. Each
 * InternalInit run wires the parts into PhysicalPlayer and, once both parts exist, hooks the
 * character's IK to the ride. It then turns off collisions between the ride and character layers
 * and raises OnPlayerInit. A static PlayerReference points to the most recently awakened or reset
 * player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class Player : MonoBehaviour
{
    public Transform characterContainer; // location in Mount where character will get placed in
    public Transform rideContainer; // location in Mount where ride will get placed in

    public PhysicalPlayer PhysicalPlayer; // Controls movement and position of Mount

    public SpringDynamics SpringDynamics;
    public RideBounce RideBounce;
    public Camera MenuCamera;

    public bool PreviewCameraBehaviour;

    /// <summary>
    /// Set by Init when the component is not active and enabled, because a coroutine cannot be
    /// started then. OnEnable consumes it together with PendingInitParameters.
    /// </summary>
    bool PendingInit;
    System.Tuple<GameObject, GameObject> PendingInitParameters;

    [HideInInspector]
    public Character CharInstance; // Instance of character
    [HideInInspector]
    public Ride RideInstance; // Instance of ride

    [HideInInspector]
    public bool IsMenuPlayer = false;

    ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    public static Player PlayerReference { get; private set; }

    public bool IsFullyInitialized { get { return CharInstance != null && RideInstance != null; } }
    public bool IsInvincible { get { return CharInstance != null && CharInstance.IsInvincible; } }

    //Fired when basic player gameobjects are setup 
    public static UnityAction<Player> OnPlayerInit;

    private void OnEnable()
    {
        if( PendingInit )
        {
            StartCoroutine(InternalInit(PendingInitParameters.Item1, PendingInitParameters.Item2));
            PendingInitParameters = null;
            PendingInit = false;
        }
    }

    void Awake()
    {
        // This IRL is uselss but it makes all code writen pre-data refactor work 
        // More Smart:
        //   Code should interact with what they nead and not caring about globals such as this reference
        PlayerReference = this;
    }

    void Start()
    {
        string scene = SceneManager.GetActiveScene().name;
        // Only these two scene names mark the menu player. That flag later makes InternalInit aim
        // the main camera at MenuCamera and turn off the following cameras.
        if(scene == "MainMenu" || scene == "LaunchScene")
        {
            IsMenuPlayer = true;
        }
    }

    public void ResetPlayerReference()
    {
        PlayerReference = this;
    }

    public void InitByIds(string characterIdentifier, string rideIdentifier)
    {
        InternalInitByIds(characterIdentifier, rideIdentifier);
    }

    void InternalInitByIds(string characterIdentifier, string rideIdentifier)
    {
        if (!string.IsNullOrEmpty(characterIdentifier))
        {
            // The identifier is appended to a resource folder path. A null result in the callback
            // switches to the fallback from the settings sheet.
            ResourceLoader.Instance.Load("Player/Characters/" + characterIdentifier, OnCharacterLoaded);
        }

        if (!string.IsNullOrEmpty(rideIdentifier))
        {
            ResourceLoader.Instance.Load("Player/Rides/" + rideIdentifier, OnRideLoaded);
        }
    }   

    void LoadFallbackCharacter()
    {
        string identifier = DataSheet.Settings.Get("fallback_character_identifier");
        // The fallback result is passed on without another null check. A null here reaches
        // InitializeCharacter, which skips the character setup and only calls Init.
        ResourceLoader.Instance.Load("Player/Characters/" + identifier, (Object obj)=> {

            InitializeCharacter(obj as CharacterScriptable);
        });   
    }

    void LoadFallbackRide()
    {
        string identifier = DataSheet.Settings.Get("fallback_ride_identifier");
        ResourceLoader.Instance.Load("Player/Rides/" + identifier, (Object obj) => {

            Init(null, obj as GameObject);
        });   
    }

    public void SetShieldEnabled(bool enabled)
    {
        if(CharInstance != null)
        {
            CharInstance.IsInvincible = enabled;

            if (CharInstance.ShieldObject != null)
            {
                CharInstance.ShieldObject.SetActive(enabled);
            }
        }

        // The shield collider is toggled separately from the character, so it follows the flag
        // even when no character instance exists.
        if(PhysicalPlayer != null && PhysicalPlayer.ShieldCollider != null)
        {
            PhysicalPlayer.ShieldCollider.gameObject.SetActive(enabled);
        }
    }

    private void OnCharacterLoaded(Object charData)
    {
        if (charData == null) LoadFallbackCharacter();
        else InitializeCharacter(charData as CharacterScriptable);
    }

    private void OnRideLoaded(Object ridePrefab)
    {
        if (ridePrefab == null) LoadFallbackRide();
        else Init(null, ridePrefab as GameObject);
    }

    public void InitializeCharacter(CharacterScriptable characterData)
    {
        if(characterData != null)
        {
            // An existing instance is kept and re-initialised when it comes from the same prefab.
            // A different prefab replaces it.
            if(CharInstance != null && CharInstance.CharData.Prefab != characterData.Prefab)
            {
                Destroy(CharInstance.gameObject);
                CharInstance = null;
            }

            if(CharInstance == null)
            {
                GameObject go = Instantiate(characterData.Prefab, Vector3.zero, Quaternion.identity);
                CharInstance = go.GetComponent<Character>();
            }

            CharInstance.Init(characterData);
            CharInstance.transform.SetParent(characterContainer.transform, false);
            PhysicalPlayer.Character = CharInstance;
        }

        // Called even when characterData is null. With both arguments null, InternalInit creates
        // nothing but still redoes the IK wiring, the collision setting and the OnPlayerInit
        // event.
        Init(null, null);
    }

    public static void AddOnInit(UnityAction<Player> Callback)
    {
        // When the player already has a character, the callback runs immediately instead of being
        // added to the event. Otherwise it waits for the next InternalInit.
        if (PlayerReference && PlayerReference.CharInstance)
        {
            Callback(PlayerReference);
        }
        else
        {
            OnPlayerInit += Callback;
        }
    }

    public void Init(GameObject characterPrefab, GameObject ridePrefab)
    {
        if(isActiveAndEnabled)
        {
            StartCoroutine(InternalInit(characterPrefab, ridePrefab)); 
        }
        else
        {
            PendingInit = true;
            PendingInitParameters = new System.Tuple<GameObject, GameObject>(characterPrefab, ridePrefab);
        }
    }

    // Initialize the passed in character
    IEnumerator InternalInit(GameObject characterPrefab, GameObject ridePrefab)
    {
        // A character prefab replaces the current character in the same frame. A ride prefab is
        // handled only after one frame has been yielded.
        if (characterPrefab != null)
        {
            if (CharInstance != null)
            {
                Destroy(CharInstance.gameObject);
            }

            GameObject go = Instantiate(characterPrefab, Vector3.zero, Quaternion.identity);
            CharInstance = go.GetComponent<Character>();
            CharInstance.transform.SetParent(characterContainer.transform, false);
            PhysicalPlayer.Character = CharInstance;
        }

        if (ridePrefab != null)
        {
            yield return null;

            if (RideInstance != null)
            {
                Destroy(RideInstance.gameObject);
            }

            GameObject go = Instantiate(ridePrefab, Vector3.zero, Quaternion.identity);
            RideInstance = go.GetComponent<Ride>();
            RideInstance.PhysicalPlayer = PhysicalPlayer;
            RideInstance.transform.SetParent(rideContainer.transform, false);
            PhysicalPlayer.Ride = RideInstance;

            if(RideBounce)
            {
                RideBounce.enabled = RideInstance.IsBouncing;
            }
            
            // With PreviewCameraBehaviour set, the main camera is left as it is.
            if (!PreviewCameraBehaviour)
            {
                if (IsMenuPlayer)
                {
                    LevelManager.Instance.MainCamera.SetCamera(MenuCamera, 0, MainCamera.Blender.FadeCurve.Smooth);
                }
                else if (LevelManager.Instance.MainCamera && RideInstance.FollowingCamera)
                {
                    RideInstance.FollowingCamera.gameObject.SetActive(true);
                    LevelManager.Instance.MainCamera.SetCamera(RideInstance.FollowingCamera, 0, MainCamera.Blender.FadeCurve.Smooth);
                }
            }

        }

        // When only one part exists, the IK and camera steps are skipped, but the collision and
        // event steps below still run.
        if (CharInstance != null && RideInstance != null)
        {
            // Send ride IK to character so they know where to look for IK
            CharInstance.CharacterIK.RideIK = RideInstance.GetComponent<RideIKController>();
            CharInstance.CharacterIK.Player = this;
            CharInstance.Player = this;

            if (IsMenuPlayer)
            {
                // Make sure the camera are disabled for the menu player
                if (RideInstance.FollowingCamera) RideInstance.FollowingCamera.gameObject.SetActive(false);
                CharInstance.FollowingCamera.gameObject.SetActive(false);
            }

            // Make charIK matchup model to ride IK
            CharInstance.CharacterIK.InitIK();
        }

        // Physics.IgnoreLayerCollision changes a global layer pair, so this affects every object
        // on the ride and character layers, not only this player.
        SetCollisionBetweenCharacterAndRide(false);

        //Fire OnPlayerInit event so other classes know that the player is properly setup
        if (OnPlayerInit != null)
            OnPlayerInit(this);
    }

    public void SetCollisionBetweenCharacterAndRide(bool enabled)
    {
        Physics.IgnoreLayerCollision(UphillRushHash.LAYER_RIDE, UphillRushHash.LAYER_CHARACTER, !enabled);
    }

    public void Cleanup()
    {
        SetCollisionBetweenCharacterAndRide(false);
        // Clean up containers
        if (RideInstance != null && RideInstance.gameObject != null)
        {
            Destroy(RideInstance.gameObject);
        }
        if (CharInstance != null && CharInstance.gameObject != null)
        {
            Destroy(CharInstance.gameObject);
        }

        // Can happen if the gameobject is destroyed when exiting a level
        if (this == null) return;
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}
