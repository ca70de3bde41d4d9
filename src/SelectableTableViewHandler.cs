/*
 * Feeds an EnhancedScroller with a list of characters or rides, followed by active IAP packs,
 * chosen by the selection controller's current SelectionType. ReloadTable rebuilds that list and
 * starts a coroutine. The coroutine plays the out transition if the view is already showing,
 * reloads the scroller and re-applies the main selected skin. It then jumps to an automatically
 * shown pack cell or, failing that, to the player's selected cell, and plays the in transition.
 * The scroller pulls counts, sizes and cell views through the delegate methods, and cells call
 * back through IsSelected, IsUnlocked and OnCellClicked.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using ExtensionMethods;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;


public sealed class SelectableTableViewHandler : MonoBehaviour, IEnhancedScrollerDelegate
{
    #region Inspector
    [SerializeField]
    private TSEffectsGroup transitionInEffect;
    [SerializeField]
    private TSEffectsGroup transitionOutEffect;
    [SerializeField]
    private SelectionViewController selectionViewController;
    [SerializeField]
    private float characterCellViewSize = 100;
    [SerializeField]
    private float rideCellViewSize = 100;
    [SerializeField]
    private float packCellViewSize = 100;
    #endregion 
    /// <summary>
    /// Rebuilt by ReloadTable with characters or rides first and then one DataSelectable per active
    /// pack id; scroller data indices index this list directly.
    /// </summary>
    private List<DataSelectable> selectables = new List<DataSelectable>();
    /// <summary>
    /// CharacterRide appears in both this filter and the ride filter, so combined packs are listed
    /// in either view.
    /// </summary>
    private readonly List<DataIAPPackModel.PackType> characterFilter = new List<DataIAPPackModel.PackType>() { DataIAPPackModel.PackType.Character, DataIAPPackModel.PackType.CharacterRide };
    private readonly List<DataIAPPackModel.PackType> rideFilter = new List<DataIAPPackModel.PackType>() { DataIAPPackModel.PackType.Ride, DataIAPPackModel.PackType.CharacterRide };
    /// <summary>
    /// Used when the selection type is neither character nor ride, in which case only packs are
    /// listed.
    /// </summary>
    private readonly List<DataIAPPackModel.PackType> allFilter = new List<DataIAPPackModel.PackType>() { DataIAPPackModel.PackType.Character, DataIAPPackModel.PackType.Ride, DataIAPPackModel.PackType.CharacterRide };
    [SerializeField]
    private SelectableTableViewCell characterCellPrefab;
    [SerializeField]
    private SelectableTableViewCell rideCellPrefab;
    [SerializeField]
    private SelectableTableViewCell iapCellPrefab;
    [SerializeField]
    private EnhancedScroller enhancedScroller;
    
    /// <summary>
    /// Compared by IsSelected; re-read from the selection controller in ReloadTable and
    /// UpdateSelectedIcon.
    /// </summary>
    string playerSelectedCellIdentifier;
    /// <summary>
    /// Becomes true once the reload coroutine runs. While true, a reload first plays the out
    /// effect; while false, PlayOutEffect does nothing and a reload resets the in-tweens instead.
    /// </summary>
    private bool isShowingView = false;
    private PlayerData PlayerData
    {
        get
        {
            return GameController.PlayerData;
        }
    }
    private ParsedDataSheet DataSheet
    {
        get
        {
            return GameController.DataSheet;
        }
    }

    /// <summary>
    /// Prefers the scroller's ScrollRect reference and otherwise takes the ScrollRect component on
    /// the same GameObject; both it and the scroller component are toggled together.
    /// </summary>
    public void SetScrolling(bool enabled)
    {
        ScrollRect scroller = null;
        if (enhancedScroller.ScrollRect != null)
        {
            scroller = enhancedScroller.ScrollRect;
        }
        else
        {
            scroller = enhancedScroller.GetComponent<ScrollRect>();
        }

        scroller.enabled = enabled;
        enhancedScroller.enabled = enabled;
    }

    public void PlayOutEffect()
    {
        if (!isShowingView)
        {
            return;
        }
        transitionOutEffect.Play();
    }

    public void PlayShowEffect()
    {
        transitionInEffect.Play();
    }

    /// <summary>
    /// Re-registered on every enable so the scroller keeps asking this handler for counts, sizes
    /// and views.
    /// </summary>
    private void OnEnable()
    {
        enhancedScroller.Delegate = this;
    }

    /// <summary>
    /// Clearing the flag means the first reload after re-enabling resets the in-tweens rather than
    /// playing the out effect.
    /// </summary>
    private void OnDisable()
    {
        isShowingView = false;
    }

    /// <summary>
    /// Entries of the chosen kind are added before packs, so pack cells come after them. The
    /// selected identifier is cached here, before the coroutine's delayed reload.
    /// </summary>
    public void ReloadTable()
    {
        selectables.Clear();
        List<int> packIds = null;

        switch (selectionViewController.SelectionType)
        {
            case SelectionType.Character:
                List<DataCharacter> characters = GameController.DataSheet.Characters.AvailableCharacters;
                foreach (DataCharacter character in characters)
                {
                    selectables.Add(character);
                }
                packIds = DataSheet.IAPPacks.GetActivePacksIdsForTypes(characterFilter);
                break;

            case SelectionType.Ride:
                List<DataRide> rides = GameController.DataSheet.Rides.AvailableRides;
                foreach (DataRide ride in rides)
                {
                    selectables.Add(ride);
                }
                packIds = DataSheet.IAPPacks.GetActivePacksIdsForTypes(rideFilter);
                break;

            default:
                packIds = DataSheet.IAPPacks.GetActivePacksIdsForTypes(allFilter);
                break;
        }

        // Every switch branch assigns packIds, so it is set by the time this loop runs.
        for (var i = 0; i < packIds.Count; i++)
        {
            selectables.Add(new DataSelectable(packIds[i]));
        }
        
        playerSelectedCellIdentifier = selectionViewController.GetMainSelectedSkinIdentifier();
        StartCoroutine(ReloadDelayed());
    }

    private IEnumerator ReloadDelayed()
    {
        // A visible view plays its out effect and waits 0.2 seconds of real time, so the wait is
        // unaffected by timeScale.
        if (isShowingView)
        {
            transitionOutEffect.Play();
            yield return CoroutineUtil.WaitForSecondsRealtime(0.2f);
        }
        else
        {
            transitionInEffect.ResetTweensManual();
        }
        isShowingView = true;

        yield return null; // wait one frame for the previous TSGUI tweens to update
        enhancedScroller.ReloadData();

        yield return null; // wait one frame
        // After the reload, the main selected skin is looked up again and passed to DidSelect with
        // false, whereas a click passes true.
        string id = selectionViewController.GetMainSelectedSkinIdentifier();
        DataSelectable selectable = selectionViewController.GetDataSelectable(id);
        selectionViewController.DidSelect(selectable, false);

        // An automatic pack jump takes priority; only when none happens does the view snap
        // instantly to the player's selected cell.
        bool didJumpToCell = CheckJumpToPackCell();
        if (!didJumpToCell)
        {
            JumpToCell(playerSelectedCellIdentifier, true);
        }

        transitionInEffect.Play();

        yield return CoroutineUtil.WaitForSecondsRealtime(0.4f);
    }

    /// <summary>
    /// Returns false early in three cases: a tryout is active or its popup is showing, player data
    /// says no automatic pack is due, or no pack id is offered (-1). Otherwise it scans only pack
    /// entries for a cellPackIndex equal to that id. On a match it scrolls there, selects it as a
    /// click would, resets the player's pack countdown and returns true; with no matching entry it
    /// returns false.
    /// </summary>
    private bool CheckJumpToPackCell()
    {
        var hasTryout = !string.IsNullOrEmpty(this.PlayerData.TryOuts.LatestTryingOutIdentifier) || selectionViewController.tryOutOfferPopup.IsShowing;
        if (hasTryout)
        {
            return false;
        }
        var shouldShowPack = this.PlayerData.Packs.ShouldShowPackAutomatically();

        if (!shouldShowPack)
        {
            return false;
        }

        var havePackToShow = DataSheet.IAPPacks.GetPackIdToShowAutomatically();

        if (havePackToShow == -1)
        {
            return false;
        }
        

        var numberOfSelectables = selectables.Count;
        for (var i = 0; i < numberOfSelectables; i++)
        {
            var cell = selectables[i];

            var isCharacter = cell is DataCharacter;
            if (isCharacter)
            {
                continue;
            }

            var isRide = cell is DataRide;
            if (isRide)
            {
                continue;
            }

            if (cell.cellPackIndex != havePackToShow)
            {
                continue;
            }

            JumpToCell(cell.identifier, true);
            OnCellClicked(cell);
            this.PlayerData.Packs.ResetPackCountdown();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refreshes only the visible cell views and leaves the list and data unchanged.
    /// </summary>
    public void UpdateSelectedIcon()
    {
        playerSelectedCellIdentifier = selectionViewController.GetMainSelectedSkinIdentifier();
        enhancedScroller.RefreshActiveCellViews();

    }

    /// <summary>
    /// Linear search by identifier. When nothing matches, the loop ends with i equal to Count,
    /// which is replaced by 0. For example, with 5 entries and no match, i reaches 5 and index 0 is
    /// returned; an empty list also yields 0.
    /// </summary>
    private int GetCellIndexByIdentifier(string identifier)
    {
        int i;
        DataSelectable selectable = null;
        for (i = 0; i < selectables.Count; i++)
        {
            if (selectables[i].identifier == identifier)
            {
                selectable = selectables[i];
                break;
            }
        }
        if (i == selectables.Count)
        {
            i = 0; // in the unlikely case it doesn't exist
        }
        return i;
    }

    /// <summary>
    /// The two 0.5 arguments are the scroller and cell offsets, so the cell's middle lines up with
    /// the scroller's middle. The tween lasts 0 seconds when instant and 0.5 seconds otherwise.
    /// </summary>
    private void JumpToCell(string identifier, bool instant)
    {
        int index = GetCellIndexByIdentifier(identifier);
        float tweenTime = instant ? 0f : 0.5f;
        enhancedScroller.JumpToDataIndex(index, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, tweenTime);
    }

    #region EnhancedScroller Handlers
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return selectables.Count;
    }

    /// <summary>
    /// Out-of-range indices get size 0; any entry that is neither a character nor a ride is sized
    /// as a pack.
    /// </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        if (!selectables.IsInRange(dataIndex))
        {
            return 0;
        }
        DataSelectable selectable = selectables[dataIndex];
        if (selectable is DataCharacter)
        {
            return characterCellViewSize;
        }
        if (selectable is DataRide)
        {
            return rideCellViewSize;
        }
        return packCellViewSize; // is pack
    }

    /// <summary>
    /// Chooses the prefab by entry type and lets the scroller recycle a view. A view that is not a
    /// SelectableTableViewCell yields null; otherwise it is bound with this handler as owner.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        DataSelectable selectable = selectables[dataIndex];

        SelectableTableViewCell cell = null;
        if (selectable is DataCharacter)
        {
            cell = scroller.GetCellView(characterCellPrefab) as SelectableTableViewCell;
        }
        else if (selectable is DataRide)
        {
            cell = scroller.GetCellView(rideCellPrefab) as SelectableTableViewCell;
        }
        else
        {
            cell = scroller.GetCellView(iapCellPrefab) as SelectableTableViewCell;
        }

        if (cell == null)
        {
            return null;
        }

        cell.SetData(this, selectable);

        return cell;
    }
    #endregion
    public bool IsSelected(string identifier)
    {
        return playerSelectedCellIdentifier == identifier;
    }

    /// <summary>
    /// An identifier counts as unlocked when the controller returns a non-null unlock selectable
    /// for it.
    /// </summary>
    public bool IsUnlocked(string identifier)
    {
        return (selectionViewController.GetUnlockSelectable(identifier) != null);
    }

    /// <summary>
    /// Scrolls with a 0.5 second tween, then notifies the controller with true. CheckJumpToPackCell
    /// reuses this for the automatic pack.
    /// </summary>
    public void OnCellClicked(DataSelectable selectable)
    {
        JumpToCell(selectable.identifier, false);
        selectionViewController.DidSelect(selectable, true);
    }
}
