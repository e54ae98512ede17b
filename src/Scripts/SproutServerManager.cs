using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Net;
using System.IO;

/// <summary>
/// Talks to the message, stats and user servers named in the active ServerProfile. At Start it
/// exchanges AES keys over RSA and then tests each server, all with blocking requests on the main
/// thread.
/// </summary>
[System.Serializable]
public class SproutServerManager : MonoBehaviour 
{
	/// <summary>
	/// Shared by every manager; CreateServerRequest hands out ids from 0 upward.
	/// </summary>
	private static int requestCount = 0;
	public int connectionTestTimeoutMS;
	public int activeProfile;
	[SerializeField]
	public ServerProfile[] serverProfiles;

	private List<SproutServerRequest> requests;
	private int appVersionCode;
	private CookieContainer cookies;

	private PHP_Encryption.RSAtoPHPCryptography rsa;
	/// <summary>
	/// aes and encryptionEnabled are static so the static async callbacks can decrypt. Every
	/// manager instance shares them, and a new key exchange turns encryption off for all of them.
	/// </summary>
	private static PHP_Encryption.AEStoPHPCryptography aes;
	private static bool encryptionEnabled;

	private List<SproutServerStatusListener> statusListeners;

	// Use this for initialization
	void Start () 
	{
		// If the request stack is null, we make sure to set it to a new stack
		if(requests == null)
		{
			requests = new List<SproutServerRequest>();
		}
		// If the status listeners are null, we make sure to start a new list
		if(statusListeners == null)
		{
			statusListeners = new List<SproutServerStatusListener>();
		}
		// Each dotted part is weighted and the results are summed: the last part by 1, and part i
		// of n by 10^(n-i+1). "1.2.3" gives 1*10000 + 2*1000 + 3 = 12003. Parts that are not
		// numbers add 0.
		string[] shortenedVersionNumber = CurrentBundleVersion.version.Split('.');
		for(int i = 0; i < shortenedVersionNumber.Length; i++)
		{
			int subVersion = 0;
			int multiplier = (i == shortenedVersionNumber.Length - 1 ? 1 : (int) Mathf.Pow(10f, (float) (2 + shortenedVersionNumber.Length - i - 1)));
			if(int.TryParse(shortenedVersionNumber[i], out subVersion))
			{
				appVersionCode += (subVersion) * multiplier;
			}
		}

		cookies = new CookieContainer();


		// Runs last because it sends requests that need the cookie container and dispatches to
		// statusListeners, so both must already exist.
		EstablishSecureConnection();
	}

	// Update is called once per frame
	void Update () 
	{
	
	}

	// This method creates a new WWWForm with the encryption field added if encryption has been enabled.
	public void InitializeForm(ref WWWForm _form)
	{
		_form = new WWWForm();
		if(encryptionEnabled)
		{
			// This goes through AddField, so once encryption is on, the "1" itself is sent
			// AES-encrypted.
			this.AddField(ref _form, "secured", "1");
		}
	}

	public void AddAppNameField(ref WWWForm _form)
	{
		_form.AddField("app_name", (encryptionEnabled ? aes.Encrypt(serverProfiles[activeProfile].appName) : serverProfiles[activeProfile].appName));
	}

	public void AddAppVersion(ref WWWForm _form)
	{
		_form.AddField("app_version", (encryptionEnabled ? aes.Encrypt(""+appVersionCode) : ""+appVersionCode));
	}

	public void AddCommand(ref WWWForm _form, string _command)
	{
		_form.AddField("command", (encryptionEnabled ? aes.Encrypt(_command) : _command));
	}

	public void AddDeviceID(ref WWWForm _form) 
	{
		_form.AddField("device_id", (encryptionEnabled ? aes.Encrypt(SystemInfo.deviceUniqueIdentifier) : SystemInfo.deviceUniqueIdentifier));
	}

	public void AddDeviceModel(ref WWWForm _form)
	{
		_form.AddField("device_model", (encryptionEnabled ? aes.Encrypt(SystemInfo.deviceModel) : SystemInfo.deviceModel));
	}

	public void AddDeviceOS(ref WWWForm _form)
	{
		_form.AddField("os", (encryptionEnabled ? aes.Encrypt(SystemInfo.operatingSystem) : SystemInfo.operatingSystem));
	}

	/// <summary>
	/// With encryption on, every value passed through here is AES-encrypted; field names are sent
	/// as given.
	/// </summary>
	public void AddField(ref WWWForm _form, string _fieldName, string _fieldData)
	{
		_form.AddField(_fieldName, (encryptionEnabled ? aes.Encrypt(_fieldData) : _fieldData));
	}

	public static SproutServerRequest CreateServerRequest(byte[] _data, SproutServerType _serverTarget, SproutServerResponseHandler _responseHandler = null)
	{
		return new SproutServerRequest{data = _data, destinationServer = _serverTarget, responseHandler = _responseHandler, id = (requestCount++)};
	}

	/// <summary>
	/// Blocks the calling thread until the reply is read or the request times out. Does nothing
	/// unless the request is NEW. The handler is called only on success; on failure, callers must
	/// read status, and textResponse then holds the exception message.
	/// </summary>
	public void SendSynchronousRequest(SproutServerRequest _request)
	{
		if(_request.status == SproutServerRequestStatus.NEW)
		{
			try
			{
				_request.webRequest = (HttpWebRequest) HttpWebRequest.Create(this.GetURL(_request.destinationServer));
				_request.webRequest.Method = "POST";
				_request.webRequest.ContentType = "application/x-www-form-urlencoded";
				_request.webRequest.ContentLength = _request.data.Length;
				// Timeout covers GetRequestStream and GetResponse; the stream timeouts below cover
				// the body write.
				_request.webRequest.Timeout = connectionTestTimeoutMS;
				_request.webRequest.CookieContainer = cookies;

				Stream requestStream = _request.webRequest.GetRequestStream();
				if(requestStream.CanTimeout) requestStream.ReadTimeout = connectionTestTimeoutMS;
				if(requestStream.CanTimeout) requestStream.WriteTimeout = connectionTestTimeoutMS;
				requestStream.Write(_request.data, 0, _request.data.Length);
				requestStream.Close();

				_request.webRequest.CookieContainer = cookies;
				_request.webResponse = (HttpWebResponse) _request.webRequest.GetResponse();
				// A failure after this point, while reading or decrypting, still ends as FAILED.
				_request.status = SproutServerRequestStatus.SENT;

				requestStream = _request.webResponse.GetResponseStream();
				StreamReader responseReader = new StreamReader(requestStream);
				_request.textResponse = responseReader.ReadToEnd();

				responseReader.Close();
				requestStream.Close();
				_request.webResponse.Close();

				// Empty replies are passed on without decrypting.
				if(encryptionEnabled && _request.textResponse != null && _request.textResponse.Length > 0)
				{
					_request.textResponse = aes.Decrypt(_request.textResponse);
				}
				_request.status = SproutServerRequestStatus.FINISHED;
				if(_request.responseHandler != null)
				{
					_request.responseHandler.OnRequestFinished(_request);
				}
			}
			catch(System.UriFormatException error)
			{
				_request.status = SproutServerRequestStatus.BAD_URL;
				_request.textResponse = error.Message;
			}
			catch(System.Net.Sockets.SocketException error)
			{
				_request.status = SproutServerRequestStatus.NO_CONNECTION;
				_request.textResponse = error.Message;
			}
			catch(System.Exception error)
			{
				// What a finished request's handler throws is the handler's own, and the request stays finished
				if(_request.status == SproutServerRequestStatus.FINISHED)
				{
					throw;
				}
				_request.status = SproutServerRequestStatus.FAILED;
				_request.textResponse = error.Message;
				// GetResponse throws WebException for HTTP error statuses, so its Response is
				// closed here to release the connection.
				if(error is WebException && ((WebException) error).Response != null)
				{
					((WebException) error).Response.Close();
				}
			}
			finally
			{
				if(_request.webResponse != null)
				{
					_request.webResponse.Close();
				}
			}
		}
	}

	/// <summary>
	/// Writes the body synchronously and waits for the response only on a callback. Failures raised
	/// in this method set the status without calling the handler.
	/// </summary>
	public void SendAsyncRequest(SproutServerRequest _request)
	{
		if(_request.status == SproutServerRequestStatus.NEW)
		{
			try
			{
				_request.webRequest = (HttpWebRequest) HttpWebRequest.Create(this.GetURL(_request.destinationServer));
				_request.webRequest.Method = "POST";
				_request.webRequest.ContentType = "application/x-www-form-urlencoded";
				_request.webRequest.CookieContainer = cookies;
				_request.webRequest.ContentLength = _request.data.Length;
				_request.webRequest.Timeout = connectionTestTimeoutMS;

				Stream stream = _request.webRequest.GetRequestStream();
				if(stream.CanTimeout) stream.ReadTimeout = connectionTestTimeoutMS;
				if(stream.CanTimeout) stream.WriteTimeout = connectionTestTimeoutMS;
				stream.Write(_request.data,0,_request.data.Length);
				stream.Close();

				// The buffer length must match the 1024 passed to every BeginRead.
				_request.readBuffer = new byte[1024];
				// Set before BeginGetResponse so the callback sees SENT unless the request was
				// CANCELLED in the meantime.
				_request.status = SproutServerRequestStatus.SENT;

				_request.webRequest.BeginGetResponse(new System.AsyncCallback(AsyncRequestResponseHandler), _request);
			}
			catch(System.UriFormatException error)
			{
				_request.status = SproutServerRequestStatus.BAD_URL;
				_request.textResponse = error.Message;
			}
			catch(System.Net.Sockets.SocketException error)
			{
				_request.status = SproutServerRequestStatus.NO_CONNECTION;
				_request.textResponse = error.Message;
			}
			catch(System.Exception error)
			{
				_request.status = SproutServerRequestStatus.FAILED;
				_request.textResponse = error.Message;
			}
		}
	}

	// This callback method is used during the beginning of an async response
	public static void AsyncRequestResponseHandler(System.IAsyncResult _ar)
	{
		// Runs on the callback thread, not necessarily Unity's main thread, and so do the response
		// handlers it calls. Only this first callback checks CANCELLED; once reading starts,
		// ReadAsyncResponse runs to the end.
		SproutServerRequest request = (SproutServerRequest) _ar.AsyncState;
		if(request.status == SproutServerRequestStatus.CANCELLED)
		{
			// A cancelled request reaches the handler as FAILED.
			request.status = SproutServerRequestStatus.FAILED;
			request.webRequest.Abort();
			if(request.webResponse != null)
			{
				request.webResponse.Close();
			}
			if(request.responseStream != null)
			{
				request.responseStream.Close();
			}
			if(request.responseHandler != null)
			{
				request.responseHandler.OnRequestFinished(request);
			}
		}
		else
		{
			try
			{
				// webResponse is stored so the read callback can close it when reading ends or
				// fails.
				request.responseStream = (request.webResponse = (HttpWebResponse) request.webRequest.EndGetResponse(_ar)).GetResponseStream();
				request.responseStream.BeginRead(request.readBuffer,0,1024, new System.AsyncCallback(ReadAsyncResponse), request);
			}
			catch(System.Exception error)
			{
				request.status = SproutServerRequestStatus.FAILED;
				request.textResponse = error.Message;
				if(request.responseHandler != null)
				{
					request.responseHandler.OnRequestFinished(request);
				}
			}
		}
	}

	// This callback method is used when reading in an asynchronous response
	public static void ReadAsyncResponse(System.IAsyncResult _ar)
	{
		SproutServerRequest request = (SproutServerRequest) _ar.AsyncState;
		int read;
		try
		{
			// A return of 0 means the stream has ended.
			read = request.responseStream.EndRead(_ar);
		}
		catch(System.Exception error)
		{
			request.status = SproutServerRequestStatus.FAILED;
			request.textResponse = error.Message;
			request.webResponse.Close();
			if(request.responseHandler != null)
			{
				request.responseHandler.OnRequestFinished(request);
			}
			return;
		}
		// If we've got more data to read, we read it into a buffer
		if(read > 0)
		{
			char[] charBuffer = new char[1024];
			int outCharacters = request.StreamDecode.GetChars(request.readBuffer, 0, read, charBuffer, 0);
			string str = new string(charBuffer, 0, outCharacters);
			// Concatenating onto a null textResponse yields just str, so the first chunk needs no
			// initial value.
			request.textResponse = request.textResponse + str;


			request.responseStream.BeginRead(request.readBuffer, 0, 1024, new System.AsyncCallback(ReadAsyncResponse), request);
		}
		// Otherwise, we let the system know that we've read the last set of data, so we cleanup and reinitialize.
		else
		{
			// If encryption is enabled, we decrypt the response
			if(encryptionEnabled && request.textResponse != null && request.textResponse.Length > 0)
			{
				// Decryption runs once on the whole text, after the last chunk.
				request.textResponse = aes.Decrypt(request.textResponse);
			}
			Debug.Log(request.textResponse);
			// FINISHED and the final text are set before the handler runs.
			request.status = SproutServerRequestStatus.FINISHED;
			request.responseStream.Close();
			request.webResponse.Close();
			if(request.responseHandler != null)
			{
				request.responseHandler.OnRequestFinished(request);
			}

		}
	}

	// This method adds a listener to the list of listeners that get updated when a status changes
	public void AddEventListener(SproutServerStatusListener _listener)
	{
		if(statusListeners == null)
		{
			statusListeners = new List<SproutServerStatusListener>();
		}
		// The new listener gets the current message and stats statuses at once, so it need not
		// wait for the next test.
		statusListeners.Add(_listener);

		// Initially, we just dispatch an event to the listener with the most recent status for each.
		_listener.OnMessageServerStatusChange(serverProfiles[activeProfile].messageServerStatus);
		_listener.OnStatsServerStatusChange(serverProfiles[activeProfile].statsServerStatus);
	}

	// This method returns whether the server for the specified requests type is online
	public bool IsServerOnline(SproutServerType _server)
	{
		if(_server == SproutServerType.MESSAGE_SERVER)
		{
			return (serverProfiles[activeProfile].messageServerStatus == ServerStatus.AVAILABLE);
		}
		else if(_server == SproutServerType.STATS_SERVER)
		{
			return (serverProfiles[activeProfile].statsServerStatus == ServerStatus.AVAILABLE);
		}
		else if(_server == SproutServerType.USER_SERVER)
		{
			return (serverProfiles[activeProfile].userServerStatus == ServerStatus.AVAILABLE);
		}
		// Unknown server types count as offline.
		return false;
	}

	// The EstablishSecureConnection method asks the server for an RSA public key, then
	// generates an AES key and IV.  Both are encrypted with the server's RSA key and sent
	// to the server.  Once the server confirms that it received them, the AES encryption
	// is used to encrypt all data sent, requiring that the server decrypt.
	private void EstablishSecureConnection()
	{
		// We create the RSA key encryption service, encrypting nothing until the server confirms the keys
		rsa = new PHP_Encryption.RSAtoPHPCryptography();
		// Kept off during the exchange so the key requests go in plain text and
		// SendSynchronousRequest does not decrypt their replies.
		encryptionEnabled = false;
		// We then create the AES encryption service if it doesn't exist yet
		if(aes == null)
		{
			// Reused across managers; GenerateRandomKeys below gives it fresh keys on each
			// exchange.
			aes = new PHP_Encryption.AEStoPHPCryptography();
		}

		// We need to ask the server for the RSA key
		WWWForm form = null;
		InitializeForm(ref form);
		// WWWForm.AddField is called directly, so this field is never encrypted.
		form.AddField("getkey", 1);

		SproutServerRequest request = SproutServerManager.CreateServerRequest(form.data, SproutServerType.USER_SERVER);
		SendSynchronousRequest(request);
		if(request.status == SproutServerRequestStatus.FINISHED)
		{
			rsa.LoadCertificateFromString(request.textResponse);

			// We generate the aes keys for encryption
			aes.GenerateRandomKeys();

			// We encrypt the aes key and IV, transforming it to URL safe base 64 to get the final key and IV
			string key = Utility.ToUrlSafeBase64(rsa.Encrypt(aes.EncryptionKey));
			string iv = Utility.ToUrlSafeBase64(rsa.Encrypt(aes.EncryptionIV));
			
			// Then we send the keys to the server
			form = null;
			InitializeForm(ref form);
			// Already RSA-encrypted, so these are added directly rather than through AddField.
			form.AddField("key", key);
			form.AddField("iv", iv);
			request = SproutServerManager.CreateServerRequest(form.data, SproutServerType.USER_SERVER);
			SendSynchronousRequest(request);
			// We then decrypt the response, if there is one
			if(request.status == SproutServerRequestStatus.FINISHED)
			{
				// The confirmation comes back AES-encrypted with the new key even though
				// encryptionEnabled is still false.
				request.textResponse = aes.Decrypt(request.textResponse);
			}

			// Finally, if the server confirmed the keys, we start encrypting
			if(request.status == SproutServerRequestStatus.FINISHED && request.textResponse == "AES OK")
			{
				// Only the exact reply "AES OK" turns encryption on; any failure leaves later
				// traffic in plain text.
				encryptionEnabled = true;
			}
		}
		// Runs whether or not the exchange succeeded.
		TestConnections();
	}

	// This method tests the connection to the servers
	private void TestConnections()
	{
		// We need to send server testings to all of the servers
		WWWForm form = null;
		InitializeForm(ref form);
		// This form is built once and reused for all three tests, so they share the encryption
		// state of this moment.
		AddCommand(ref form, "test_connection");

		// We test the message server
		SproutServerRequest request = SproutServerManager.CreateServerRequest(form.data, SproutServerType.MESSAGE_SERVER);
		SendSynchronousRequest(request);
		// Only the exact text "success", after any decryption, marks a server AVAILABLE.
		if(request.status == SproutServerRequestStatus.FINISHED && request.textResponse == "success")
		{
			serverProfiles[activeProfile].messageServerStatus = ServerStatus.AVAILABLE;
		}
		else
		{
			serverProfiles[activeProfile].messageServerStatus = ServerStatus.UNAVAILABLE;
		}
		// The message server gates the others: if it is down, stats and user are marked
		// UNAVAILABLE without being contacted.
		if(serverProfiles[activeProfile].messageServerStatus == ServerStatus.AVAILABLE)
		{
			// We test the stats server	
			request = SproutServerManager.CreateServerRequest(form.data, SproutServerType.STATS_SERVER);
			SendSynchronousRequest(request);
			if(request.status == SproutServerRequestStatus.FINISHED && request.textResponse == "success")
			{
				serverProfiles[activeProfile].statsServerStatus = ServerStatus.AVAILABLE;
			}
			else
			{
				serverProfiles[activeProfile].statsServerStatus = ServerStatus.UNAVAILABLE;
			}
			
			// We test the user server	
			request = SproutServerManager.CreateServerRequest(form.data, SproutServerType.USER_SERVER);
			SendSynchronousRequest(request);
			if(request.status == SproutServerRequestStatus.FINISHED && request.textResponse == "success")
			{
				serverProfiles[activeProfile].userServerStatus = ServerStatus.AVAILABLE;
			}
			else
			{
				serverProfiles[activeProfile].userServerStatus = ServerStatus.UNAVAILABLE;
			}
		}
		else
		{
			// If the message server is down, we mark the stats server and user server as unavailable too.
			serverProfiles[activeProfile].statsServerStatus = ServerStatus.UNAVAILABLE;
			serverProfiles[activeProfile].userServerStatus = ServerStatus.UNAVAILABLE;
		}

		// We dispatch to our listeners that the status for the servers has been udpated.
		DispatchMessageServerStatus();
		DispatchStatsServerStatus();
		DispatchUserServerStatus();
	}

	// This method dispatches an event to the listeners of this object when the message server status has changed
	private void DispatchMessageServerStatus()
	{
		// statusListeners is created in Start before any dispatch can run.
		for(int i = 0; i < statusListeners.Count; i++)
		{
			statusListeners[i].OnMessageServerStatusChange(serverProfiles[activeProfile].messageServerStatus);
		}
	}

	// This method dispatches an event to the listeners of this object when the stats server status has changed
	private void DispatchStatsServerStatus()
	{
		for(int i = 0; i < statusListeners.Count; i++)
		{
			statusListeners[i].OnStatsServerStatusChange(serverProfiles[activeProfile].statsServerStatus);
		}
	}

	// This method dispatches an event to the listeners of this object when the user server status has changed
	private void DispatchUserServerStatus()
	{
		for(int i = 0; i < statusListeners.Count; i++)
		{
			statusListeners[i].OnUserServerStatusChange(serverProfiles[activeProfile].userServerStatus);
		}
	}

	private string GetURL(SproutServerType _serverType)
	{
		// Any type other than MESSAGE_SERVER and STATS_SERVER goes to the user server.
		return (_serverType == SproutServerType.MESSAGE_SERVER ? serverProfiles[activeProfile].messageServerAddress :
				_serverType == SproutServerType.STATS_SERVER ? serverProfiles[activeProfile].statsServerAddress :
				serverProfiles[activeProfile].userServerAddress);
	}
}
