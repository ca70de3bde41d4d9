using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A friend row of the Facebook list, with a button to start a match against the friend.
/// </summary>
public class FacebookTableViewCell : EnhancedScrollerCellView
{
    [SerializeField] private Text textName = null;

    private FacebookTableViewHandler owner;
    private FacebookPlayerData friend;

    public void SetData(FacebookTableViewHandler owner, FacebookPlayerData friend)
    {
        this.owner = owner;
        this.friend = friend;

        if (textName != null)
            textName.text = friend.Name;
    }

    public void OnStartButtonClick()
    {
        if (owner != null && friend != null)
            owner.OnCellClicked(friend);
    }
}
