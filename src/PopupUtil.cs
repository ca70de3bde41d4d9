/*
 * Static entry points that forward popup requests to the PopupController instance. When no
 * controller exists, each Show overload runs a fallback callback at once so the caller's flow
 * continues: onClose, or onNo, or onCancel ahead of onNo. Show always requests an animated popup
 * whatever animated says, while Hide forwards animated.
 */
using UnityEngine;
using System;
using TSGUI;

public class PopupUtil
{
    public static void Show(string identifier, bool animated /*Not(Yet) in use*/ = true, Action onClose = null)
    {
        if (PopupController.Instance != null)
        {
            PopupController.Instance.ShowNewPopup(identifier, true, null, null, onClose, null);
        }
        else if (onClose != null)
        {
            onClose();
        }
    }

    public static void Show(string identifier, bool animated /*Not(Yet) in use*/, Action onYes, Action onNo)
    {
        if (PopupController.Instance != null)
        {
            PopupController.Instance.ShowNewPopup(identifier, true, onYes, onNo, null, null);
        }
        else if (onNo != null)
        {
            onNo();
        }
    }    

    /// <summary>
    /// With no controller, a given onCancel takes priority and onNo runs only when onCancel is
    /// null.
    /// </summary>
    public static void Show(string identifier, bool animated /*Not(Yet) in use*/, Action onYes, Action onNo, Action onCancel)
    {
        if (PopupController.Instance != null)
        {
            PopupController.Instance.ShowNewPopup(identifier, true, onYes, onNo, onCancel, null);
        }
        else if (onCancel != null)
        {
            onCancel();
        }
        else if (onNo != null)
        {
            onNo();
        }
    }

    public static void Show(string identifier, bool animated /*Not(Yet) in use*/, Action onYes, Action onNo, Action onCancel, Action onExtraAction)
    {
        if (PopupController.Instance != null)
        {
            PopupController.Instance.ShowNewPopup(identifier, true, onYes, onNo, onCancel, onExtraAction);
        }
        else if (onCancel != null)
        {
            onCancel();
        }
        else if (onNo != null)
        {
            onNo();
        }
    }

    public static void CloseAll(bool animated)
    {
        if (PopupController.Instance != null)
        {
            PopupController.Instance.CloseAllPopups(animated);
        }
    }

    public static void Hide(string identifier, bool animated /*Not(Yet) in use*/, PopupActionType actionType)
    {
        if (PopupController.Instance != null)
        {
            PopupController.Instance.ClosePopup(identifier, animated, actionType);
        }
    }

    /// <summary>
    /// False when no controller exists.
    /// </summary>
    public static bool IsShowingAnyPopup
    {
        get
        {
            return PopupController.Instance != null && PopupController.Instance.IsShowingAnyPopup;
        }
    }
}
