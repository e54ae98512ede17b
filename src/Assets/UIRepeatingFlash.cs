/*
 * Fades an Image's colour, or a Text's if there is no Image, back and forth between its starting
 * colour and flashColour while running. Each fade lasts one period; StopRunning snaps the colour
 * back to the start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRepeatingFlash : MonoBehaviour {

	public float flashesPerSecond = 3;
	public Color flashColour;
	
	public bool runOnStart;

	private Color startColour;
	private Graphic myImage;
	private Text myText;

	private float elapsedTime;
	private float period;
	private bool isDefaultColour;
	private bool isRunning;

	// Use this for initialization
	void Start () {
		// Image is tried first, with Text as the fallback. Both are Graphic, so the colour code
		// below handles either one.
		myImage = GetComponent<Image> ();
		if (myImage == null) {
			myImage = GetComponent<Text>();
		}
		startColour = myImage.color;

		// With 3 flashes per second the period is about 0.333 s per fade, so a full there-and-back
		// cycle takes about 0.667 s.
		period = 1 / flashesPerSecond;
		isDefaultColour = true;

		if (runOnStart) {
			StartRunning ();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(isRunning){
			elapsedTime += Time.deltaTime;
			// On the frame that reaches the period, the colour is left as it is, the direction
			// flips and any overshoot past the period is dropped.
			if(elapsedTime >= period){
				elapsedTime = 0;
				isDefaultColour = !isDefaultColour;
			} else {
				float m = elapsedTime/period;
				myImage.color = isDefaultColour ? Color.Lerp (startColour, flashColour, m) : Color.Lerp (flashColour, startColour, m);
			}
		}

	}

	public void StartRunning (){
		isRunning = true;
	}

	public void StopRunning (){
		// elapsedTime and direction are kept, so StartRunning resumes mid-fade.
		isRunning = false;
		myImage.color = startColour;
	}
}
