using UnityEngine;
using UnityEngine.UI;

public class SproutMessageListItem : MonoBehaviour {

	public Text messageLabel;
	public Text authorLabel;
	public Text dateLabel;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
