/// <summary>
/// Gets the caller's handle back once its answer and status are set.
/// </summary>
public interface SproutServerResponseHandler
{
	void OnRequestFinished(SproutServerRequest _request);
}
