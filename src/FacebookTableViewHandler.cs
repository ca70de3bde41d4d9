/*
 * Loads the logged-in player's Facebook friends through FB.API, drops the excluded ids and feeds
 * the rest to an EnhancedScroller, with this handler as its delegate. Each cell calls back
 * OnCellClicked, which forwards the friend to OnCellClickedStart. The friends list is shared
 * between the request callback and the scroller's delegate methods, so every change to it is
 * followed by ReloadData.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The list of Facebook friends who play the game and can be challenged. Friends already in a
/// match are left out; tapping a row hands the friend to OnCellClickedStart.
/// </summary>
public sealed class FacebookTableViewHandler : MonoBehaviour, IEnhancedScrollerDelegate
{
    public Action<FacebookPlayerData> OnCellClickedStart;

    [SerializeField]
    private FacebookTableViewCell cellPrefab = null;
    [SerializeField]
    private EnhancedScroller enhancedScroller = null;
    [SerializeField]
    private float cellViewSize = 100f;

    private List<FacebookPlayerData> friends = new List<FacebookPlayerData>();

    /// <summary>
    /// Asks Facebook for the friends who use the app and shows those whose id is not in
    /// excludedFacebookIds.
    /// </summary>
    public void ShowUniqueFriendList(List<string> excludedFacebookIds)
    {
        // Clearing and reloading first empties the old list, so a logged-out player or a failed
        // request leaves the list empty.
        friends.Clear();
        enhancedScroller.Delegate = this;
        enhancedScroller.ReloadData(0f);

        if (!FB.IsLoggedIn)
            return;

        FB.API("me/friends?fields=id,name", HttpMethod.GET, result =>
        {
            // On an error, or a reply without data, the error is logged and the list stays empty.
            object data;
            if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null || !result.ResultDictionary.TryGetValue("data", out data))
            {
                Debug.LogError("Failed to load Facebook friends: " + result.Error);
                return;
            }

            List<object> entries = data as List<object>;
            if (entries == null)
                return;

            friends.Clear();
            for (int i = 0; i < entries.Count; i++)
            {
                Dictionary<string, object> entry = entries[i] as Dictionary<string, object>;
                object id;
                object name;
                if (entry == null || !entry.TryGetValue("id", out id))
                    continue;

                // Entries whose id is missing, not a string or empty are skipped; a missing name
                // leaves Name null.
                string facebookId = id as string;
                if (string.IsNullOrEmpty(facebookId) || (excludedFacebookIds != null && excludedFacebookIds.Contains(facebookId)))
                    continue;

                entry.TryGetValue("name", out name);
                friends.Add(new FacebookPlayerData { FacebookId = facebookId, Name = name as string });
            }

            enhancedScroller.ReloadData(0f);
        });
    }

    public void OnCellClicked(FacebookPlayerData friend)
    {
        // Nothing happens when no listener is set.
        if (OnCellClickedStart != null)
            OnCellClickedStart(friend);
    }

    #region IEnhancedScrollerDelegate methods

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return friends.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return cellViewSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // Cells are taken from the scroller's pool of cellPrefab views and given this handler so
        // their start button reaches OnCellClicked.
        FacebookTableViewCell cellView = scroller.GetCellView(cellPrefab) as FacebookTableViewCell;
        cellView.SetData(this, friends[dataIndex]);
        return cellView;
    }

    #endregion
}
