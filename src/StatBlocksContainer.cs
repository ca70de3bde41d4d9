/*
 * Draws one stat row: a name, a twenty-step bar split into missing, enough and extra segments
 * against a recommended value, the gold price of the next upgrade, and owned, max, upgrade and
 * free icons. UpdateBlocks sets the static parts at once and then starts a coroutine that grows
 * the bar step by step. A new call stops any running animation, so two animations never write the
 * bars at the same time. UpdateAdAvailability refreshes only the icons.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class StatBlocksContainer : MonoBehaviour
{
	#region Private members

	[SerializeField] private Text textStatName;
	[SerializeField] private Text textExtraValue;
	[SerializeField] private Text textEnoughValue;
	[SerializeField] private Text textMissingValue;
	[SerializeField] private Image enoughStat;
	[SerializeField] private Image extraStat;
	[SerializeField] private Image missingStat;
	[SerializeField] private GameObject objectRecommendedAlert;
	[SerializeField] private Text textUpgradePrice;
	[SerializeField] private GameObject objectUpgradeNotOwned;
	[SerializeField] private GameObject objectUpgradeOwned;
	[SerializeField] private GameObject objectUpgradeMax;
	[SerializeField] private GameObject objectUpgradeNotMax;
	[SerializeField] private GameObject objectUpgradeFree;
	
	/// <summary>
	/// Handle of the running bar animation, kept so the next UpdateBlocks call can stop it.
	/// </summary>
	private Coroutine coroutine;

	#endregion

	#region Public methods

	/// <summary>
	/// Skipped entirely on an inactive object, where Unity cannot start a coroutine. The three bar
	/// images must be assigned; the texts and icon objects are optional.
	/// </summary>
	public void UpdateBlocks( string statName, int statSelected, int statRecommended, bool playerOwned = false, bool showAsFree = false )
	{
		// Only update if block was used
		if (gameObject.activeInHierarchy)
		{
			// Update text
			if ( textStatName != null )
				textStatName.text = statName;

			// Reset bars
			enoughStat.fillAmount = 0;
			extraStat.fillAmount = 0;
			missingStat.fillAmount = 0;

			if ( textEnoughValue != null )
				textEnoughValue.text = 0.ToString();
			
			if ( textExtraValue != null )
				textExtraValue.text = 0.ToString();
			
			if ( textMissingValue != null )
				textMissingValue.text = 0.ToString();

			// Set warning alert to hidden
			if ( objectRecommendedAlert != null )
				objectRecommendedAlert.SetActive( false );

			// Get the cost for the next level
			if ( textUpgradePrice != null )
			{
				// The lookup uses statSelected + 1, the level the upgrade would reach. A result of
				// int.MaxValue is displayed as 0.
				int costToUpgrade = GameController.DataSheet.StatUpgrades.GetGoldCostForUpgrade( statSelected + 1 );
				if ( costToUpgrade == int.MaxValue )
					costToUpgrade = 0;

				textUpgradePrice.text = costToUpgrade.ToString();
			}

			// Set visibility of not owned icon
			if ( objectUpgradeNotOwned != null )
				objectUpgradeNotOwned.SetActive( !playerOwned );

			// Set visibility of owned icon
			if ( objectUpgradeOwned != null )
				objectUpgradeOwned.SetActive( playerOwned );
			
			// Set visibility of max level icon
			if ( objectUpgradeMax != null )
				objectUpgradeMax.SetActive( !showAsFree && ( statSelected >= 20 ) );

			// Set visibility of upgrade icon
			if ( objectUpgradeNotMax != null )
				objectUpgradeNotMax.SetActive( !showAsFree && ( statSelected < 20 ) );
			
			// Set visibility of free icon
			if ( objectUpgradeFree != null )
				objectUpgradeFree.SetActive( showAsFree );

			// Cancel last update
			if( coroutine != null )
			{
				StopCoroutine( coroutine );
			}

			// Start new update
			coroutine = StartCoroutine( UpdateBlocksRoutine( statSelected, statRecommended ) );
		}
	}
	
	/// <summary>
	/// After a short pause, the routine walks up to twenty steps and adds 0.05 of fill per step, so
	/// twenty steps reach 1.0. Example: with 5 selected and 8 recommended, steps 0 to 4 are enough
	/// (fill 0.25) and steps 5 to 7 are missing (fill 0.4). Step 8 matches no category and ends the
	/// loop, leaving "8" shown and the alert on.
	/// </summary>
	private IEnumerator UpdateBlocksRoutine( int statSelected, int statRecommended )
	{
		yield return CoroutineUtil.WaitForSecondsRealtime( 0.1f );
		
		var isMissingVisible = false;
		var currentFillAmount = 0f;
		
		// Update bars depending on the stat rules
		for ( int barIndex = 0; barIndex < 20; barIndex++ )
		{
			bool enoughVisible = false;
			bool missingVisible = false;
			bool extraVisible = false;

			int val = statSelected - barIndex;
			if ( val <= 0 ) // Not Enough
			{
				if ( barIndex < statRecommended )
				{
					missingVisible = true;
				}
			}
			else if ( barIndex >= statRecommended ) // Too Much
			{
				extraVisible = true;
			}
			else // Enough
			{
				enoughVisible = true;
			}

			if ( !enoughVisible && !missingVisible && !extraVisible )
				break;
			
			// The fill keeps counting across categories, so each image's fill is the whole bar
			// length reached so far, not just its own steps.
			currentFillAmount += 0.05f;

			if ( enoughVisible )
			{
				SetTextValue( (barIndex + 1).ToString(), true, false, false );
				enoughStat.fillAmount = currentFillAmount;
			}
			else if ( extraVisible )
			{
				SetTextValue( ( barIndex + 1 ).ToString(), false, true, false );
				extraStat.fillAmount = currentFillAmount;
			}
			else if ( missingVisible )
			{
				SetTextValue( ( barIndex + 1 ).ToString(), false, false, true );
				missingStat.fillAmount = currentFillAmount;
				isMissingVisible = true;
			}

			yield return CoroutineUtil.WaitForSecondsRealtime( 0.025f );
		}

		// Enable alert
		if ( objectRecommendedAlert != null )
			objectRecommendedAlert.SetActive( isMissingVisible );
	}

	/// <summary>
	/// Unlike UpdateBlocks, the free icon here follows video availability, and the max and upgrade
	/// icons hide whenever video is available.
	/// </summary>
	public void UpdateAdAvailability( int statSelected, bool playerOwned, bool isVideoAvailable )
	{
		if (objectUpgradeNotOwned != null)
		{
			objectUpgradeNotOwned.SetActive(!playerOwned);
		}

		if (objectUpgradeOwned != null)
		{
			objectUpgradeOwned.SetActive(playerOwned);
		}

		if (objectUpgradeMax != null)
		{
			objectUpgradeMax.SetActive(!isVideoAvailable && (statSelected >= 20));
		}

		if (objectUpgradeNotMax != null)
		{
			objectUpgradeNotMax.SetActive(!isVideoAvailable && (statSelected < 20));
		}
		
		if ( objectUpgradeFree != null )
		{
			objectUpgradeFree.SetActive( isVideoAvailable );
		}
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Shows only the label for the step's category and writes the step number into it. Nothing
	/// happens unless all three labels are assigned.
	/// </summary>
	private void SetTextValue( string val, bool enough, bool extra, bool missing )
	{
		if( textEnoughValue == null || textExtraValue == null || textMissingValue == null )
		{
			return;
		}

		// Enabled
		textEnoughValue.gameObject.SetActive( enough );
		textExtraValue.gameObject.SetActive( extra );
		textMissingValue.gameObject.SetActive( missing );

		// Set current enabled value to fit the gold color
		if( enough )
			textEnoughValue.text = val;
		else if( extra )
			textExtraValue.text = val;
		else if( missing )
			textMissingValue.text = val;
	}

	#endregion
}
