/// <summary>
/// Request states; SproutManager treats every state except NEW and SENT as done.
/// </summary>
public enum SproutServerRequestStatus
{
	NEW,
	SENT,
	FINISHED,
	FAILED,
	NO_CONNECTION,
	BAD_URL,
	CANCELLED
}
