/*
 * Asks a server whether a newer content revision exists and, if so, downloads each listed file in
 * turn into the persistent data path. The check uses a WebRequest whose static callbacks fill a
 * shared UpdateRequest off the main thread. Update polls that request's isFinished and timedOut
 * flags and starts the first WebClient download. Each finished download starts the next, and the
 * revision number is stored in SecurePlayerPrefs only after the last one. A single elapsed-time
 * counter, reset for the check and for each file, cancels everything once msToTimeout is reached.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Net;
using System.IO;

public class UpdateManager : MonoBehaviour
{
    public GameObject updateDisplay;
    public Image updateProgressBar;
    public bool checkOnStart;
    public string updateServerURL;
    /// <summary>
    /// Paired by index with localFilePaths. The length of localFilePaths sets how many files are
    /// downloaded.
    /// </summary>
    public string[] updateServerPaths;
    public string[] localFilePaths;

    public int msToTimeout = 5000;

    private UpdateRequest updateRequest;
    private int updateRevisionNumber;
    private bool isUpdating;
    private bool isFinished;

    private float downloadProgressPerFile;
    private int curUpdate;
    private float elapsedDownloadTime;
    private float downloadProgress;
    WebClient downloader;

    // Use this for initialization
    void Start()
    {
        // On first run, 0 is stored so later checks send a revision.
        if (SecurePlayerPrefs.HasKey("update_revision_number"))
            updateRevisionNumber = SecurePlayerPrefs.GetInt("update_revision_number");
        else
        {
            updateRevisionNumber = 0;
            SecurePlayerPrefs.SetInt("update_revision_number", updateRevisionNumber);
        }
        SecurePlayerPrefs.Save();

        for (int i = 0; i < localFilePaths.Length; i++)
            localFilePaths[i] = Application.persistentDataPath + localFilePaths[i];
        // Example: four files give 0.25 of the bar each.
        downloadProgressPerFile = 1f / localFilePaths.Length;

        if (checkOnStart)
            CheckForUpdate();
    }

    // Update is called once per frame
    void Update()
    {
        // Callbacks and cancels only set isFinished. The cleanup happens here on the main thread.
        if (isFinished)
        {
            CancelDownload();
            CancelUpdateCheck();
            isFinished = false;
            isUpdating = false;
        }

        if (isUpdating)
        {
            elapsedDownloadTime += Time.deltaTime;
            // 5000 ms becomes 5 seconds. StartDownload resets the counter for each file.
            if (elapsedDownloadTime >= msToTimeout / 1000f)
            {
                CancelDownload();
                CancelUpdateCheck();
            }
                
            updateProgressBar.fillAmount = downloadProgress;
        }

        if (updateRequest != null && updateRequest.isFinished)
        {
            if (updateRequest.textResponse.Contains("update_available"))
            {
                // Expects a reply shaped like "update_available <number>". If the number fails to
                // parse it becomes 0, and Max keeps the stored revision.
                string[] split = updateRequest.textResponse.Split(' ');
                int revisionNumber = 0;
                int.TryParse(split[1], out revisionNumber);
                updateRevisionNumber = Mathf.Max(revisionNumber, updateRevisionNumber);
                curUpdate = 0;
                // Only the first file is started here; OnDownloadStringCompleted starts the rest.
                StartDownload(updateServerPaths[0]);
                isFinished = false;
                updateRequest = null;
            }
            else
            {
                isFinished = true;
                updateRequest = null;
                updateDisplay.SetActive(false);
            }
        }
        else if (updateRequest != null && updateRequest.timedOut)
            CancelUpdateCheck();
        
    }

    public void CancelUpdateCheck()
    {
        if (updateRequest != null)
        {
            updateRequest.webRequest.Abort();
            updateRequest = null;
        }
        isFinished = true;
        updateDisplay.SetActive(false);
    }

    public void CancelDownload()
    {
        if (downloader != null)
        {
            downloader.CancelAsync();
            downloader = null;
        }
    }

    public void CheckForUpdate()
    {
        updateDisplay.SetActive(true);
        updateProgressBar.fillAmount = 0f;
        if (updateRequest == null)
        {
            updateRequest = new UpdateRequest();
            // Sends the current revision as a query parameter so the server can compare against
            // it.
            updateRequest.webRequest = WebRequest.Create(updateServerURL + "?rev=" + updateRevisionNumber);

            updateRequest.webRequest.BeginGetResponse(new AsyncCallback(UpdateRequestResponseHandler), updateRequest);
            elapsedDownloadTime = 0f;
            isUpdating = true;
        }
    }

    public static void UpdateRequestResponseHandler(IAsyncResult _result)
    {
        UpdateRequest requestState = (UpdateRequest)_result.AsyncState;
        WebResponse webResponse = null;
        try
        {
            webResponse = requestState.webRequest.EndGetResponse(_result);
            requestState.responseStream = webResponse.GetResponseStream();
            // Reads 512 bytes at a time, decoding each chunk and appending it to textResponse
            // before starting the next read.
            requestState.readBuffer = new byte[512];
            requestState.responseStream.BeginRead(requestState.readBuffer, 0, 512, new AsyncCallback(UpdateResponseReadHandler), requestState);
        }
        catch (WebException _exception)
        {
            Debug.Log(_exception.Message);
        }
    }

    public static void UpdateResponseReadHandler(IAsyncResult _result)
    {
        UpdateRequest requestState = (UpdateRequest)_result.AsyncState;
        int read;
        try
        {
            read = requestState.responseStream.EndRead(_result);
        }
        catch (Exception)
        {
            requestState.responseStream.Close();
            return;
        }
        if (read > 0)
        {
            char[] charBuffer = new char[2048];
            int len = requestState.StreamDecode.GetChars(requestState.readBuffer, 0, read, charBuffer, 0);
            string str = new string(charBuffer, 0, len);
            requestState.textResponse = requestState.textResponse + str;
            requestState.responseStream.BeginRead(requestState.readBuffer, 0, 512, new AsyncCallback(UpdateResponseReadHandler), requestState);
        }
        else
        {
            // A zero-byte read means the stream has ended. Setting isFinished lets Update act on
            // the reply.
            requestState.responseStream.Close();
            requestState.isFinished = true;
        }
    }

    public bool IsUpdating()
    {
        return isUpdating;
    }

    public bool IsFinished()
    {
        return isFinished;
    }

    void StartDownload(string _address)
    {
        // Only one download runs at a time, and a new one starts only after the previous
        // downloader is cleared.
        if (downloader == null)
        {
            elapsedDownloadTime = 0f;
            isUpdating = true;
            isFinished = false;
            downloader = new WebClient();
            downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
            downloader.DownloadStringCompleted += new DownloadStringCompletedEventHandler(OnDownloadStringCompleted);
            downloader.DownloadStringAsync(new Uri(_address));
        }
    }

    void OnDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
    {
        if (e.Cancelled || e.Error != null)
        {
            // A cancelled or failed file ends the update without storing the new revision, so the
            // next check sends the old number.
            isFinished = true;
            return;
        }
        // The reply text is URL-safe Base64, decoded to bytes before writing.
        File.WriteAllBytes(localFilePaths[curUpdate], Utility.FromUrlSafeBase64(e.Result));
        downloader = null;
        curUpdate++;
        if (curUpdate < localFilePaths.Length)
            StartDownload(updateServerPaths[curUpdate]);
        else
        {
            SecurePlayerPrefs.SetInt("update_revision_number", updateRevisionNumber);
            SecurePlayerPrefs.Save();
            isFinished = true;
            Debug.Log("Updated successfully!");
        }
    }

    void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        // Example: with four files, the second file (curUpdate 1) at 50% gives 0.25 + 0.125 =
        // 0.375.
        downloadProgress = downloadProgressPerFile * curUpdate + (e.ProgressPercentage / 100f * downloadProgressPerFile);
    }

    private static void TimeoutCallback(object state, bool timedOut)
    {
        // Aborts the request and sets timedOut, which Update answers with CancelUpdateCheck.
        if (timedOut)
        {
            UpdateRequest updateRequest = state as UpdateRequest;
            if (updateRequest != null)
            {
                updateRequest.webRequest.Abort();
                updateRequest.timedOut = true;
            }
        }
    }
}
