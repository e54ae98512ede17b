/*
 * Loads, initialises and saves game state by passing one binary stream through a list of handler
 * components in array order, so load and save must visit the handlers in the same order. Start
 * picks a per-base file and either loads it or initialises defaults, with time paused and a
 * loading overlay showing progress. A failed load stores an attempt count in PlayerPrefs, and
 * Update then loads scene 2 to retry or gives up. After a successful load, saves target the file
 * that was not loaded. A timed autosave spreads its writing over frames, and a blocking save runs
 * when focus is lost.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using System.Net;
using System;

public class DataManager : MonoBehaviour 
{
    /// <summary>
    /// Any other value limits load and save to the handler at that index; the default 0 touches
    /// only the first handler.
    /// </summary>
    public int toSave = 0;//-1 means load/save everything, can be configured for debug testing
    public bool resetDataOnLaunch = false;
    public GameObject[] dataHandlerObjs;
    public Image progressBar;
    public bool autoSave = false;
    public int secondsBetweenAutoSaves = 0;
    public GameObject autoSaveIcon;
    public string reportURL = @"http://reports.example/admin/jobs/report_save_failure.php";

    private IDataHandler[] handlers;
    private string FILE_PATH;
    private string BACKUP_PATH;
    private string AUTO_FILE_PATH;
    private bool isInitialized = false;
    private float curProgress = 0;
    private float timeSinceLastSave = 0;
    private bool usingPrimarySave = false;
    private bool primarySaveExists = false;
    private bool backupSaveExists = false;
    private bool tryOtherSave = false;
    private int loadAttempts = 0;
    private bool isAutoSaving = false;
    /// <summary>
    /// Open only while SaveAsync is writing; Save closes it when it interrupts an autosave.
    /// </summary>
    private BinaryWriter autoSaveWriter;
    private Coroutine autoSaveRoutine;

	// Use this for initialization
    void Start()
    {
        // Resets the static rover id counter before any handler loads or initialises.
        RoverController.idCount = 0;

        string baseStr = SecurePlayerPrefs.HasKey("current_base") ? SecurePlayerPrefs.GetString("current_base") : "0";
        // Paths depend on the base: base 2 gives autosave2.save, pelbebexbase2.save and the backup
        // pelbebexbase2b.save.
        AUTO_FILE_PATH = Application.persistentDataPath + "/autosave" + baseStr + ".save";
        FILE_PATH = Application.persistentDataPath + "/pelbebexbase" + baseStr + ".save";
        BACKUP_PATH = Application.persistentDataPath + "/pelbebexbase" + baseStr + "b.save";

        if (PlayerPrefs.HasKey("load_attempts"))
        {
            loadAttempts = PlayerPrefs.GetInt("load_attempts");
            // Counts above 3 are treated as stale and restart the retry sequence.
            if (loadAttempts > 3)
            {
                loadAttempts = 0;
            }
        }

        if (loadAttempts == 0)
        {
            PlayerPrefs.DeleteKey("try_half_count");
        }

        primarySaveExists = File.Exists(FILE_PATH);
        backupSaveExists = File.Exists(BACKUP_PATH);
        // With both files present, the newer one is loaded, and when the count is 2 the XOR picks
        // the other one. With one file or none, primary is used.
        if (primarySaveExists && backupSaveExists)
        {
            usingPrimarySave = File.GetLastWriteTime(FILE_PATH) >= File.GetLastWriteTime(BACKUP_PATH);
            usingPrimarySave ^= loadAttempts == 2;//the second retry loads the other file
        }
        else
        {
            usingPrimarySave = true;
        }
        GameObject.FindObjectOfType<LoadingTipsManager>().DisplayTip();
        handlers = new IDataHandler[dataHandlerObjs.Length];
        for (int i = 0; i < dataHandlerObjs.Length; i++)
        {
            handlers[i] = dataHandlerObjs[i].GetComponent<IDataHandler>();
        }
        GameObject.FindObjectOfType<UIController>().ShowStateAsOverlay("Loading_HUD");
        curProgress = 0;
        // Only an existing primary file triggers a load; a backup on its own still leads to
        // initial values.
        if (primarySaveExists && !resetDataOnLaunch)
        {
            StartCoroutine(Load());
        }
        else
        {
            StartCoroutine(InitializeValues());
        }
        autoSaveIcon.SetActive(false);
	}
	
	// Update is called once per frame
	void Update() 
    {
        if (!isInitialized && curProgress != progressBar.fillAmount)
        {
            progressBar.fillAmount = curProgress;
        }
        if (isInitialized && autoSave)
        {
            timeSinceLastSave += Time.deltaTime;

            // Floor makes the interval whole seconds. With an interval of 0, an autosave starts on
            // every frame in which none is running.
            if (!isAutoSaving && Mathf.FloorToInt(timeSinceLastSave) >= secondsBetweenAutoSaves)
            {
                autoSaveRoutine = StartCoroutine(SaveAsync());
                timeSinceLastSave = 0;
            }
        }
        // Acts on a failed load on the next frame. Example with both files present and primary
        // newer: count 1 loads scene 2, where Start picks primary again; count 2 makes Start's XOR
        // pick the backup. A third failure, or count 2 with no other file, clears the retry keys,
        // sets failed_to_load and loads scene 0 at normal speed.
        if (tryOtherSave)
        {
            StopCoroutine(Load());

            tryOtherSave = false;
            Debug.Log("LOAD ATTEMPT " + loadAttempts);
            if (loadAttempts == 1)
            {
                SceneManager.LoadSceneAsync(2);
            }
            else if (loadAttempts == 2 && ((usingPrimarySave && backupSaveExists) || (!usingPrimarySave && primarySaveExists)))
            {
                usingPrimarySave = !usingPrimarySave;
                SceneManager.LoadSceneAsync(2);
            }
            else
            {
                PlayerPrefs.SetInt("load_attempts", 0);
                if (PlayerPrefs.HasKey("try_half_count"))
                {
                    PlayerPrefs.DeleteKey("try_half_count");
                }
                PlayerPrefs.SetInt("failed_to_load", 1);
                Time.timeScale = 1;
                SceneManager.LoadScene(0);
            }
        }
	}

    /// <summary>
    /// Posts the url-encoded form bytes to reportURL and blocks until the whole response body has
    /// been read. Network and HTTP errors surface to the caller as WebException.
    /// </summary>
    public string SendRequest(WWWForm _form)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(reportURL);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        request.ContentLength = _form.data.Length;
        using (Stream stream = request.GetRequestStream())
        {
            stream.Write(_form.data, 0, _form.data.Length);
        }

        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            return reader.ReadToEnd();
        }
    }

    void OnApplicationFocus(bool _hasFocus)
    {
        if (!_hasFocus)
        {
            Save();
        }
    }

    /// <summary>
    /// Runs every handler's InitializeValues at once, without the pause, the progress updates or
    /// the initialised flag of the coroutine below.
    /// </summary>
    public void Initialize()
    {
        for (int i = 0; i < handlers.Length; i++)
        {
            handlers[i].InitializeValues();
        }
    }

    private IEnumerator InitializeValues()
    {
        // A timeScale of 0 pauses gameplay, but yield return null still resumes the coroutine
        // every frame.
        Time.timeScale = 0;

        for (int i = 0; i < handlers.Length; i++)
        {
            handlers[i].InitializeValues();
            // Progress lags one step: with 4 handlers it reads 0, 0.25, 0.5 and 0.75 before the
            // overlay is hidden.
            curProgress = (float)i / (float)handlers.Length;
            yield return null;
        }

        Time.timeScale = 1;

        isInitialized = true;
        
        GameObject.FindObjectOfType<UIController>().HideOverlay("Loading_HUD");
    }

    private IEnumerator Load()
    {
        Time.timeScale = 0;

        string path = usingPrimarySave ? FILE_PATH : BACKUP_PATH;
        bool success = true;

        using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open)))
        {
            for (int i = 0; i < handlers.Length; i++)
            {
                // Skipped handlers still cost a frame because the yield sits outside this check.
                if (toSave == -1 || i == toSave)
                {
                    try
                    {
                        handlers[i].Load(reader);
                        curProgress = (float)i / (float)handlers.Length;
                    }
                    catch (Exception e)
                    {
                        // Reports the base number, the failing handler index and the message,
                        // ignoring web errors. It then stops reading, and Update acts on
                        // tryOtherSave.
                        int baseNum = -1;

                        int.TryParse((SecurePlayerPrefs.HasKey("current_base") ? SecurePlayerPrefs.GetString("current_base") : "0"), out baseNum);

                        WWWForm form = new WWWForm();
                        form.AddField("base", baseNum);
                        form.AddField("handler", i);
                        form.AddField("error", e.Message);

                        try { SendRequest(form); } catch (WebException) { }

                        loadAttempts++;
                        PlayerPrefs.SetInt("load_attempts", loadAttempts);
                        tryOtherSave = true;
                        success = false;
                        break;
                    }
                }
                yield return null;
            }
        }

        if (success)
        {
            Time.timeScale = 1;

            isInitialized = true;

            GameObject.FindObjectOfType<UIController>().HideOverlay("Loading_HUD");

            // Flips the target so later saves write the file that was not just loaded, which stays
            // as it was for the next fallback.
            usingPrimarySave = !usingPrimarySave;

            if (PlayerPrefs.HasKey("try_half_count"))
            {
                PlayerPrefs.DeleteKey("try_half_count");
            }
            
            PlayerPrefs.SetInt("load_attempts", 0);
        }
    }

    public void Save()
    {
        if (isInitialized)
        {
            // A running autosave is cancelled and its partial temporary file deleted before the
            // blocking save, so the two never write at the same time.
            if (isAutoSaving)
            {
                StopCoroutine(autoSaveRoutine);
                autoSaveWriter.Close();
                File.Delete(AUTO_FILE_PATH);
                isAutoSaving = false;
                autoSaveIcon.SetActive(false);
            }

            string path = usingPrimarySave ? FILE_PATH : BACKUP_PATH;
            using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
            {
                for (int i = 0; i < handlers.Length; i++)
                {
                    if (toSave == -1 || i == toSave)
                    {
                        handlers[i].Save(writer);
                    }
                }
                writer.Close();
            }
        }
    }

    /// <summary>
    /// Writes one handler per frame into a temporary file, then copies it over the current save
    /// target and deletes it, so the target is only replaced by a complete stream.
    /// </summary>
    private IEnumerator SaveAsync()
    {
        isAutoSaving = true;
        autoSaveIcon.SetActive(true);

        autoSaveWriter = new BinaryWriter(File.Open(AUTO_FILE_PATH, FileMode.Create));

        for (int i = 0; i < handlers.Length; i++)
        {
            if (toSave == -1 || i == toSave)
            {
                handlers[i].Save(autoSaveWriter);
            }
            yield return null;
        }

        autoSaveWriter.Close();

        string path = usingPrimarySave ? FILE_PATH : BACKUP_PATH;
        File.Copy(AUTO_FILE_PATH, path, true);
        
        yield return null;

        File.Delete(AUTO_FILE_PATH);

        isAutoSaving = false;
        autoSaveIcon.SetActive(false);
    }

    public void Reset()
    {
        for (int i = 0; i < handlers.Length; i++)
        {
            handlers[i].Reset();
        }
    }

}
