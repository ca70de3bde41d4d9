/*
 * Starts a named sound effect or music track when the object is enabled and stops it when
 * disabled, according to the serialized Style.
 */
using UnityEngine;

public class PlayAudio : MonoBehaviour 
{
	[SerializeField]
	private PlayStyle Style;

	[SerializeField]
	private string AudioString;

	void OnEnable()
	{
		switch (Style)
		{
		case PlayStyle.Effect:
				AudioController.Play(AudioString);
			break;

		case PlayStyle.Music:
			AudioController.PlayMusic (AudioString);
			break;

		default:
			break;
		}
	}

	void OnDisable()
	{

		// Stopping is skipped when no AudioController instance exists.
		if (AudioController.Instance == null)
		{
			return;
		}

		switch (Style)
		{
		case PlayStyle.Effect:
			AudioController.Stop(AudioString);
			break;

		case PlayStyle.Music:
			// Music is stopped without a name, so whatever music is playing stops.
			AudioController.StopMusic ();
			break;

		default:
			break;
		}
	}

	private enum PlayStyle
	{
		Effect,
		Music
	}
}
