/*
 * Loads the player's multiplayer matches from the game server and shows them in an
 * EnhancedScroller as a grouped list. ReloadData cancels any reload in progress and starts
 * ReloadDataRoutine. That routine shows a loading popup, posts a list request, polls it each frame
 * while watching connectivity, then turns the response into MatchLobbyInfoObj rows. Rows are
 * sorted ready first with a header before each group, or a single no-players row stands in when
 * none are left. Cells call back through the three public Actions, DeleteMatchFromList removes a
 * row locally, and the two Get methods read player ids and names from the loaded rows. Error
 * popups run the action given to SetOnErrorPopupClosedAction when closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Server.Requests;
using Assets.Scripts.Server.Responses;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using NetworkReachability = UnityEngine.NetworkReachability;

public class MatchesTableViewHandler : MonoBehaviour, IEnhancedScrollerDelegate {

    /// <summary>
    /// Assigned from outside; cells invoke these from their button handlers.
    /// </summary>
    public Action<MatchLobbyInfoObj> OnCellClickedStart;
    public Action<MatchLobbyInfoObj> OnCellClickedDelete;
    public Action OnCellClickedNewRandom;

    [SerializeField]
    private GameObject loadingBackgroundOverlay = null;
    [SerializeField]
    private MatchesTableViewCell cellPrefab = null;
    [SerializeField]
    private EnhancedScroller enhancedScroller = null;
    [SerializeField]
    private float cellViewSize = 100f;

    /// <summary>
    /// Holds match rows plus header and placeholder rows; the scroller indexes straight into it.
    /// </summary>
    private List<MatchLobbyInfoObj> matchesData = new List<MatchLobbyInfoObj>();
    private Action onErrorClosed = null;
    /// <summary>
    /// Handle of the running reload, kept so a new reload or disabling can stop it.
    /// </summary>
    private Coroutine reloadRoutine;



    private PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    private ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    private SocialNetworkWrapper SocialNetwork
    {
        get { return SocialNetworkWrapper.Instance; }
    }

    public bool HasMaximumMatches
    {
        get
        {
            // Counts every entry, header and placeholder rows included, against 32.
            return this.matchesData.Count >= 32;
        }
    }

    private void OnDisable() {
        // Disabling drops the error callback, cancels the reload and closes the loading popup if
        // any popup shows, so nothing from this list runs while it is off.
        this.onErrorClosed = null;

        if (this.reloadRoutine != null) {
            this.StopCoroutine(this.reloadRoutine);
            this.reloadRoutine = null;
        }

        if (PopupUtil.IsShowingAnyPopup) {
            PopupUtil.Hide("multiplayer_loading_match_list", true, PopupActionType.Close);
        }
    }

    public void SetOnErrorPopupClosedAction(Action onErrorClosed) {
        this.onErrorClosed = onErrorClosed;
    }

    public void ReloadData() {
        // Only one reload runs at a time; a newer call replaces the older one.
        if (this.reloadRoutine != null) {
            this.StopCoroutine(this.reloadRoutine);
            this.reloadRoutine = null;
        }

        this.reloadRoutine = this.StartCoroutine(this.ReloadDataRoutine());
    }

    public bool DeleteMatchFromList(MatchLobbyInfoObj match) {
        // A match not in the list returns false and leaves the scroller alone; on success the
        // scroller is rebuilt from the shorter list.
        if (this.matchesData.Contains(match)) {
            this.matchesData.Remove(match);
            this.enhancedScroller.ReloadData(0f);

            return true;
        } else {
            return false;
        }
    }

    private IEnumerator ReloadDataRoutine() {
        this.loadingBackgroundOverlay.SetActive(true);
        // The overlay and loading popup open before the first yield, so they cover the whole
        // request.
        PopupUtil.Show("multiplayer_loading_match_list", true, (Action)null);
        yield return null;

        this.matchesData.Clear();
        // The delegate is set here, after the list is cleared, so the scroller is only wired up
        // once a reload runs.
        this.enhancedScroller.Delegate = this;

        ListMatchesRequest reqData = new ListMatchesRequest() {
            PlayerId = this.PlayerData.DaltavikUserId,
            FacebookId = this.SocialNetwork.GetIdentifierFromNetwork(TSSocialNetwork.Facebook),
            AppVersion = Application.version
        };

        string url = "matches/list";
        WebRequest<MatchesViewResponse> request = new WebRequest<MatchesViewResponse>(url, HttpRequestMethod.POST, reqData, false, 0, "https://game-server.example");

        // Polls once per frame. If connectivity is lost mid-request, the loading UI comes down,
        // the no-internet popup shows and the routine ends without rebuilding the scroller,
        // leaving matchesData empty.
        while(!request.IsDone()) {
            if(Application.internetReachability == NetworkReachability.NotReachable) {
                if (this.loadingBackgroundOverlay.activeSelf) {
                    this.loadingBackgroundOverlay.SetActive(false);
                    PopupUtil.Hide("multiplayer_loading_match_list", true, PopupActionType.Close);
                    yield return null;
                }

                PopupUtil.Show("error_nointernet", true, () => {
                    if (this.onErrorClosed != null) {
                        this.onErrorClosed();
                    }
                });
                yield break;
            }

            yield return null;
        }

        WebResponse<MatchesViewResponse> response = request.GetResponse();
        // An empty Error means success. Either way the list is finished below, so a failed request
        // ends with just the no-players row.
        if (String.IsNullOrEmpty(response.Error)) {
            this.OnNewCellsLoaded(response.content);
        } else {
            this.OnLoadNewCellsFailed(response.Error);
        }

        if (this.matchesData.Count == 0) {
            this.matchesData.Add(new MatchLobbyInfoObj { CellType = MatchCellType.NoPlayers });
        }

        this.enhancedScroller.ReloadData();
        // Scrolls back to the first row after the rebuild.
        this.enhancedScroller.JumpToDataIndex(0);

        this.loadingBackgroundOverlay.SetActive(false);
        PopupUtil.Hide("multiplayer_loading_match_list", true, PopupActionType.Close);
    }

    /// <summary>
    /// Appends one row per server view, then orders them. The sort compares p2 against p1, so rows
    /// where the own player is ready (true) come before rows where it is not.
    /// </summary>
    private void OnNewCellsLoaded(MatchesViewResponse content) {
        // Load match info.
        for (int i = 0; i < content.Views.Count; ++i) {
            MatchViewResponse match = content.Views[i];
            MatchLobbyInfoObj matchInfoObj = new MatchLobbyInfoObj(match.MatchId, match.Players);
            // Views with no other player are dropped, so they never reach the list or the header
            // logic.
            if (matchInfoObj.GetOtherPlayer() == null) {
                continue;
            }

            this.matchesData.Add(matchInfoObj);
        }

        // First sort by readiness.
        this.matchesData.Sort((MatchLobbyInfoObj p1, MatchLobbyInfoObj p2) => p2.GetOwnPlayer().IsReady.CompareTo(p1.GetOwnPlayer().IsReady));

        // Inserting a header at i shifts the current row to i+1, which the next iteration visits
        // again; the flags stop a second insert. Example: ready, ready, not ready becomes
        // HeaderAvailable, ready, ready, HeaderUnavailable, not ready.
        bool foundAvailableHeader = false;
        bool foundUnavailableHeader = false;
        for (int i = 0; i < this.matchesData.Count; ++i) {
            MatchLobbyInfoObj data = this.matchesData[i];

            // Then add needed headers.
            if (!foundAvailableHeader && data.GetOwnPlayer().IsReady) {
                this.matchesData.Insert(i, new MatchLobbyInfoObj { CellType = MatchCellType.HeaderAvailable });
                foundAvailableHeader = true;
            }

            if (!foundUnavailableHeader && !data.GetOwnPlayer().IsReady) {
                this.matchesData.Insert(i, new MatchLobbyInfoObj { CellType = MatchCellType.HeaderUnavailable });
                foundUnavailableHeader = true;
            }
        }
    }

    private void OnLoadNewCellsFailed(string error) {
        Debug.LogError("Failed to load new cells: " + error);

        // These three error strings count as connectivity failures and show the no-internet popup;
        // any other error shows the generic popup. Both popups run onErrorClosed on close if it is
        // set.
        if (error == "no_internet" || error == "The request timed out" || error == "timeout") {
            PopupUtil.Show("error_nointernet", true, () => {
                if (this.onErrorClosed != null) {
                    this.onErrorClosed();
                }
            });
        } else {
            PopupUtil.Show("error_generic", true, () => {
                if (this.onErrorClosed != null) {
                    this.onErrorClosed();
                }
            });
        }
    }

    /// <summary>
    /// Gets a list of all player ids in 'Matches'.
    /// </summary>
    /// <param name="useFacebookIds"> If true, returns Facebook IDs instead of DaltaVik one. </param>
    /// <param name="includeOwnPlayerId"> If true, also includes Own Player's Id at the end. </param>
    public List<string> GetListedPlayerIds(bool useFacebookIds = false, bool includeOwnPlayerId = true) {
        // Rows whose GetOtherPlayer is null are skipped, as are players without the requested kind
        // of id, so the result can be shorter than the list. The own entry appended at the end is
        // always the DaltavikUserId, whichever kind was requested.
        List<string> listedPlayerIds = new List<string>();
        for (int i = 0; i < this.matchesData.Count; ++i) {
            MatchLobbyInfoObj match = this.matchesData[i];

            MultiplayerPlayer otherPlayer = match.GetOtherPlayer();
            if (otherPlayer == null) {
                continue;
            }

            if (useFacebookIds) {
                if (String.IsNullOrEmpty(otherPlayer.FacebookId)) {
                    continue;
                }

                listedPlayerIds.Add(otherPlayer.FacebookId);
            } else {
                if (String.IsNullOrEmpty(otherPlayer.PlayerId)) {
                    continue;
                }

                listedPlayerIds.Add(otherPlayer.PlayerId);
            }
        }

        if (includeOwnPlayerId) {
            listedPlayerIds.Add(this.PlayerData.DaltavikUserId);
        }

        return listedPlayerIds;
    }

    /// <summary>
    /// Gets a list of all player names in 'Matches'.
    /// </summary>
    /// <param name="includeOwnPlayerName"> If true, also includes Own Player's PlayerName at the end. </param>
    public List<string> GetListedPlayerNames(bool includeOwnPlayerName = true) {
        List<string> listedPlayerNames = new List<string>();
        for (int i = 0; i < this.matchesData.Count; ++i) {
            MatchLobbyInfoObj match = this.matchesData[i];

            MultiplayerPlayer otherPlayer = match.GetOtherPlayer();
            if (otherPlayer == null) {
                continue;
            }

            if (String.IsNullOrEmpty(otherPlayer.PlayerName)) {
                continue;
            }

            listedPlayerNames.Add(otherPlayer.PlayerName);
        }

        if (includeOwnPlayerName) {
            // The own name comes from MultiplayerController rather than from a match row.
            listedPlayerNames.Add(MultiplayerController.GetOwnPlayerName());
        }

        return listedPlayerNames;
    }

    #region IEnhancedScrollerDelegate methods

    public int GetNumberOfCells(EnhancedScroller scroller) {
        return this.matchesData.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        return this.cellViewSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        MatchesTableViewCell cellView = scroller.GetCellView(this.cellPrefab) as MatchesTableViewCell;

        // The row's CellType becomes the cell's Type, and dataIndex is passed for the even/odd
        // background.
        cellView.SetData(this, this.matchesData[dataIndex], dataIndex, this.matchesData[dataIndex].CellType);

        return cellView;
    }
    #endregion
}
