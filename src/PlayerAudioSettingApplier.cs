/*
 * Pushes the player's music and SFX volume settings into two AudioMixers as decibel values, and
 * routes TSGUI audio requests to AudioController. Volumes are applied once PlayerData becomes
 * available and again on each UpdateAudioVolume call, which needs the Instance set in Awake.
 */
using UnityEngine;
using UnityEngine.Audio;
using TSGUI;
using System.Collections;

public class PlayerAudioSettingApplier : SingleSceneSingleton<PlayerAudioSettingApplier>
{
	[SerializeField] private AudioMixer musicAudioMixer;
	[SerializeField] private AudioMixer sfxAudioMixer;

	public PlayerData PlayerData { get { return GameController.PlayerData; } }

	private const string audio_exposed_music = "Music-Volume";
	private const string audio_exposed_sfx = "SFX-Volume";

	protected override void Awake()
	{
		TSGUI.TSPlayableAudioObject.onPlayAudio = OnTSGUIPlayAudio;

		SetInstance(this);
	}

	protected override void OnDestroy()
	{
        // Clears the static hook so TSGUI no longer calls into this destroyed instance.
        TSGUI.TSPlayableAudioObject.onPlayAudio = null;

        base.OnDestroy();
	}

	private void OnTSGUIPlayAudio(string audioClipName)
	{
		bool surpressPlayingClip = false;	// means we don't want to play the audio clip with the normal audio controller

		// The flag is always true here, so the button-over clip is never played while every other
		// clip is.
		surpressPlayingClip = true;

		if (surpressPlayingClip && audioClipName == "sfx_gui_buttonover")
		{
			return;
		}

		AudioController.Play(audioClipName);
	}

	private IEnumerator Start()
    {
        while (PlayerData == null)
        {
            yield return null;
        }

        UpdateAudioVolume();
    }

	public static void UpdateAudioVolume()
	{
		Instance.UpdateAudioVolumeInternal();
	}

	private void UpdateAudioVolumeInternal()
	{
		musicAudioMixer.SetFloat(audio_exposed_music, LinearToDb((float)PlayerData.musicVolume));
		sfxAudioMixer.SetFloat(audio_exposed_sfx, LinearToDb((float)PlayerData.sfxVolume));
	}

	private static float LinearToDb (float linearVal)
	{
		// Zero maps to -80 dB because Log10(0) is negative infinity. Otherwise 1 gives 0 dB and
		// 0.5 gives about -6.02 dB.
		if(linearVal == 0f)
		{
			return -80f;
		}

		return Mathf.Log10 (linearVal) * 20f;
	}

	private static float DbToLinear(float dBVal)
	{
		return Mathf.Pow(10f, dBVal / 20f);
	}
}
