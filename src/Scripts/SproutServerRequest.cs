using System.IO;
using System.Net;
using System.Text;

// The state of one request to a Sprout server while it is in flight.
public class SproutServerRequest
{
	public int id;
	public byte[] data;
	public SproutServerType destinationServer;
	public SproutServerResponseHandler responseHandler;
	public SproutServerRequestStatus status = SproutServerRequestStatus.NEW;

	public HttpWebRequest webRequest;
	public HttpWebResponse webResponse;
	public Stream responseStream;
	public byte[] readBuffer;
	public Decoder StreamDecode = Encoding.UTF8.GetDecoder();
	public string textResponse;
}
