/*
 * Plays one queued prize-wheel spin each time the view is shown. Before the view appears, it takes
 * the next entry from RewardManager's queue, records its identifier as the last wheel and resets
 * the wheel to that entry's rewarded index. If the queue was empty, the view pops itself as soon
 * as it appears. While the spin runs, isAnimating stops Continue and Back from closing the view.
 * The wheel's canvas group receives raycasts until the spin finishes. The pack highlight effect is
 * off while the view is shown.
 */
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;

public sealed class PrizeWheelViewController : TSViewController
{
	[SerializeField] private PrizeWheelInteractionController prizeWheelInteractionController;

	[SerializeField] private CanvasGroup prizeWheelCanvasGroup;

	[SerializeField] private List<CanvasGroup> pieceBlinkCanvasGroups = new List<CanvasGroup>();

	private Coroutine prizeWheelRoutine;

	private bool isAnimating;

	private bool isReadyToPlay;

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		isReadyToPlay = false;

		prizeWheelCanvasGroup.blocksRaycasts = true;

		ResetPieceEffects();
		UpdateValues();

		PackHighlightEffect.SetHighlightEffect(false);
	}

	public override void ViewDidDisappear(bool animated)
	{
		base.ViewDidDisappear(animated);
		PackHighlightEffect.SetHighlightEffect(true);
	}

	private void ResetPieceEffects()
	{
		for (int i = 0; i < pieceBlinkCanvasGroups.Count; i++)
		{
			pieceBlinkCanvasGroups[i].alpha = 0.0f;
		}
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

		if (isReadyToPlay)
		{
			PlayPrizeWheel();
			UREvents.SetCurrentScreen("Prize Wheel");
		}
		else
		{
			Debug.LogWarning("Something went wrong showing prizewheel! Skipping");
			OnContinueClick();
		}
	}

	void UpdateValues()
	{
		if (SingleSceneSingleton<RewardManager>.Instance.PrizewheelRewardedIndexes.Count != 0)
		{
			var prizeHolder = SingleSceneSingleton<RewardManager>.Instance.PrizewheelRewardedIndexes.Dequeue();
			SingleSceneSingleton<RewardManager>.Instance.LastPrizeWheelIdentifer = (string)prizeHolder.PrizeWheelIdentifier;

			prizeWheelInteractionController.ResetWheel((string)prizeHolder.PrizeWheelIdentifier, (int)prizeHolder.RewardedIndex);
			isReadyToPlay = true;
		}
	}

	private void PlayPrizeWheel()
	{
		isAnimating = true;

		// Stops an earlier routine so two can never clear isAnimating independently.
		if (prizeWheelRoutine != null)
		{
			StopCoroutine(prizeWheelRoutine);
		}

		prizeWheelRoutine = StartCoroutine(PrizeWheelRoutine());
	}

	private IEnumerator PrizeWheelRoutine()
	{
		// Waits 0.2 seconds of real time, unaffected by time scale, before polling IsDoneSpinning.
		yield return CoroutineUtil.WaitForSecondsRealtime(0.2f);

		while (!prizeWheelInteractionController.IsDoneSpinning)
		{
			yield return null;
		}

		isAnimating = false;
		prizeWheelCanvasGroup.blocksRaycasts = false;
	}

	public override void Back()
	{
		OnContinueClick();
	}

	/// <summary>
	/// Clears readiness, but pops only when no spin is running and this view is on top, so taps
	/// during a spin do nothing.
	/// </summary>
	public void OnContinueClick()
	{
		isReadyToPlay = false;

		if (!isAnimating && NavigationController != null && NavigationController.LocalTopViewController == this)
		{
			NavigationController.PopViewController();
		}
	}
}
