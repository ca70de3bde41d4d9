/*
 * Tracks which tab of a tab bar is selected, toggles each tab's marker object and raises
 * onTabBarSelectionChanged. It also plays effect groups one frame after the bar is enabled and
 * again when it is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;
using UnityEngine.UI;

public class TabBarMenuHandler : MonoBehaviour
{
	#region Private members

	[SerializeField] bool disableSelected = true;
	[SerializeField] List<TabBarObject> selectionList = new List<TabBarObject>();
	[SerializeField] bool alwaysRaiseEvent;

	[Header( "Effects" ), SerializeField] List<TSEffectsGroup> effectsOnEnable = new List<TSEffectsGroup>();
	[SerializeField] List<TSEffectsGroup> effectsOnDisable = new List<TSEffectsGroup>();

	/// <summary>
	/// -1 means nothing has been selected yet, so the first Select call always goes through.
	/// </summary>
	private int currentSelectedIndex = -1;

	#endregion

	#region	Events Handling

	public delegate void OnTabBarSelectionEvent( int index );

	public event OnTabBarSelectionEvent onTabBarSelectionChanged;

	#endregion

	#region Lifecycle

	void OnEnable()
	{
		// Wait until next frame for layout to updated
		StartCoroutine( ShowEnableEffectsAfterFrameDelay() );
	}

	void OnDisable()
	{
		ShowDisableEffects();
	}

	IEnumerator ShowEnableEffectsAfterFrameDelay()
	{
		// Waits one frame so the layout has updated before the effects play.
		yield return null;

		for( int i = 0; i < effectsOnEnable.Count; i++ )
		{
			effectsOnEnable[i].Play( true );
		}
	}

	void ShowDisableEffects()
	{
		for( int i = 0; i < effectsOnDisable.Count; i++ )
		{
			effectsOnDisable[i].Play( true );
		}
	}

	#endregion

	#region Public methods

	[System.Serializable]
	public class TabBarObject
	{
		public GameObject selectedImage;
	}

	/// <summary>
	/// Selecting the current index again is ignored unless alwaysRaiseEvent is set. With
	/// disableSelected on, the chosen tab's selectedImage is turned off and every other one is
	/// turned on; an index outside the list leaves all of them on.
	/// </summary>
	public void Select( int index )
	{
		if( currentSelectedIndex == index && !alwaysRaiseEvent )
		{
			return;
		}

		currentSelectedIndex = index;

		if( disableSelected )
		{
			for( int i = 0; i < selectionList.Count; i++ )
			{
				selectionList[i].selectedImage.SetActive( i != index );
			}
		}

		if( onTabBarSelectionChanged != null )
			onTabBarSelectionChanged( index );
	}

	#endregion
}
