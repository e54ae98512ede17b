using UnityEngine;
using System.Collections.Generic;
using System.Net;

// The account and message client: it turns the game's requests into Sprout commands sent through
// the SproutServerManager. Requests are returned at once and polled by their callers. Each caller
// holds a handle of its own: the status and answer are brought over to it, and its response
// handler called, on the main thread in Update once the transport has finished. The handle's web
// request is never sent, so aborting it cannot break the transport's callbacks; a cancelled
// handle (status CANCELLED, or its response handler taken away) is dropped.
public class SproutManager : MonoBehaviour
{
	// The request a caller holds, and the one the transport works on.
	private class PendingRequest
	{
		public string command;
		public string[] fields;
		public SproutServerRequest handle;
		public SproutServerRequest transport;
		public SproutServerResponseHandler handler;
	}

	private SproutServerManager serverManager;
	private List<ISproutLoginHandler> loginHandlers = new List<ISproutLoginHandler>();
	private List<PendingRequest> pending = new List<PendingRequest>();
	private List<PendingRequest> waiting = new List<PendingRequest>();
	private bool started;

	private bool loggedIn;
	private string currentUsername;
	private string lastSaveSyncDate = "--";

	// Use this for initialization
	void Awake()
	{
		serverManager = FindObjectOfType<SproutServerManager>();
	}

	// Update is called once per frame
	void Update()
	{
		// The transport has made its secure connection in its Start, so what was asked before goes out now.
		if (!started)
		{
			started = true;
			for (int i = 0; i < waiting.Count; i++)
			{
				Dispatch(waiting[i]);
			}
			waiting.Clear();
		}

		for (int i = 0; i < pending.Count; i++)
		{
			PendingRequest request = pending[i];
			if (request.handle.status == SproutServerRequestStatus.CANCELLED || (request.handler != null && request.handle.responseHandler == null))
			{
				request.transport.status = SproutServerRequestStatus.CANCELLED;
				pending.RemoveAt(i--);
			}
			else if (request.transport.status != SproutServerRequestStatus.SENT && request.transport.status != SproutServerRequestStatus.NEW)
			{
				pending.RemoveAt(i--);
				Finish(request);
			}
		}
	}

	// ACCOUNT ==================================================================================================
	public void AddLoginHandler(ISproutLoginHandler _handler)
	{
		if (!loginHandlers.Contains(_handler))
		{
			loginHandlers.Add(_handler);
		}
	}

	public void Login(string _username, string _password)
	{
		Send("login", SproutServerType.USER_SERVER, null, "username", _username, "password", _password);
	}

	public void Register(string _username, string _password, string _email)
	{
		Send("register", SproutServerType.USER_SERVER, null, "username", _username, "password", _password, "email", _email);
	}

	public void Logout()
	{
		loggedIn = false;
		currentUsername = null;
		lastSaveSyncDate = "--";
		Send("logout", SproutServerType.USER_SERVER, null);
	}

	// This method makes the signed-in user the owner of this device.
	public void ClaimDevice()
	{
		Send("claim_device", SproutServerType.USER_SERVER, null);
	}

	public bool IsLoggedIn()
	{
		return loggedIn;
	}

	public string GetCurrentUsername()
	{
		return currentUsername;
	}

	// Returns the date of the last cloud backup, or "--" when there is none.
	public string GetLastSaveSyncDate()
	{
		return lastSaveSyncDate;
	}

	// CLOUD SAVES ==============================================================================================
	public SproutServerRequest BackupSave(int _slot, string _saveData, SproutServerResponseHandler _handler)
	{
		return Send("backup_save", SproutServerType.USER_SERVER, _handler, "slot", "" + _slot, "data", _saveData);
	}

	// The answer is the slot's save in Base64, or empty when it has none.
	public SproutServerRequest RestoreSave(int _slot, SproutServerResponseHandler _handler)
	{
		return Send("restore_save", SproutServerType.USER_SERVER, _handler, "slot", "" + _slot);
	}

	// MESSAGES =================================================================================================
	public SproutServerRequest GetThreads(SproutServerResponseHandler _handler = null)
	{
		return Send("get_threads", SproutServerType.MESSAGE_SERVER, _handler);
	}

	public SproutServerRequest SendMessageToAdmins(string _body, string _subject, SproutServerResponseHandler _handler = null)
	{
		return Send("send_message", SproutServerType.MESSAGE_SERVER, _handler, "subject", _subject, "body", _body);
	}

	public SproutServerRequest SendReplyToAdmins(string _body, int _threadID)
	{
		return Send("send_reply", SproutServerType.MESSAGE_SERVER, null, "thread_id", "" + _threadID, "body", _body);
	}

	// STATS ====================================================================================================
	// Returns the sale percentage of each product, comma-separated in the same order, or "" when unknown.
	public string GetSalesNumbers(string[] _productIDs)
	{
		SproutServerRequest request = SproutServerManager.CreateServerRequest(CreateForm("get_sales", "products", string.Join(",", _productIDs)), SproutServerType.STATS_SERVER);
		serverManager.SendSynchronousRequest(request);
		return request.status == SproutServerRequestStatus.FINISHED && request.textResponse != null ? request.textResponse : "";
	}

	public void ReportSale(string _productID)
	{
		Send("report_sale", SproutServerType.STATS_SERVER, null, "product", _productID);
	}

	// REQUESTS =================================================================================================
	private byte[] CreateForm(string _command, params string[] _fields)
	{
		WWWForm form = null;
		serverManager.InitializeForm(ref form);
		serverManager.AddCommand(ref form, _command);
		serverManager.AddAppNameField(ref form);
		serverManager.AddAppVersion(ref form);
		serverManager.AddDeviceID(ref form);
		serverManager.AddDeviceModel(ref form);
		serverManager.AddDeviceOS(ref form);
		for (int i = 0; i + 1 < _fields.Length; i += 2)
		{
			serverManager.AddField(ref form, _fields[i], _fields[i + 1] == null ? string.Empty : _fields[i + 1]);
		}
		return form.data;
	}

	// _fields are name, value pairs.
	private SproutServerRequest Send(string _command, SproutServerType _server, SproutServerResponseHandler _handler, params string[] _fields)
	{
		PendingRequest request = new PendingRequest { command = _command, fields = _fields, handler = _handler };
		request.handle = new SproutServerRequest { destinationServer = _server, responseHandler = _handler, webRequest = WebRequest.CreateHttp(Address(_server)) };
		if (started)
		{
			Dispatch(request);
		}
		else
		{
			waiting.Add(request);
		}
		return request.handle;
	}

	// A request to a server that failed its connection test is not sent: it ends as NO_CONNECTION.
	private void Dispatch(PendingRequest _request)
	{
		if (!serverManager.IsServerOnline(_request.handle.destinationServer))
		{
			_request.transport = new SproutServerRequest { status = SproutServerRequestStatus.NO_CONNECTION, textResponse = "no connection" };
			pending.Add(_request);
			return;
		}
		_request.transport = SproutServerManager.CreateServerRequest(CreateForm(_request.command, _request.fields), _request.handle.destinationServer);
		serverManager.SendAsyncRequest(_request.transport);
		_request.handle.id = _request.transport.id;
		_request.handle.data = _request.transport.data;
		_request.handle.status = SproutServerRequestStatus.SENT;
		pending.Add(_request);
	}

	private string Address(SproutServerType _server)
	{
		ServerProfile profile = serverManager.serverProfiles[serverManager.activeProfile];
		return _server == SproutServerType.MESSAGE_SERVER ? profile.messageServerAddress : (_server == SproutServerType.STATS_SERVER ? profile.statsServerAddress : profile.userServerAddress);
	}

	// This method reads the answer of a finished request, then hands it to its caller.
	private void Finish(PendingRequest _request)
	{
		string response = _request.transport.textResponse == null ? string.Empty : _request.transport.textResponse;
		bool success = _request.transport.status == SproutServerRequestStatus.FINISHED && (response == "success" || response.StartsWith("success "));
		string[] words = response.Split(new char[] { ' ' }, 3);

		if (_request.command == "login" || _request.command == "register")
		{
			success = success && words.Length == 3;
			if (success)
			{
				loggedIn = true;
				currentUsername = words[1];
				lastSaveSyncDate = words[2];
			}
			for (int i = 0; i < loginHandlers.Count; i++)
			{
				if (_request.command == "login" && success)
				{
					loginHandlers[i].OnLoginSuccess();
				}
				else if (_request.command == "login")
				{
					loginHandlers[i].OnLoginFailure();
				}
				else if (success)
				{
					loginHandlers[i].OnRegisterSuccess();
				}
				else
				{
					loginHandlers[i].OnRegisterFailure(response.StartsWith("error ") ? response.Substring(6) : response);
				}
			}
		}
		else if (_request.command == "backup_save" && success)
		{
			lastSaveSyncDate = response.Substring(8);
		}

		_request.handle.textResponse = _request.transport.textResponse;
		_request.handle.status = _request.transport.status;
		if (_request.handle.responseHandler != null)
		{
			_request.handle.responseHandler.OnRequestFinished(_request.handle);
		}
	}
}
