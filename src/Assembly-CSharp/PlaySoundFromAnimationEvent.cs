/*
 * Plays the audio source at an integer index passed by an animation event.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaySoundFromAnimationEvent : MonoBehaviour 
{
	public List<AudioSource> audioToPlay;

	public void PlayAudioFromAnimationEvent (int ClipIndex) 
	{
		// Indexes at or past the list's end are ignored instead of throwing.
		if (ClipIndex < audioToPlay.Count)
		{
			audioToPlay[ClipIndex].Play();
		}
	}
}
