// Stand-in for the TSGUI framework's TSNavigationController: a stack of views. Pushing shows the new view
// and hides the one below, popping the reverse; each change calls ViewWillDisappear/ViewWillAppear, the
// transitions, then ViewDidDisappear/ViewDidAppear, and a hidden view's GameObject is deactivated. Another
// navigation controller can be pushed on top of this one; TopViewController then is its top. Transitions
// take no time headless. A push or pop asked for while a transition runs (from inside a hook) is queued when
// allowTransitionQueueing is set and ignored otherwise. The root view is shown at Start. A root controller
// sends the back key (Escape) to its top view unless TSBackPressHandler blocks it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TSGUI
{
    public class TSNavigationController : MonoBehaviour
    {
        /// <summary>The first view, set in the scene.</summary>
        public TSViewController rootViewController;

        public bool allowTransitionQueueing;

        private readonly List<TSViewController> stack = new List<TSViewController>();
        private readonly Queue<Action> queuedTransitions = new Queue<Action>();
        private TSNavigationController parentNavigationController;
        private TSNavigationController pushedNavigationController;
        private bool pushedNavigationControllerHidTop;
        private bool inTransition;

        public bool IsInTransition
        {
            get { return inTransition || (pushedNavigationController != null && pushedNavigationController.IsInTransition); }
        }

        /// <summary>The top of this controller's own stack.</summary>
        public TSViewController LocalTopViewController
        {
            get { return stack.Count > 0 ? stack[stack.Count - 1] : null; }
        }

        /// <summary>The top view shown, looking into a navigation controller pushed on this one.</summary>
        public TSViewController TopViewController
        {
            get { return pushedNavigationController != null ? pushedNavigationController.TopViewController : LocalTopViewController; }
        }

        private void Start()
        {
            if (stack.Count == 0 && rootViewController != null)
            {
                stack.Add(rootViewController);
                Transition(null, rootViewController, false);
            }
        }

        private void Update()
        {
            if (parentNavigationController != null || TSBackPressHandler.BlockBackFunctionality || IsInTransition)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                TSViewController top = TopViewController;
                if (top != null)
                {
                    top.Back();
                }
            }
        }

        public void PushViewController(TSViewController viewController, bool animated = true)
        {
            if (viewController == null || viewController == LocalTopViewController
                || Deferred(() => PushViewController(viewController, animated)))
            {
                return;
            }
            TSViewController previous = LocalTopViewController;
            stack.Add(viewController);
            Transition(previous, viewController, animated);
        }

        /// <summary>Pops the top view; on a pushed controller holding only its root, pops the controller itself.</summary>
        public void PopViewController(bool animated = true)
        {
            if (Deferred(() => PopViewController(animated)))
            {
                return;
            }
            if (stack.Count <= 1)
            {
                if (parentNavigationController != null)
                {
                    PopNavigationController(animated);
                }
                return;
            }
            TSViewController top = LocalTopViewController;
            stack.RemoveAt(stack.Count - 1);
            Transition(top, LocalTopViewController, animated);
        }

        public void PopToRootViewController(bool animated)
        {
            if (Deferred(() => PopToRootViewController(animated)) || stack.Count <= 1)
            {
                return;
            }
            TSViewController top = LocalTopViewController;
            stack.RemoveRange(1, stack.Count - 1);
            Transition(top, LocalTopViewController, animated);
        }

        /// <summary>
        /// Shows another navigation controller (and its top view, its root the first time) over this one;
        /// with hideTopViewController this controller's top view is hidden meanwhile.
        /// </summary>
        public void PushNavigationController(TSNavigationController navigationController, bool animated, bool hideTopViewController)
        {
            if (navigationController == null || Deferred(() => PushNavigationController(navigationController, animated, hideTopViewController)))
            {
                return;
            }
            pushedNavigationController = navigationController;
            pushedNavigationControllerHidTop = hideTopViewController;
            navigationController.parentNavigationController = this;
            navigationController.gameObject.SetActive(true);
            if (navigationController.stack.Count == 0 && navigationController.rootViewController != null)
            {
                navigationController.stack.Add(navigationController.rootViewController);
            }
            TSViewController hidden = hideTopViewController ? LocalTopViewController : null;
            TSViewController shown = navigationController.LocalTopViewController;
            if (shown != null)
            {
                shown.NavigationController = navigationController;
            }
            Transition(hidden, shown, animated);
        }

        /// <summary>Hides this pushed controller and its top view, and shows again the view it covered.</summary>
        public void PopNavigationController(bool animated)
        {
            TSNavigationController parent = parentNavigationController;
            if (parent == null || Deferred(() => PopNavigationController(animated)))
            {
                return;
            }
            TSViewController shown = parent.pushedNavigationControllerHidTop ? parent.LocalTopViewController : null;
            parent.pushedNavigationController = null;
            parentNavigationController = null;
            parent.Transition(LocalTopViewController, shown, animated);
            gameObject.SetActive(false);
        }

        private bool Deferred(Action transition)
        {
            if (!IsInTransition)
            {
                return false;
            }
            if (allowTransitionQueueing)
            {
                queuedTransitions.Enqueue(transition);
            }
            else
            {
                Debug.LogWarning("TSNavigationController: transition ignored while another one runs");
            }
            return true;
        }

        private void Transition(TSViewController from, TSViewController to, bool animated)
        {
            inTransition = true;
            if (from != null)
            {
                from.ViewWillDisappear(animated);
            }
            if (to != null)
            {
                if (stack.Contains(to))
                {
                    to.NavigationController = this;
                }
                to.ViewWillAppear(animated);
            }
            if (from != null)
            {
                from.StartTransitionOut(animated);
            }
            if (to != null)
            {
                to.StartTransitionIn(animated);
            }
            inTransition = false;

            if (from != null)
            {
                from.ViewDidDisappear(animated);
                from.gameObject.SetActive(false);
            }
            if (to != null)
            {
                to.ViewDidAppear(animated);
            }

            while (queuedTransitions.Count > 0 && !IsInTransition)
            {
                queuedTransitions.Dequeue()();
            }
        }
    }
}
