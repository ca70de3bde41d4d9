/*
 * Puts the saved main character and ride selections on the menu player and publishes a static flag
 * while that runs. The flag goes up in Awake and comes down when setup ends, fails, or the object
 * is destroyed.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Dresses the main menu's player with the selected character and ride. The main menu waits on
/// IsWaitingForCompletion until both are in place; the selection screens reach the player
/// through PlayerInstance.
/// </summary>
public class MenuCharacterRideInitialization : MonoBehaviour
{
    public static bool IsWaitingForCompletion { get; private set; }

    [SerializeField] private Player playerInstance;

    public Player PlayerInstance
    {
        get
        {
            // Looks up the first Player in the children, including inactive ones, and caches it.
            if (playerInstance == null)
                playerInstance = GetComponentInChildren<Player>(true);
            return playerInstance;
        }
    }

    private void Awake()
    {
        // Set in Awake rather than Start, so the flag is already up by the time the menu checks
        // it.
        IsWaitingForCompletion = true;
    }

    private void Start()
    {
        StartCoroutine(InitializeRoutine());
    }

    private void OnDestroy()
    {
        // Clearing on destroy keeps the menu from waiting forever if this object goes away
        // mid-setup.
        IsWaitingForCompletion = false;
    }

    private IEnumerator InitializeRoutine()
    {
        while (GameController.PlayerData == null)
            yield return null;

        Player player = PlayerInstance;
        if (player == null)
        {
            Debug.LogError("MenuCharacterRideInitialization: no menu player found!");
            IsWaitingForCompletion = false;
            yield break;
        }

        PlayerData playerData = GameController.PlayerData;
        // With no main selection a null id is passed on to InitByIds.
        string characterIdentifier = playerData.CharacterSkinSelections.mainSelectedSkin != null ? (string)playerData.CharacterSkinSelections.mainSelectedSkin.identifier : null;
        string rideIdentifier = playerData.RideSkinSelections.mainSelectedSkin != null ? (string)playerData.RideSkinSelections.mainSelectedSkin.identifier : null;
        player.IsMenuPlayer = true;
        player.InitByIds(characterIdentifier, rideIdentifier);

        // The loop also ends if the player is destroyed, so the flag still comes down.
        while (player != null && !player.IsFullyInitialized)
            yield return null;

        IsWaitingForCompletion = false;
    }
}
