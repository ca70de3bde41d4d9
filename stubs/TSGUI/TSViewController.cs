// Stand-in for the TSGUI framework's TSViewController: the base of a screen. A TSNavigationController
// shows and hides it and calls the appear/disappear hooks; the transitions take no time headless, so
// StartTransitionIn/Out finish at once (the returned Coroutine is null: nothing to wait for). Shown means
// the GameObject is active, so the screen's handlers and Update run.
using UnityEngine;

namespace TSGUI
{
    public class TSViewController : MonoBehaviour
    {
        private CanvasGroup viewControllerPanel;

        /// <summary>The controller that last showed this view; null until it is pushed.</summary>
        public TSNavigationController NavigationController { get; internal set; }

        public bool IsInTransition { get; private set; }

        /// <summary>The view's CanvasGroup (added when the view has none); a transition fades its alpha.</summary>
        public CanvasGroup ViewControllerPanel
        {
            get
            {
                if (viewControllerPanel == null)
                {
                    viewControllerPanel = GetComponent<CanvasGroup>();
                    if (viewControllerPanel == null)
                    {
                        viewControllerPanel = gameObject.AddComponent<CanvasGroup>();
                    }
                }
                return viewControllerPanel;
            }
        }

        public virtual void ViewWillAppear(bool animated)
        {
        }

        public virtual void ViewDidAppear(bool animated)
        {
        }

        public virtual void ViewWillDisappear(bool animated)
        {
        }

        public virtual void ViewDidDisappear(bool animated)
        {
        }

        /// <summary>The back action: pops this view when it is the top of its navigation controller.</summary>
        public virtual void Back()
        {
            if (NavigationController != null && NavigationController.LocalTopViewController == this)
            {
                NavigationController.PopViewController(true);
            }
        }

        /// <summary>Per-frame input of a view shown by a popup controller; the base view has none.</summary>
        public virtual void HandleInput()
        {
        }

        /// <summary>Activates the view and fades its panel in (at once).</summary>
        public Coroutine StartTransitionIn(bool animated = true)
        {
            IsInTransition = true;
            gameObject.SetActive(true);
            ViewControllerPanel.alpha = 1f;
            IsInTransition = false;
            return null;
        }

        /// <summary>Fades the view's panel out (at once); whoever hides the view deactivates it after.</summary>
        public Coroutine StartTransitionOut(bool animated = true)
        {
            IsInTransition = true;
            ViewControllerPanel.alpha = 0f;
            IsInTransition = false;
            return null;
        }
    }
}
