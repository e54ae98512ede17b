/// <summary>
/// Callbacks for entering the sky view and for entering the ground view.
/// </summary>
public interface ViewChangedHandler
{
	void OnSkyViewEntered();
	void OnGroundViewEntered();
}
