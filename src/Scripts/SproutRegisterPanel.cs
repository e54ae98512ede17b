using UnityEngine;
using UnityEngine.UI;

public class SproutRegisterPanel : MonoBehaviour 
{
	public InputField usernameInputField;
	public InputField passwordInputField;
	public InputField passwordConfirmInputField;
	public InputField emailInputField;
	public Button registerButton;

	private string username;
	private string password;
	private string passwordConfirm;
	private string email;
	private SproutManager sprout;

	// These are constants that can be tweaked that allow for customization of the registration form.
	public int minUsernameLength = 1;
	public int minPasswordLength = 6;

	// Use this for initialization
	void Start () 
	{
		sprout = FindObjectOfType<SproutManager>();
		usernameInputField.onEndEdit.AddListener(SetUsername);
		passwordInputField.onEndEdit.AddListener(SetPassword);
		passwordConfirmInputField.onEndEdit.AddListener(SetPasswordConfirm);
		emailInputField.onEndEdit.AddListener(SetEmail);
		registerButton.onClick.AddListener(Register);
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

	public void SetPasswordConfirm(string _passwordConfirm)
	{
		passwordConfirm = _passwordConfirm;
	}

	public void SetEmail(string _email)
	{
		email = _email;
	}

	// This method checks the form for any missing or incorrectly formatted values.
	// If there are no incorrectly formatted values, the method returns TRUE.  Otherwise,
	// it shows a blocking popup and returns FALSE.
	public bool ValidateInput()
	{
		// Checks username length.
		if((username == null ? 0 : username.Length) < minUsernameLength)
		{
			UserNotifications.AddAndShowNewBasicNotification("Registration Error", "Your username must be at least " + minUsernameLength + " characters.", string.Empty, true);
			return false;
		}
		// Checks password length.
		if((password == null ? 0 : password.Length) < minPasswordLength)
		{
			UserNotifications.AddAndShowNewBasicNotification("Registration Error", "Your password must be at least " + minPasswordLength + " characters.", string.Empty, true);
			return false;
		}
		// Checks that passwords match.
		if(password != passwordConfirm)
		{
			UserNotifications.AddAndShowNewBasicNotification("Registration Error", "Your passwords did not match.", string.Empty, true);
			return false;
		}
		// Checks that email was entered.
		if(string.IsNullOrEmpty(email))
		{
			UserNotifications.AddAndShowNewBasicNotification("Registration Error", "Please enter an email address.", string.Empty, true);
			return false;
		}
		return true;
	}

	public void Register()
	{
		if(ValidateInput())
		{
			sprout.Register(username, password, email);
		}
	}
}
