/*
 * Caches the login fields' text as each edit ends and passes it to the scene's SproutManager when
 * the button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class SproutLoginPanel : MonoBehaviour 
{
	public InputField usernameInputField;
	public InputField passwordInputField;
	public Button loginButton;

	private SproutManager sprout;

	/// <summary>
	/// Stays null until its field finishes an edit, so Login can send null values.
	/// </summary>
	private string username;
	private string password;

	// Use this for initialization
	void Start () 
	{
		sprout = FindObjectOfType<SproutManager>();
		usernameInputField.onEndEdit.AddListener(SetUsername);
		passwordInputField.onEndEdit.AddListener(SetPassword);
		loginButton.onClick.AddListener(Login);
	}

	// Update is called once per frame
	void Update () 
	{
	
	}

	public void SetUsername(string _username)
	{
		username = _username;
	}

	public void SetPassword(string _password)
	{
		password = _password;
	}

	public void Login()
	{
		// Sends the last cached values, not the fields' current text.
		sprout.Login(username, password);
	}
}
