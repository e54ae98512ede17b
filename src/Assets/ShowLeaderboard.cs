using UnityEngine;

public class ShowLeaderboard : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void DisplayLeaderboard(){
		 FindObjectOfType<SocialManager>().DisplayLeaderboard();
	}

}
