using UnityEngine;

public class ShowAchievements : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void DisplayAchievements(){
		 FindObjectOfType<SocialManager>().ShowAchievements();
	}

}
