/*
 * Keeps a queue of popup requests and shows them one at a time over a shared dimmed background.
 * Each request's string identifier maps to a PopupViewController set in the inspector.
 * ShowNewPopup queues a request with its callbacks and starts SwitchPopupRoutine when nothing is
 * shown. ClosePopup runs the chosen callbacks, then either switches to the next queued entry or
 * closes the popup and fades the background out. The coroutines share currentActivePopup,
 * popupQueue and isSwitchingPopup, and the order in which these are set decides whether a new
 * request starts at once or waits; each frame the controller also routes input and Escape to the
 * active view and sets the global back-press block.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupController : SingleSceneSingleton<PopupController>
{
	#region Exposed Fields
	[SerializeField]
	private GameObject popupContainer;
	[SerializeField]
	private Image backgroundImage;
	[SerializeField]
	private List<IdentifiablePopup> popupCollection = new List<IdentifiablePopup>();
	#endregion // Exposed Fields

	#region Fields
	/// <summary>
	/// Pending requests in arrival order; the head is shown next, and an entry is removed from this
	/// list only when it becomes active.
	/// </summary>
	private List<QueuedPopup> popupQueue = new List<QueuedPopup>();
	private QueuedPopup currentActivePopup;

	private const float maxBackgroundAlpha = 0.4f;
	private Coroutine backgroundFadeRoutine;
	/// <summary>
	/// Set while SwitchPopupRoutine waits for the old popup to close, so ShowNewPopup only queues
	/// and does not start a second switch.
	/// </summary>
	private bool isSwitchingPopup;
    #endregion //Fields

    #region Monobehaviour Methods
    protected override void Awake()
    {
        SetInstance(this);
	}

	protected override void OnDestroy()
	{
		// Clears the global block so back handling is not left disabled once this controller is
		// gone.
		TSGUI.TSBackPressHandler.BlockBackFunctionality = false;

		base.OnDestroy();
	}

	private void Update()
	{
		// WasShowingAnyPopup still holds the value from the previous LateUpdate, so if the last
		// popup closed earlier in this frame, back presses stay blocked for this frame too.
		TSGUI.TSBackPressHandler.BlockBackFunctionality = this.IsShowingAnyPopup || this.WasShowingAnyPopup;

		if (currentActivePopup != null)
		{
			string currentPopupIdentifier = currentActivePopup.identifier;
			var currentActiveView = GetPopupViewController(currentPopupIdentifier);
			
			currentActiveView.HandleInput();

			if (TSGUI.TSBackPressHandler.BlockBackFunctionality && Input.GetKeyDown(KeyCode.Escape))
			{
				currentActiveView.Back();
			}
		}
	}

	private void LateUpdate()
	{
		// Recorded after all Update calls so the next frame's Update can see whether popups were
		// up at the end of this one.
		this.WasShowingAnyPopup = this.IsShowingAnyPopup;
	}
	#endregion // Monobehaviour Methods

	#region Methods
	/// <summary>
	/// Linear scan returning the first view whose identifier matches; logs an error and returns
	/// null when none matches.
	/// </summary>
	private PopupViewController GetPopupViewController(string popupIdentifier)
	{
		PopupViewController returnPopupViewController = null;

		for (int i = 0; i < this.popupCollection.Count; i++)
		{
			if (this.popupCollection[i].identifier == popupIdentifier)
			{
				returnPopupViewController = this.popupCollection[i].popup;
				break;
			}
		}

		if (returnPopupViewController == null)
		{
			Debug.LogError("Unable find matching PopupViewController to identifier [" + popupIdentifier + "]");
		}

		return returnPopupViewController;
	}

	public bool IsShowingAnyPopup
	{
		get
		{
			// While one popup is switching to the next, the incoming entry is still queued, so the
			// gap between them still counts as showing.
			return (this.popupQueue.Count > 0 || 
				(this.currentActivePopup != null && !string.IsNullOrEmpty(this.currentActivePopup.identifier)));
		}
	}

	public bool WasShowingAnyPopup
	{
		get;
		private set;
	}

	/// <summary>
	/// Stops any running fade first so only one coroutine writes the background alpha.
	/// </summary>
	private Coroutine StartBackgroundFade(float goalAlpha)
	{
		// If there is a fade coroutine running, stop it.
		if (backgroundFadeRoutine != null)
		{
			StopCoroutine(backgroundFadeRoutine);
		}

		// Start a new fade coroutine
		backgroundFadeRoutine = StartCoroutine(BackgroundFadeRoutine(goalAlpha));

		// Return the new coroutine.
		return backgroundFadeRoutine;
	}

	private IEnumerator BackgroundFadeRoutine(float goalAlpha)
	{
		// Only a fade up to exactly maxBackgroundAlpha makes the background catch raycasts, so
		// clicks are blocked while popups are up and pass through while it fades out.
		backgroundImage.raycastTarget = (goalAlpha == maxBackgroundAlpha);

		float startAlpha = backgroundImage.color.a;

		float duration = 0.1f;
		float time = 0;

		Color colorToFade = backgroundImage.color;

		while (time < duration)
		{
			// Unscaled time keeps the fade running when Time.timeScale is 0.
			time += Time.unscaledDeltaTime;

			float progress = time / duration;
			// Squared progress eases in: after 0.05 s of the 0.1 s, progress is 0.25, so a fade
			// from 0 to 0.4 gives alpha 0.1.
			progress *= progress;

			// Re-read each step so changes made meanwhile to the other color channels are kept.
			colorToFade = backgroundImage.color;
            colorToFade.a = Mathf.Lerp(startAlpha, goalAlpha, progress);
			backgroundImage.color = colorToFade;

            yield return CoroutineUtil.WaitForEndOfFrame;
		}
		colorToFade = backgroundImage.color;
		colorToFade.a = goalAlpha;
		backgroundImage.color = colorToFade;
	}

	/// <summary>
	/// Drops all pending requests without calling their callbacks, then closes the active popup,
	/// whose callbacks are cleared and not run, and fades the background out.
	/// </summary>
	public void CloseAllPopups(bool animated)
	{
		popupQueue.Clear();
		StartCoroutine(CloseActivePopupRoutine(animated));
		StartBackgroundFade(0);
	}

	/// <summary>
	/// Identifiers already pending are ignored, but the check covers only the queue, so the
	/// identifier of the popup currently shown can be queued again; null callbacks are skipped.
	/// </summary>
	public void ShowNewPopup(string identifier, bool animated, System.Action onYes, System.Action onNo, System.Action onClose, System.Action onExtraAction)
	{
		// Make sure there it isn't already in the queue.
		for (int i = 0; i < popupQueue.Count; i++)
		{
			if (popupQueue[i].identifier == identifier) return;
		}

		QueuedPopup newQueuedPopup = new QueuedPopup(identifier);

		if (onYes != null)
		{
			newQueuedPopup.onYesActions.Add(onYes);
		}
		if (onNo != null)
		{
			newQueuedPopup.onNoActions.Add(onNo);
		}
		if (onClose != null)
		{
			newQueuedPopup.onCloseActions.Add(onClose);
		}
		if (onExtraAction != null)
		{
			newQueuedPopup.onExtraActions1.Add(onExtraAction);
		}

		popupQueue.Add(newQueuedPopup);

		// While a popup is shown or a switch is in progress, the request only waits in the queue
		// until ClosePopup or SwitchPopupRoutine picks it up.
		if (currentActivePopup == null && !isSwitchingPopup)
		{
			// Let's show next popup (which will show the just added one, most likely).
			ShowNextPopup(animated);
		}
	}

	/// <summary>
	/// Expects a non-empty queue; every caller adds or checks an entry first. Fades the background
	/// in and switches to the head entry without removing it yet.
	/// </summary>
	private Coroutine ShowNextPopup(bool animated)
	{
		backgroundImage.gameObject.SetActive(true);
		StartBackgroundFade(maxBackgroundAlpha);

		QueuedPopup nextPopupItem = popupQueue[0];

		return StartCoroutine(SwitchPopupRoutine(nextPopupItem, animated));
	}

	/// <summary>
	/// Closes whatever is active, then shows newPopup if it is still queued. During the close,
	/// ClosePopup or CloseAllPopups may remove it; the next queued entry is then shown instead, or,
	/// with an empty queue, the background fades out.
	/// </summary>
	private IEnumerator SwitchPopupRoutine(QueuedPopup newPopup, bool animated)
	{
		isSwitchingPopup = true;
		yield return StartCoroutine(CloseActivePopupRoutine(animated));
		isSwitchingPopup = false;

		if (popupQueue.Contains(newPopup) == true)
		{
			var nextPopupView = GetPopupViewController(newPopup.identifier);
			// Made active before it leaves the queue and before the show animation, so
			// IsShowingAnyPopup stays true throughout.
			currentActivePopup = newPopup;
			popupQueue.Remove(newPopup);

			if (nextPopupView != null)
			{
				yield return StartCoroutine(ShowPopupRoutine(nextPopupView, animated));
			}
		}
		// Add check that if new item is not found but there is popups in queue, keep showing popups.
		else if (popupQueue.Count > 0)
		{
			currentActivePopup = null;
			ShowNextPopup(animated);
		}
		else
		{
			StartCoroutine(CloseActivePopupRoutine(animated));
			StartBackgroundFade(0);
		}
	}
	private IEnumerator ShowPopupRoutine(PopupViewController popupView, bool animated)
	{
		AudioController.Play("sfx_gui_popup");

		// Starts invisible and is parented with worldPositionStays false so it takes the
		// container's layout before ViewWillAppear and the transition run.
		popupView.ViewControllerPanel.alpha = 0;
		popupView.transform.SetParent(popupContainer.transform, false);

		if (popupView.gameObject.activeSelf)
		{
			Debug.LogWarning("Popup should be inactive! " + popupView.name + " is not :(");
			// Deactivated so every show starts from an inactive object.
			popupView.gameObject.SetActive(false);
		}

		popupView.ViewWillAppear(animated);

		if (animated)
		{
			// Only an animated show waits for the transition before ViewDidAppear; otherwise
			// ViewDidAppear follows in the same frame.
			yield return popupView.StartTransitionIn(animated);
		}
		else
		{
			popupView.StartTransitionIn(animated);
		}
		
		popupView.ViewDidAppear(animated);
	}

	/// <summary>
	/// Empties the active request's callbacks before closing so none can run after the popup is
	/// gone; ClosePopup runs the chosen ones first. Does nothing when no popup is active.
	/// </summary>
	private IEnumerator CloseActivePopupRoutine(bool animated)
	{
		if (currentActivePopup != null)
		{
			currentActivePopup.onYesActions.Clear();
			currentActivePopup.onNoActions.Clear();
			currentActivePopup.onCloseActions.Clear();
			currentActivePopup.onExtraActions1.Clear();

			var popupToClose = GetPopupViewController(currentActivePopup.identifier);

			// Cleared before yielding so new ShowNewPopup calls during a plain close's fade-out
			// start the next popup straight away.
			currentActivePopup = null;

			popupToClose.ViewWillDisappear(animated);

			if (animated)
			{
				yield return popupToClose.StartTransitionOut(animated);
			}
			else
			{
				popupToClose.StartTransitionOut(animated);
			}

			popupToClose.ViewDidDisappear(animated);
			// Deactivated after ViewDidDisappear so the next show of this view finds it inactive.
			popupToClose.gameObject.SetActive(false);
			popupToClose = null;
		}
	}

	/// <summary>
	/// Closes whatever popup is active, regardless of which view calls this.
	/// </summary>
	public void CloseActivePopup(bool animated, PopupActionType actionType)
	{
		if (currentActivePopup != null)
		{
			ClosePopup(currentActivePopup.identifier, animated, actionType);
		}
	}

	/// <summary>
	/// If the Popup is active, closes it. Otherwise, removes from queue if exists.
	/// </summary>
	/// <param name="popupIdentifier"> Popup identifier.</param>
	/// <param name="animated"> Animate popup closing.</param>
	/// <param name="actionType"> What callbacks to call. PopupActionType.Close = close; PopupActionType.Yes = yes; PopupActionType.No = no; </param>
	public void ClosePopup(string popupIdentifier, bool animated, PopupActionType actionType)
	{
		if (currentActivePopup != null && currentActivePopup.identifier == popupIdentifier)
		{
			// Callbacks run synchronously before the queue check, so a popup requested from inside
			// a callback is queued while currentActivePopup is still set, and it is shown next.
			// None closes the popup without running any callback.
			switch (actionType)
			{
				case PopupActionType.None:
					break;

				case PopupActionType.Close:
					for (int i = 0; i < currentActivePopup.onCloseActions.Count; i++)
					{
						currentActivePopup.onCloseActions[i]();
					}
					break;

				case PopupActionType.Yes:
					for (int i = 0; i < currentActivePopup.onYesActions.Count; i++)
					{
						currentActivePopup.onYesActions[i]();
					}
					break;

				case PopupActionType.No:
					for (int i = 0; i < currentActivePopup.onNoActions.Count; i++)
					{
						currentActivePopup.onNoActions[i]();
					}
					break;

				case PopupActionType.ExtraAction1:
					for (int i = 0; i < currentActivePopup.onExtraActions1.Count; i++)
					{
						currentActivePopup.onExtraActions1[i]();
					}
					break;

				default:
					Debug.Log("Popup Close called with type \"None\" or unknown.");
					break;
			}

			// With more requests pending, SwitchPopupRoutine closes this popup and shows the next
			// while the background stays up; otherwise the popup closes and the background fades
			// out.
			if (this.popupQueue.Count > 0)
			{
				ShowNextPopup(animated);
			}
			else
			{
				StartCoroutine(CloseActivePopupRoutine(animated));
				StartBackgroundFade(0);
			}
		}
		else
		{
			// Find the popup in queue with the identifier and remove it.
			for (int i = 0; i < this.popupQueue.Count; i++)
			{
				if (this.popupQueue[i].identifier == popupIdentifier)
				{
					this.popupQueue.RemoveAt(i);
					break;
				}
			}
		}
	}
    #endregion // Methods

	#region Sub Classes
	/// <summary>
	/// One pending or active request: its identifier and the callbacks for each action type.
	/// ShowNewPopup adds at most one callback to each list, and CloseActivePopupRoutine empties
	/// them all when the popup closes.
	/// </summary>
	[System.Serializable]
	public class QueuedPopup
	{
		public string identifier;
		public List<System.Action> onYesActions = new List<System.Action>();
		public List<System.Action> onNoActions = new List<System.Action>();
		public List<System.Action> onCloseActions = new List<System.Action>();
		public List<System.Action> onExtraActions1 = new List<System.Action>();

		public QueuedPopup(string id) { identifier = id; }
	}

	/// <summary>
	/// Inspector entry pairing an identifier with the view shown for it.
	/// </summary>
	[System.Serializable]
	public class IdentifiablePopup
	{
		public string identifier;
		public PopupViewController popup;
	}
	#endregion // Sub Classes
}
