// One message of a SproutThread; the player's own messages have the author "me".
public class SproutDirectMessage
{
	public bool read;
	/// <summary>
	/// The date is kept as text, and nothing here parses it.
	/// </summary>
	public string date;
	public string author;
	public string message;
}
