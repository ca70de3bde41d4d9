/*
 * Shows a level-gate popup that writes the current and required level into two labels, makes its
 * canvas group fully opaque and transitions in; IsShowing stays true until OnFinishedOut clears it
 * and deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;
using TSGUI;

public class LevelGateViewController : TSViewController 
{
    [SerializeField] CanvasGroup canvasGroup = null;
    [SerializeField] Text textCurrentLevel = null;
    [SerializeField] Text textRequiredLevel = null;

    public bool IsShowing { get; private set; }

    public void StartTransitionIn(int currentLevel, int requiredLevel)
    {
        IsShowing = true;
        textCurrentLevel.text = currentLevel.ToString();
        textRequiredLevel.text = requiredLevel.ToString();

        canvasGroup.alpha = 1;

        base.StartTransitionIn(true);
    }

    public void StartTransitionOut()
    {
        base.StartTransitionOut(true);
    }

    public void OnFinishedOut()
    {
        IsShowing = false;
        gameObject.SetActive(false);
    }
}
