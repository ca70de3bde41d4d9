/*
 * Popup view controller with no behavior beyond its PopupViewController base.
 */
using UnityEngine;
using UnityEngine.UI;

public class TemporaryPopupViewController : PopupViewController
{
}
