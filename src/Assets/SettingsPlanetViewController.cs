/*
 * Runs the same settings overlay for a scene where sliders are filled from static getters and
 * changes go through static save methods. Because of this, Start looks up only UIController and
 * LanguageManager and needs no player or audio manager instance. Opening the overlay also logs a
 * "Settings" screen view when an analytics instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPlanetViewController : MonoBehaviour {

	public Slider sensitivitySlider, effectsSlider, musicSlider;
	public Image frenchButton, englishButton;
	
	public Color activeLanguageColour, idleLanguageColour;
	
	UIController uiController;
	LanguageManager languageManager;
	
	// Use this for initialization
	void Start () {
		uiController = FindObjectOfType<UIController>();
		languageManager = FindObjectOfType<LanguageManager>();
		
		// Each slider forwards its new value to one save handler below as soon as it changes.
		sensitivitySlider.onValueChanged.AddListener(OnSensitivityValueChanged);
		effectsSlider.onValueChanged.AddListener(OnEffectsValueChanged);
		musicSlider.onValueChanged.AddListener(OnMusicValueChanged);
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void ShowSettings(){

		// The null check lets the overlay open in scenes without an analytics instance.
		if(GoogleAnalyticsV4.instance != null) GoogleAnalyticsV4.instance.LogScreen("Settings");

		// Setting Slider.value raises onValueChanged when it differs, so these assignments also
		// call the save handlers with the values just read.
		sensitivitySlider.value = PlayerController.GetMoveSensitivity();
		effectsSlider.value = AudioManager.GetEffectsValue();
		musicSlider.value = AudioManager.GetMusicValue();
		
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
		// Uses the reference cached in Start, with no fallback lookup.
		uiController.HideOverlay("Settings");
	}
	
	public void OnSensitivityValueChanged(float _value){
		// Static save calls need no PlayerController or AudioManager instance in this scene.
		PlayerController.SaveMoveSensitivity(_value);
	}
	
	public void OnEffectsValueChanged(float _value){
		AudioManager.SaveEffectsValue(_value);
	}
	
	public void OnMusicValueChanged(float _value){
		AudioManager.SaveMusicValue(_value);
	}
	
	public void ToEnglish(){
		// Button tints are updated here directly, because ShowSettings only tints them when the
		// overlay opens.
		languageManager.SetLanguage(LanguageManager.ActiveLanguage.LANGUAGE_ENGLISH, false);
		englishButton.color = activeLanguageColour;
		frenchButton.color = idleLanguageColour;
	}
	
	public void ToFrench(){
		languageManager.SetLanguage(LanguageManager.ActiveLanguage.LANGUAGE_FRENCH, false);
		englishButton.color = idleLanguageColour;
		frenchButton.color = activeLanguageColour;
	}
}
