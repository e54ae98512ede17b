/*
 * Uploads the game's save files to a server and restores them from it. Five calls to Tap open the
 * panel. UploadSaveData reads up to five save files and posts them on a background task. Update
 * checks that task each frame and, once it completes, shows the outcome and re-enables the
 * controls. DownloadSaveData instead fetches the global save and four indexed saves in turn and
 * writes them back to disk.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;

public class TesterSaveUploader : MonoBehaviour 
{
	public GameObject display;
	public InputField nameField;
	public InputField idField;
	public GameObject waitingDisplay;
	public Text waitingLabel;
	public GameObject waitingOkButton;
	public Button hidePanel;
	public GameObject brokenDisplay;
	public GameObject adminDisplay;
	private string testerName;
	private int saveID;
	private int count;
	/// <summary>
	/// Holds the pending upload; null means none is running, and Update clears it after reporting
	/// so the result is shown once.
	/// </summary>
	private Task<string> upload;
	public string URL = "http://localhost/sprout/admin/jobs/upload_tester_save.php";
	// Use this for initialization
	void Start () 
	{
		nameField.onEndEdit.AddListener(UpdateName);
		// The key is deleted as soon as it is seen, so the broken-save notice appears on one start
		// only.
		if(PlayerPrefs.HasKey("failed_to_load"))
		{
			PlayerPrefs.DeleteKey("failed_to_load");
			brokenDisplay.SetActive(true);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// IsFaulted is checked before Result, because reading Result on a faulted task throws
		// instead of returning text.
		if(upload != null && upload.IsCompleted)
		{
			Debug.Log(upload.IsFaulted ? upload.Exception.GetBaseException().Message : upload.Result);

			// A reply starting with "error" counts as a failure just like an exception; any other
			// reply, even an empty one, counts as success.
			waitingLabel.text = (upload.IsFaulted || upload.Result.StartsWith("error") ? "Upload Failed!" : "Upload Successful!");
			waitingOkButton.SetActive(true);
			hidePanel.interactable = true;
			upload = null;
		}
	}

	public void UpdateName(string _newName)
	{
		testerName = _newName;
	}

	public void UpdateID(string _newID)
	{
		// Text that is not a number leaves saveID at 0, since TryParse writes 0 when it fails.
		int.TryParse(_newID, out saveID);
	}

	public void Show()
	{
		brokenDisplay.SetActive(false);
		display.SetActive(true);
		waitingDisplay.SetActive(false);
		hidePanel.interactable = true;
	}

	public void HideBroken()
	{
		brokenDisplay.SetActive(false);
	}

	public void Hide()
	{
		display.SetActive(false);
	}

	public void Tap()
	{
		count++;
		// The fifth tap resets the count and opens the panel; taps one to four do nothing visible.
		if(count >= 5)
		{
			count = 0;
			Show();
		}
	}

	public void UploadSaveData()
	{
		// A missing file is sent as the literal "none", so the form always carries all five save
		// fields.
		string saveDataA = "none";
		if(File.Exists(Application.persistentDataPath + "/globalEvents.save"))
		{
			saveDataA = System.Convert.ToBase64String(File.ReadAllBytes(Application.persistentDataPath + "/globalEvents.save"));
		}
		
		string saveDataB = "none";
		
		if(File.Exists(Application.persistentDataPath + "/pelbebexbase0.save"))
		{
			saveDataB = System.Convert.ToBase64String(File.ReadAllBytes(Application.persistentDataPath + "/pelbebexbase0.save"));
		}

		string saveDataC = "none";
		
		if(File.Exists(Application.persistentDataPath + "/pelbebexbase1.save"))
		{
			saveDataC = System.Convert.ToBase64String(File.ReadAllBytes(Application.persistentDataPath + "/pelbebexbase1.save"));
		}

		string saveDataD = "none";
		
		if(File.Exists(Application.persistentDataPath + "/pelbebexbase2.save"))
		{
			saveDataD = System.Convert.ToBase64String(File.ReadAllBytes(Application.persistentDataPath + "/pelbebexbase2.save"));
		}

		string saveDataE = "none";
		
		if(File.Exists(Application.persistentDataPath + "/pelbebexbase3.save"))
		{
			saveDataE = System.Convert.ToBase64String(File.ReadAllBytes(Application.persistentDataPath + "/pelbebexbase3.save"));
		}

		WWWForm form = new WWWForm();
		form.AddField("command", ToBase64("upload"));
		form.AddField("save_global", saveDataA);
		form.AddField("save_001", saveDataB);
		form.AddField("save_002", saveDataC);
		form.AddField("save_003", saveDataD);
		form.AddField("save_004", saveDataE);
		form.AddField("name", ToBase64(testerName == null ? string.Empty : testerName));

		waitingLabel.text = "Uploading...";
		waitingOkButton.SetActive(false);
		hidePanel.interactable = false;

		waitingDisplay.SetActive(true);

		// The request runs off the main thread, and Update shows the result later on the main
		// thread.
		upload = Task.Run(() => SendRequest(form));
	}

	public void DownloadSaveData()
	{
		
		WWWForm form = new WWWForm();
		
		form.AddField("command", ToBase64("download_global"));
		form.AddField("id", ToBase64(""+saveID));

		// This call and the four in the loop block the caller until each reply arrives.
		string response = SendRequest(form);

		// Only replies longer than four characters are written, so a short reply leaves the
		// existing file in place.
		if(response.Length > 4)
		{
			File.WriteAllBytes(Application.persistentDataPath + "/globalEvents.save", System.Convert.FromBase64String(response));
		}

		// save_index runs from 1 to 4 while the file suffix runs from 0 to 3, matching the
		// save_001 to save_004 fields used on upload.
		for(int i = 0; i < 4; i++)
		{

			form = new WWWForm();

			form.AddField("command", ToBase64("download"));
			form.AddField("id", ToBase64(""+saveID));
			form.AddField("save_index", ToBase64(""+(i + 1)));

			response = SendRequest(form);

			Debug.Log(response);
			if(response.Length > 4)
			{
				File.WriteAllBytes(Application.persistentDataPath + "/pelbebexbase" + i + ".save", System.Convert.FromBase64String(response));
			}
		}

		Debug.Log("Save Restored!");
	}
	
	/// <summary>
	/// Network or HTTP errors surface as exceptions; for uploads they end up as the task's fault.
	/// </summary>
	public string SendRequest(WWWForm _form)
	{
		HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create(URL);
		request.Method = "POST";
		request.ContentType = "application/x-www-form-urlencoded";
		request.ContentLength = _form.data.Length;
		
		using(Stream requestStream = request.GetRequestStream())
		{
			requestStream.Write(_form.data, 0, _form.data.Length);
		}
		
		using(HttpWebResponse response = (HttpWebResponse) request.GetResponse())
		using(StreamReader responseReader = new StreamReader(response.GetResponseStream()))
		{
			return responseReader.ReadToEnd();
		}
	}

	private static string ToBase64(string _input)
	{
		return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(_input));
	}
	
	private static string FromBase64(string _input)
	{
		return Encoding.UTF8.GetString(System.Convert.FromBase64String(_input));
	}
}
