/// <summary>
/// Gets login and registration results; a failed registration includes a reason.
/// </summary>
public interface ISproutLoginHandler
{
	void OnLoginSuccess();
	void OnLoginFailure();
	void OnRegisterSuccess();
	void OnRegisterFailure(string _reason);
}
