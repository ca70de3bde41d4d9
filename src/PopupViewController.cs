/*
 * Base class for popups driven by PopupController. Awake copies the texts from the serialized
 * PopupData into the text fields. Each button handler asks the controller to close the active
 * popup with the matching action type, which runs that type's callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using TSGUI;

public class PopupViewController : TSViewController
{
    #region Exposed Fields
    [SerializeField]
    private PopupData popupData;
    [SerializeField]
	private Text titleText;
	[SerializeField]
	private Text messageText;

	[SerializeField]
	private Text yesText;
	[SerializeField]
	private Text noText;
	[SerializeField]
	private Text closeText;
    #endregion // Exposed Fields

    #region Properties
    private PopupController PopupController
	{
		get
		{
			return PopupController.Instance;
		}
	}
    #endregion // Properties

    #region Methods

    protected virtual void Awake()
    {
		// An empty data field leaves the text already set on the component.
		if (titleText != null && !string.IsNullOrEmpty(popupData.title))
		{
			titleText.text = popupData.title;
		}

		if (messageText != null && !string.IsNullOrEmpty(popupData.message))
		{
			messageText.text = popupData.message;
		}

		if (yesText != null && !string.IsNullOrEmpty(popupData.yesMessage))
		{
			yesText.text = popupData.yesMessage;
		}

		if (noText != null && !string.IsNullOrEmpty(popupData.noMessage))
		{
			noText.text = popupData.noMessage;
		}

		if (closeText != null && !string.IsNullOrEmpty(popupData.closeMessage))
		{
			closeText.text = popupData.closeMessage;
		}
	}

	/// <summary>
	/// Closes the controller's active popup, animated, which need not be this view.
	/// </summary>
	public virtual void OnYes()
	{
		PopupController.CloseActivePopup(true, PopupActionType.Yes);
	}

	public virtual void OnNo()
	{
		PopupController.CloseActivePopup(true, PopupActionType.No);
	}

	public virtual void OnClose()
	{
		PopupController.CloseActivePopup(true, PopupActionType.Close);
	}

	public virtual void OnExtraAction()
	{
		PopupController.CloseActivePopup(true, PopupActionType.ExtraAction1);
	}

	/// <summary>
	/// Ignored mid-transition; otherwise it picks the first present button text in the order close,
	/// no, yes, and falls back to close when none is set.
	/// </summary>
	public override void Back()
	{
		if (this.IsInTransition) return;

		if (closeText != null)
		{
			OnClose();
		}
		else if (noText != null)
		{
			OnNo();
		}
		else if (yesText != null)
		{
			OnYes();
		}
		else
		{
			OnClose();
		}
	}
    #endregion // Methods
}
