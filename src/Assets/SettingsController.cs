/*
 * Runs the in-game settings overlay. ShowSettings loads the current sensitivity and volume values
 * into the sliders, tints the two language buttons and opens the "Settings" overlay. Slider
 * changes then go to the PlayerController and AudioManager instances that Start caches, so Start
 * must run before any handler fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsController : MonoBehaviour {

	public Slider sensitivitySlider, effectsSlider, musicSlider;
	public Image frenchButton, englishButton;

	public Color activeLanguageColour, idleLanguageColour;

	PlayerController playerController;
	AudioManager audioManager;
	UIController uiController;
	LanguageManager languageManager;

	// Use this for initialization
	void Start () {
		playerController = FindObjectOfType<PlayerController>();
		audioManager = FindObjectOfType<AudioManager>();
		uiController = FindObjectOfType<UIController>();
		languageManager = FindObjectOfType<LanguageManager>();

		// Listeners are attached in code, so each slider change passes its new float to exactly
		// one of the handlers below.
		sensitivitySlider.onValueChanged.AddListener(OnSensitivityValueChanged);
		effectsSlider.onValueChanged.AddListener(OnEffectsValueChanged);
		musicSlider.onValueChanged.AddListener(OnMusicValueChanged);

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void ShowSettings(){

		// Assigning Slider.value raises onValueChanged when the value differs, so these writes
		// also pass back through the handlers with the values just read.
		sensitivitySlider.value = PlayerController.GetMoveSensitivity();
		effectsSlider.value = AudioManager.GetEffectsValue();
		musicSlider.value = AudioManager.GetMusicValue();

		// The active colour marks the current language and the idle colour the other; ToEnglish
		// and ToFrench keep the same pairing.
		if (languageManager.IsFrench()) {
			englishButton.color = idleLanguageColour;
			frenchButton.color = activeLanguageColour;
		} else {
			englishButton.color = activeLanguageColour;
			frenchButton.color = idleLanguageColour;
		}
		uiController.ShowStateAsOverlay("Settings");
	}

	public void HideSettings(){
		// The reference is looked up again when null, so the overlay can be closed even if this
		// runs before Start has cached it.
		if (uiController == null) {
			uiController = FindObjectOfType<UIController>();
		}
		uiController.HideOverlay("Settings");
	}

	public void OnSensitivityValueChanged(float _value){
		// Sensitivity is set on the live PlayerController instance, while ShowSettings reads it
		// through a static getter.
		playerController.SetMoveSensitivity(_value);
	}

	public void OnEffectsValueChanged(float _value){
		audioManager.SetEffectsValue(_value, true);
	}

	public void OnMusicValueChanged(float _value){
		audioManager.SetMusicValue(_value, true);
	}

	public void ToEnglish(){
		languageManager.SetLanguage(LanguageManager.ActiveLanguage.LANGUAGE_ENGLISH, false);
		// The tints are set here because ShowSettings only tints the buttons when the overlay
		// opens.
		englishButton.color = activeLanguageColour;
		frenchButton.color = idleLanguageColour;
	}

	public void ToFrench(){
		languageManager.SetLanguage(LanguageManager.ActiveLanguage.LANGUAGE_FRENCH, false);
		englishButton.color = idleLanguageColour;
		frenchButton.color = activeLanguageColour;
	}
}
