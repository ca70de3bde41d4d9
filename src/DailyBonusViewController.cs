/*
 * Builds a grid with one cell per day of the data sheet's month each time the view appears, then
 * reveals the cells in order from a coroutine and refuses to close until that reveal ends. Cells
 * are destroyed on disappear and before each rebuild. The pack highlight effect is switched off
 * while the view is shown and back on once it is gone.
 */
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public sealed class DailyBonusViewController : TSViewController
{
    [SerializeField]
    private GridLayoutGroup gridContainer;
    [SerializeField]
    private DailyBonusGridCell gridCellPrefab;
    [SerializeField]
    private float inDelayPerCell;

    private List<DailyBonusGridCell> activeGridCells = new List<DailyBonusGridCell>();

    private Coroutine dailyLoginRoutine;
    /// <summary>
    /// Cleared only at the end of DailyLoginRoutine; while it is true, OnContinueClick, and so
    /// Back, does nothing.
    /// </summary>
    private bool isAnimating = false;

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        PackHighlightEffect.SetHighlightEffect(false);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        UpdateUserValues();
        UREvents.SetCurrentScreen("Daily Bonus");

    }

    public override void ViewDidDisappear(bool animated)
    {
        for (int i = 0; i < activeGridCells.Count; i++)
        {
            Destroy(activeGridCells[i].gameObject);
        }
        activeGridCells.Clear();

        PackHighlightEffect.SetHighlightEffect(true);

        base.ViewDidDisappear(animated);
    }

    private void UpdateUserValues()
    {
        isAnimating = true;
        for (int i = 0; i < activeGridCells.Count; i++)
        {
            Destroy(activeGridCells[i].gameObject);
        }
        activeGridCells.Clear();
        int daysInMonth = GameController.DataSheet.MonthlyLoginData.GetDaysInMonth();
        for (int i = 0; i < daysInMonth; i++)
        {
            DailyBonusGridCell newGridCell = Instantiate(gridCellPrefab, gridContainer.transform, false);
            // Days are numbered from 1, so a 31-day month yields cells 1 to 31.
            newGridCell.SetData(i + 1);
            activeGridCells.Add(newGridCell);
        }

        // Stops any earlier reveal so that two routines never walk the same cell list at once.
        if (dailyLoginRoutine != null)
        {
            StopCoroutine(dailyLoginRoutine);
        }
        dailyLoginRoutine = StartCoroutine(DailyLoginRoutine());
    }

    private IEnumerator DailyLoginRoutine()
    {
        // Total reveal time is 0.2 s, plus one delay per cell, plus one final delay; with 30 cells
        // and a 0.1 s delay that is 0.2 + 3.0 + 0.1 = 3.3 s.
        yield return CoroutineUtil.WaitForSeconds(0.2f);
        for (int i = 0; i < activeGridCells.Count; i++)
        {
            activeGridCells[i].gameObject.SetActive(true);
            activeGridCells[i].PlayNewRewardEffects();
            yield return CoroutineUtil.WaitForSeconds(inDelayPerCell);
        }
        yield return CoroutineUtil.WaitForSeconds(inDelayPerCell);
        isAnimating = false;
    }

    public override void Back()
    {
        OnContinueClick();
    }

    public void OnContinueClick()
    {
        if (!isAnimating)
        {
            // Closes only when this view is the navigation controller's top view and no transition
            // is running, so taps during a pop do nothing.
            if (NavigationController != null)
            {
                if (NavigationController.LocalTopViewController == this)
                {
                    if (!IsInTransition)
                    {
                        NavigationController.PopViewController(true);
                    }
                }
            }
        }
    }
}
