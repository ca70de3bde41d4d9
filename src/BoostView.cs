/*
 * BoostView is the abstract base for views that show the interface for one boost category.
 * ShowRoutine, run as a coroutine, plays the entry effects, and Hide plays the exit effects.
 * IsShowing guards both, so showing while already shown, or hiding while already hidden, does
 * nothing. DisableGameObject clears the flag without playing any effects. Shared data comes
 * through protected properties from GameController and the ResourceLoader singleton.
 * StatUpgradeDescription fills one stat row with a title, a current value and an added value.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using TSUnity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class for boost views. Boost views are responsible
/// for showing a gui for single boost categories.
/// </summary>
public abstract class BoostView : MonoBehaviour
{
    #region Serialized fields

    [SerializeField]
    protected List<TSEffectsGroup> inEffects;
    [SerializeField]
    protected List<TSEffectsGroup> outEffects;
    #endregion

    #region Properties

    protected PlayerData PlayerData
    {
        get { return GameController.PlayerData; }
    }

    protected ParsedDataSheet DataSheet
    {
        get { return GameController.DataSheet; }
    }

    protected ResourceLoader ResourceLoader
    {
        get { return Singleton<ResourceLoader>.Instance; }
    }

    public bool IsShowing { get; protected set; }

    #endregion

    #region Methods

    protected virtual IEnumerator ShowRoutine()
    {
        if(IsShowing) { yield break; }
        yield return null; //<- to ensure that other events are completed, like subscriptions and unsubscriptions to messages bus.
        // The flag is set only after the one-frame wait, so a second ShowRoutine started in the
        // same frame also passes the check above and plays the effects again.
        IsShowing = true;
        for(int i = 0; i < inEffects.Count; i++)
        {
            inEffects[i].Play(true);
        }
    }

    public virtual void Hide()
    {
        // Returns early when the view is already hidden, so the out effects never play twice in a
        // row.
        if(!IsShowing) { return; }
        IsShowing = false;
        for(int i = 0; i < outEffects.Count; i++)
        {
            outEffects[i].Play(true);
        }
    }

    public void DisableGameObject()
    {
        // Clears the flag without playing outEffects, so the next ShowRoutine runs in full.
        IsShowing = false;
        gameObject.SetActive(false);
    }

    #endregion

    #region Class

    [System.Serializable]
    protected class StatUpgradeDescription
    {
        public GameObject container;
        public Text textTitle;

        public Text textCurrentValue;
        public Text textAddedValue;

        public void SetTitle(string newTitle)
        {
            // A null or empty title hides the whole row; any other title shows it.
            if(container != null) container.SetActive(!string.IsNullOrEmpty(newTitle));
            if(textTitle != null) textTitle.text = newTitle;

        }

        public void SetValues(float currentValue, float addedValue)
        {
            if(textCurrentValue != null) textCurrentValue.text = currentValue.ToString();
            if(textAddedValue != null) { 
                // A zero bonus leaves the added text empty. For example, values 5 and 2 show "5"
                // and "+2", while 5 and 0 show "5" and nothing.
                if(addedValue != 0)
                {
                    textAddedValue.text = "+" + addedValue.ToString();
                }
                else
                {
                    textAddedValue.text = string.Empty;
                }
            }
        }
    }
    #endregion
}
