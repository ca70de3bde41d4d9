/*
 * Drives test buttons for UI transitions: each pair of handlers plays a background effect group or
 * pushes and later pops a test view or a reward navigation controller. The one showingAView flag
 * lets at most one of the two views be up, so an In press does nothing while a view is shown and
 * an Out press does nothing when none is.
 */
using UnityEngine;

using TSGUI;
using TSGUI.Credits;

public class DaltavikRewardTester : MonoBehaviour 
{
	#region Fields
    [SerializeField]
	private TSEffectsGroup backgroundIn;

	[SerializeField]
	private TSEffectsGroup backgroundOut;

    [SerializeField]
	private TSViewController testViewController;

	[ReadOnly][SerializeField]
	private TSNavigationController rewardController;

	[ReadOnly][SerializeField]
	private TSNavigationController navigationController;

	private bool showingAView;
	#endregion // Fields

	#region Private Functions
	public void OnBackgroundInPress()
	{
		backgroundIn.Play(true);
	}

	public void OnBackgroundOutPress()
	{
		backgroundOut.Play(true);
	}

	public void OnVCInPress()
	{
		if(!showingAView)
		{
			navigationController.PushViewController(testViewController, true);
			showingAView = true;
		}
	}

	public void OnVCOutPress()
	{
		if(showingAView)
		{
			navigationController.PopViewController(true);
			showingAView = false;
		}
	}

	public void OnRewardInPress()
	{
		if(!showingAView)
		{
			navigationController.PushNavigationController(rewardController, true, true);
			showingAView = true;
		}
	}

	public void OnRewardOutPress()
	{
		if(showingAView)
		{
			// The pop goes through rewardController, pairing with the nested push in
			// OnRewardInPress, while the test view is popped from navigationController.
			rewardController.PopViewController(true);
			showingAView = false;
		}
	}
	#endregion // Private Functions
}
