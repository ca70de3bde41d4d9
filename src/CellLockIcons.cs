/*
 * Works out which lock badge a character or ride cell shows, from the data sheet row and the
 * player's unlocks, and sets each badge object to match; a badge reference left unset in the
 * inspector is skipped.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The lock badges of a character or ride cell: hidden when owned, otherwise the badge of how it
/// is unlocked (a pack exclusive, diamonds, or gold once the player level allows it).
/// </summary>
public class CellLockIcons : MonoBehaviour
{
    [SerializeField] private GameObject objectLocked;
    [SerializeField] private GameObject objectExclusiveLock;
    [SerializeField] private GameObject objectDiamondLock;
    [SerializeField] private GameObject objectGoldLock;
    [SerializeField] private GameObject objectLevelLock;

    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    public void SetValues(IdentifierType type, ObscuredString identifier, bool isExclusive)
    {
        string id = identifier;
        DataSelectable selectable;
        bool isUnlocked;
        if (type == IdentifierType.Character)
        {
            selectable = DataSheet.Characters.GetCharacterByIdentifier(id);
            isUnlocked = PlayerData.CharacterUnlocks.GetCharacterById(id) != null;
        }
        else
        {
            selectable = DataSheet.Rides.GetRideByIdentifier(id);
            isUnlocked = PlayerData.RideUnlocks.GetRideById(id) != null;
        }

        // An identifier missing from the data sheet counts as not locked, so every badge hides;
        // this also keeps the cost reads below from touching a null row.
        bool locked = !isUnlocked && selectable != null;
        bool exclusive = locked && isExclusive;
        // The badges are tested in the order exclusive, level, gold, diamond, and each excludes
        // the ones before it, so at most one shows beside objectLocked. For example, with goldCost
        // 500 and goldUnlockLevel 10, a level 7 player sees the level badge and a level 10 player
        // sees the gold one. An item with both costs never shows the diamond badge while goldCost
        // is above 0.
        bool levelLocked = locked && !exclusive && selectable.goldCost > 0 && PlayerData.Experience.PlayerLevel < selectable.goldUnlockLevel;
        bool gold = locked && !exclusive && !levelLocked && selectable.goldCost > 0;
        bool diamond = locked && !exclusive && !gold && !levelLocked && selectable.diamondCost > 0;

        SetActive(objectLocked, locked);
        SetActive(objectExclusiveLock, exclusive);
        SetActive(objectLevelLock, levelLocked);
        SetActive(objectGoldLock, gold);
        SetActive(objectDiamondLock, diamond);
    }

    private static void SetActive(GameObject target, bool active)
    {
        if (target != null)
            target.SetActive(active);
    }
}
