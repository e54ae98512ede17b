/*
 * Sets a SpriteRenderer's colour by name, using colourNames and colours as parallel arrays where
 * each name picks the colour at the same index. Start applies the first name unless SetColour was
 * called earlier.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteRendererColourSwap : MonoBehaviour {
	public string[] colourNames;
	public Color[] colours;
	
	private SpriteRenderer mySprite;
	private string currentColour;

	private bool hasBeenSet;

	// Use this for initialization
	void Start () {
		// hasBeenSet is true once SetColour has run, so an earlier call is not overwritten. This
		// line needs at least one entry in colourNames.
		if (!hasBeenSet) {
			SetColour (colourNames [0]);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void SetColour(string _name){
		if (mySprite == null) {
			mySprite = GetComponent<SpriteRenderer>();
			hasBeenSet = true;
		}
		// A repeated name does nothing. A name missing from colourNames leaves the colour and
		// currentColour unchanged.
		if (_name != currentColour) {
			for (int i = 0; i < colourNames.Length; i++) {
				if(colourNames[i] == _name){
					currentColour = _name;
					mySprite.color = colours[i];
					break;
				}
			}
		}
	}
}
