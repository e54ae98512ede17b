// A conversation with the admins, as the message server lists it.
public class SproutThread
{
	public int threadID;
	public string subject;
	public SproutDirectMessage[] messages;
}
