/*
 * Sets game audio volumes. Two music sources crossfade depending on whether any disaster is
 * active, and every other AudioSource found at start is scaled as an effect. Initialize records
 * each source's starting volume once. SetEffectsValue and SetMusicValue scale from those baselines
 * and store the player's levels in SecurePlayerPrefs. Update polls the DisasterManager each frame
 * and fades between the two music tracks over backgroundCrossfadeDuration.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour 
{
	public AudioSource backgroundMusic;
	public AudioSource urgentBackgroundMusic;
	public float backgroundCrossfadeDuration;

	private AudioSource[] effects;
	private DisasterManager disasterManager;

	private float backgroundStartVolume;
	private float[] effectStartVolumes;
	private float musicVolumeMod;
	private float elapsedCrossfadeTime;
	private bool isInitialized;
	private bool isDisasterActive;
	private bool isFadingInUrgent;
	private bool isFadingInNormal;
	private float normalXFadeStartVolume;
	private float urgentXFadeStartVolume;

	private void Start () 
	{
		Initialize();
	}

	private void Initialize () 
	{
		if (!isInitialized) 
		{
			disasterManager = FindObjectOfType<DisasterManager>();
			var effectSources = FindObjectsOfType<AudioSource>();
			// The arrays are two shorter than all sources found, so both music sources must be
			// among the found sources, or the loop overruns them.
			effects = new AudioSource[effectSources.Length - 2];
			effectStartVolumes = new float[effectSources.Length - 2];
			var j = 0;
			for (int i = 0; i < effectSources.Length; i++) 
			{
				if (effectSources[i] != backgroundMusic && effectSources[i] != urgentBackgroundMusic) 
				{
					effects[j] = effectSources[i];
					effectStartVolumes[j++] = effectSources[i].volume;
				}
			}
			backgroundStartVolume = backgroundMusic.volume;
			// Urgent music starts silent, and normal music keeps its own starting volume.
			urgentBackgroundMusic.volume = 0f;
			musicVolumeMod = 1f;
			// On the first run the defaults of 1 are stored and the volumes stay as they are.
			// Later runs apply the stored levels.
			if (!SecurePlayerPrefs.HasKey("music_value")) 
			{
				SecurePlayerPrefs.SetFloat("music_value", 1f);
				SecurePlayerPrefs.SetFloat("effects_value", 1f);
				SecurePlayerPrefs.Save();
			}
			else
			{
				SetEffectsValue(SecurePlayerPrefs.GetFloat("effects_value"), true);
				SetMusicValue(SecurePlayerPrefs.GetFloat("music_value"), true);
			}
			isInitialized = true;
		}
	}

	private void Update () 
	{
		var disasterActivity = disasterManager.GetActiveDisasterCount();
		if (disasterActivity > 0 && !isDisasterActive) 
		{
			isDisasterActive = true;
			isFadingInUrgent = true;
			isFadingInNormal = false;
			elapsedCrossfadeTime = 0f;
			// The fade starts from the current volumes, so a crossfade that reverses partway
			// continues smoothly.
			normalXFadeStartVolume = backgroundMusic.volume;
			urgentXFadeStartVolume = urgentBackgroundMusic.volume;
		}
		else if (disasterActivity <= 0 && isDisasterActive) 
		{
			isDisasterActive = false;
			isFadingInNormal = true;
			isFadingInUrgent = false;
			elapsedCrossfadeTime = 0f;
			normalXFadeStartVolume = backgroundMusic.volume;
			urgentXFadeStartVolume = urgentBackgroundMusic.volume;
		}
		if (isFadingInNormal || isFadingInUrgent) 
		{
			elapsedCrossfadeTime += Time.deltaTime;
			// With a duration of 2 and 0.5 seconds elapsed, progress is 0.25. It is clamped at 1
			// so the volume never overshoots its target.
			var fadeProgress = Mathf.Min(1f, elapsedCrossfadeTime / backgroundCrossfadeDuration);
			backgroundMusic.volume = Mathf.Lerp(normalXFadeStartVolume, isFadingInNormal ? backgroundStartVolume * musicVolumeMod : 0f, fadeProgress);
			urgentBackgroundMusic.volume = Mathf.Lerp(urgentXFadeStartVolume, isFadingInUrgent ? backgroundStartVolume * musicVolumeMod : 0f, fadeProgress);
			if (fadeProgress >= 1f) 
			{
				isFadingInUrgent = isFadingInNormal = false;
			}
		}
	}

	public void SetEffectsValue (float _value, bool _save = true) 
	{
		for (int i = 0; i < effects.Length; i++) 
		{
			effects[i].volume = _value * effectStartVolumes[i];
		}
		if (_save) 
		{
			SaveEffectsValue(_value);
		}
	}

	public void SetMusicValue (float _value, bool _save = true) 
	{
		// At a level of 0 both volumes are 0, and dividing cannot recover them. In that case the
		// volumes are rebuilt from the base volume and the current disaster state.
		if (musicVolumeMod == 0) 
		{
			backgroundMusic.volume = disasterManager.GetActiveDisasterCount() > 0 ? 0f : backgroundStartVolume * _value;
			urgentBackgroundMusic.volume = disasterManager.GetActiveDisasterCount() > 0 ? backgroundStartVolume * _value : 0f;
		}
		else
		{
			// This removes the old level and applies the new one. For example, 0.4 at level 0.5
			// gives a base of 0.8, which becomes 0.8 at level 1.
			backgroundMusic.volume = (backgroundMusic.volume / musicVolumeMod) * _value;
			urgentBackgroundMusic.volume = (urgentBackgroundMusic.volume / musicVolumeMod) * _value;
		}
		musicVolumeMod = _value; 
		if (_save)
		{
			SaveMusicValue(_value);
		}
	}

	/// <summary>
	/// Returns 1 when no level has been stored yet.
	/// </summary>
	public static float GetEffectsValue () 
	{
		if (SecurePlayerPrefs.HasKey("effects_value")) 
		{
			return SecurePlayerPrefs.GetFloat("effects_value");
		}
		return 1f;
	}

	public static void SaveEffectsValue (float _value) 
	{
		SecurePlayerPrefs.SetFloat("effects_value", _value);
		SecurePlayerPrefs.Save();
	}

	public static float GetMusicValue () 
	{
		if (SecurePlayerPrefs.HasKey("music_value")) 
		{
			return SecurePlayerPrefs.GetFloat("music_value");
		}
		return 1f;
	}

	public static void SaveMusicValue (float _value) 
	{
		SecurePlayerPrefs.SetFloat("music_value", _value);
		SecurePlayerPrefs.Save();
	}
}
