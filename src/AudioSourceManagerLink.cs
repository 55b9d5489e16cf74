/*
 * Keeps one AudioSource playing or stopped to match AudioManager's mute flag for its category,
 * music or sound effects, and re-checks on every MuteUpdate event raised while this component is
 * enabled.
 */
using UnityEngine;
using CalvonexGraphics;

public class AudioSourceManagerLink : MonoBehaviour
{
	public enum AudioType
	{
		Music,
		SFX
	}

	public AudioType myType;
	public AudioSource audioSource;

	void OnEnable()
	{
		if(audioSource == null)
		{
			audioSource = this.GetComponentInChildren<AudioSource>(true);
		}

		AudioManager.MuteUpdate += OnMuteUpdate;
		// Applies the current mute state right away instead of waiting for the next MuteUpdate.
		OnMuteUpdate();
	}

	void OnDisable()
	{
		AudioManager.MuteUpdate -= OnMuteUpdate;
	}

	void OnMuteUpdate()
	{
		SetPlayState( (myType == AudioType.Music && !AudioManager.MuteMusic) || (myType == AudioType.SFX && !AudioManager.MuteSFX) );
	}

	void SetPlayState(bool isPlaying)
	{
		if(audioSource != null)
		{
			if(isPlaying && !audioSource.isPlaying)
			{
				audioSource.Play();
			}
			else if(!isPlaying && audioSource.isPlaying)
			{
				audioSource.Stop();
			}
		}
	}
}
