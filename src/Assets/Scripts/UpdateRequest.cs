/*
 * Carries one web request's response stream, buffer, UTF-8 decoder, gathered text, and finish and
 * timeout flags.
 */
using System.IO;
using System.Net;
using System.Text;

public class UpdateRequest
{
	public WebRequest webRequest;
	public Stream responseStream;
	public byte[] readBuffer;
	public Decoder StreamDecode = Encoding.UTF8.GetDecoder();
	public string textResponse = "";
	public bool isFinished;
	public bool timedOut;
}
