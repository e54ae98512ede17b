/*
 * Runs the account screens for SproutManager: login, registration, logout, device claiming, and
 * cloud backup and restore of local save files. Input fields feed username, password and email
 * through onEndEdit listeners. Login and Register pass these to SproutManager, which answers
 * through the OnLogin and OnRegister callbacks. Backup and restore walk five slots with one
 * request at a time: slots 0 to 3 are base save files and slot 4 is the global events file. Update
 * polls the single activeRequest and passes finished ones to OnRequestFinished, which moves on to
 * the next slot.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.IO;

public class UserManager : MonoBehaviour, ISproutLoginHandler, SproutServerResponseHandler
{
    public InputField loginUsernameInput;
    public InputField loginPasswordInput;
    public InputField regUsernameInput;
    public InputField regPasswordInput;
    public InputField regPasswordConfirmInput;
    public InputField regEmailInput;
    public GameObject loginMessageDisplay;
    public Text registerMessageDisplay;
    public GameObject waitingDisplay;
    public Text waitingLabel;
    public GameObject cancelButton;
    public GameObject okButton;
    public Button loginButton;
    public Button registerButton;
    public Text usernameLabel;
    public Text ownerLabel;

    public Text signInButtonLabel;
    public Text syncDateLabel;
    public Button restoreButton;
    public Button saveButton;
    public GameObject hidePanel;
    public GameObject signInDescript;

    public GameObject displayObject;
    public GameObject loginPanel;
    public GameObject registerPanel;
    public GameObject userPanel;
    public Toggle rememberMe;

    /// <summary>
    /// Login and registration fields both write here, so it holds whichever was edited last.
    /// </summary>
    private string username;
    private string password;
    private string email;
    private bool isLoggingIn;

    private SproutManager sproutManager;
    private DynamicTranslationController translator;

    /// <summary>
    /// At most one server request is active. BackupSave and RestoreSave do nothing while this is
    /// set.
    /// </summary>
    private SproutServerRequest activeRequest;
    /// <summary>
    /// Tells OnRequestFinished whether a finished request belongs to a backup or to a restore.
    /// </summary>
    private bool isSaving;
    /// <summary>
    /// Slot being worked on: 0 to 3 are base saves and 4 is the global events file.
    /// </summary>
    private int saveIndex;

    /// <summary>
    /// True for the login started from stored credentials. OnLoginSuccess then leaves the panels
    /// and the stored preferences untouched.
    /// </summary>
    private bool autoSignIn;

    // Use this for initialization
    void Start()
    {
        sproutManager = FindObjectOfType<SproutManager>();
        sproutManager.AddLoginHandler(this);
        translator = GetComponent<DynamicTranslationController>();

        loginUsernameInput.onEndEdit.AddListener(SetUsername);
        loginPasswordInput.onEndEdit.AddListener(SetPassword);
        regUsernameInput.onEndEdit.AddListener(SetUsername);
        regPasswordInput.onEndEdit.AddListener(SetPassword);
        regPasswordConfirmInput.onEndEdit.AddListener(SetPasswordConfirm);
        regEmailInput.onEndEdit.AddListener(SetEmail);

        // A stored username exists only if remember me was on at an earlier manual login, so
        // sign-in starts at once.
        if (SecurePlayerPrefs.HasKey("username"))
        {
            autoSignIn = true;
            username = SecurePlayerPrefs.GetString("username");
            password = SecurePlayerPrefs.GetString("password");
            sproutManager.Login(username, password);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Only FINISHED requests are handed on; other statuses are not acted on here.
        if (activeRequest != null && activeRequest.status == SproutServerRequestStatus.FINISHED)
            OnRequestFinished(activeRequest);

        saveButton.interactable = BaseManager.SaveExists() || GlobalEventManager.SaveExists();
        // "--" means no sync date, so restore stays disabled.
        restoreButton.interactable = syncDateLabel.text != "--";
    }

    public void Show()
    {
        ShowUserPanel();
    }

    public void ShowUserPanel()
    {
        if (sproutManager.IsLoggedIn())
        {
            usernameLabel.text = username;
            ownerLabel.text = sproutManager.GetCurrentUsername();
            syncDateLabel.text = sproutManager.GetLastSaveSyncDate();
            loginPanel.SetActive(false);
            registerPanel.SetActive(false);
            userPanel.SetActive(true);
            displayObject.SetActive(true);
        }
        else
            ShowLoginPanel();
    }

    public void ShowLoginPanel()
    {
        // A missing key leaves the toggle off.
        rememberMe.isOn = SecurePlayerPrefs.HasKey("remember_me") && SecurePlayerPrefs.GetInt("remember_me") == 1;
        loginMessageDisplay.SetActive(false);
        loginButton.interactable = true;
        loginPanel.SetActive(true);
        registerPanel.SetActive(false);
        userPanel.SetActive(false);
        displayObject.SetActive(true);
    }

    public void ShowRegisterPanel()
    {
        registerButton.interactable = true;
        registerMessageDisplay.gameObject.SetActive(false);
        loginPanel.SetActive(false);
        registerPanel.SetActive(true);
        userPanel.SetActive(false);
        displayObject.SetActive(true);
    }

    public void Hide()
    {
        displayObject.SetActive(false);
    }

    public void SetUsername(string _username)
    {
        username = _username;
    }

    public void SetPassword(string _password)
    {
        password = _password;
    }

    public void SetPasswordConfirm(string _passwordConfirm)
    {

    }

    public void SetEmail(string _email)
    {
        email = _email;
    }

    public void Login()
    {
        loginMessageDisplay.SetActive(false);
        loginButton.interactable = false;
        // Marks this as a manual login, so OnLoginSuccess will show the user panel and update the
        // stored credentials.
        autoSignIn = false;
        sproutManager.Login(username, password);
    }

    public void Register()
    {
        registerButton.interactable = false;
        sproutManager.Register(username, password, email);
    }

    public void OnLoginSuccess()
    {
        signInDescript.SetActive(false);

        // Translation is turned off so the label keeps the username instead of being overwritten
        // with translated text.
        signInButtonLabel.GetComponent<TranslationController>().enabled = false;
        signInButtonLabel.text = username;

        if (!autoSignIn)
        {
            ShowUserPanel();
            SecurePlayerPrefs.SetInt("remember_me", rememberMe.isOn ? 1 : 0);
            if (rememberMe.isOn)
            {
                SecurePlayerPrefs.SetString("username", username);
                SecurePlayerPrefs.SetString("password", password);
            }
            else
            {
                SecurePlayerPrefs.DeleteKey("username");
                SecurePlayerPrefs.DeleteKey("password");
            }
            SecurePlayerPrefs.Save();
        }
        // Clears the in-memory password after every login. A copy is kept in preferences only when
        // remember me is on.
        password = String.Empty;
    }

    public void OnLoginFailure()
    {
        loginMessageDisplay.SetActive(true);
        loginButton.interactable = true;
    }

    public void OnRegisterSuccess()
    {
        password = String.Empty;
        email = String.Empty;
        ShowUserPanel();
    }

    public void OnRegisterFailure(string _reason)
    {
        registerMessageDisplay.text = _reason;
        registerMessageDisplay.gameObject.SetActive(true);
        registerButton.interactable = true;
    }

    public void Logout()
    {
        Hide();

        signInDescript.SetActive(true);
        signInButtonLabel.text = "SIGN IN";
        // Turned back on so the fixed "SIGN IN" text is translated again.
        signInButtonLabel.GetComponent<TranslationController>().enabled = true;

        sproutManager.Logout();

        username = String.Empty;
        password = String.Empty;
        SecurePlayerPrefs.DeleteKey("username");
        SecurePlayerPrefs.DeleteKey("password");
        SecurePlayerPrefs.Save();
    }

    public void ClaimDevice()
    {
        sproutManager.ClaimDevice();
        ShowUserPanel();
    }

    public void BackupSave()
    {
        if (activeRequest == null)
        {
            hidePanel.SetActive(false);
            cancelButton.SetActive(true);
            okButton.SetActive(false);
            waitingLabel.text = translator.GetText("backing_up");
            waitingDisplay.SetActive(true);
            isSaving = true;
            saveIndex = 0;
            IterateSave();
        }
    }

    void IterateSave()
    {
        // For slots 0 to 3, the matching base save file is read and sent as Base64.
        if (saveIndex < 4)
        {
            if (File.Exists(Application.persistentDataPath + "/pelbebexbase" + saveIndex + ".save"))
                activeRequest = sproutManager.BackupSave(saveIndex, Convert.ToBase64String(File.ReadAllBytes(Application.persistentDataPath + "/pelbebexbase" + saveIndex + ".save")), this);
        }
        else if (saveIndex == 4)
        {
            if (File.Exists(Application.persistentDataPath + "/globalEvents.save"))
                activeRequest = sproutManager.BackupSave(4, Convert.ToBase64String(File.ReadAllBytes(Application.persistentDataPath + "/globalEvents.save")), this);
        }
        else
        {
            isSaving = false;
            waitingLabel.text = translator.GetText("saved");
            syncDateLabel.text = sproutManager.GetLastSaveSyncDate();
            return;
        }

        saveIndex++;
        // A missing file leaves activeRequest null, so recursion moves straight to the next slot.
        // With no files at all, it runs through slots 0 to 5 and the slot 5 call shows "saved".
        if (activeRequest == null && saveIndex < 6)
            IterateSave();
    }

    public void ForceRestoreSave(bool _confirmed)
    {
        if (_confirmed)
            RestoreSave(false);
    }

    public void RestoreSave(bool _confirm)
    {
        // When local saves exist, the user is asked first. The confirm callback calls
        // RestoreSave(false), which skips this check.
        if (_confirm && (BaseManager.SaveExists() || GlobalEventManager.SaveExists()))
        {
            FindObjectOfType<MainMenuController>().ShowConfirmWindow(new OnEraseConfirmAction(ForceRestoreSave));
            return;

        }
            
        if (activeRequest == null)
        {
            hidePanel.SetActive(false);
            cancelButton.SetActive(true);
            okButton.SetActive(false);
            waitingLabel.text = translator.GetText("restoring");
            waitingDisplay.SetActive(true);
            isSaving = false;
            saveIndex = 0;
            IterateRestore();
        }
    }

    void IterateRestore()
    {
        // Requests one slot. OnRequestFinished writes the result and calls this again for the next
        // slot.
        activeRequest = sproutManager.RestoreSave(saveIndex, this);
    }

    public void CancelActiveRequest()
    {
        if (activeRequest != null)
        {
            // Aborts the request, detaches this object as its handler and drops the reference, so
            // Update stops polling it.
            activeRequest.webRequest.Abort();
            activeRequest.responseHandler = null;
            activeRequest = null;
        }
        HideWaitingWindow();
    }

    public void HideWaitingWindow()
    {
        hidePanel.SetActive(true);
        waitingDisplay.SetActive(false);
    }

    public void OnRequestFinished(SproutServerRequest _result)
    {
        cancelButton.SetActive(false);
        okButton.SetActive(true);
        hidePanel.SetActive(true);
        Debug.Log(_result.textResponse);
        if (_result.status == SproutServerRequestStatus.FINISHED)
        {
            if (isSaving)
            {
                activeRequest = null;
                // IterateSave has already advanced saveIndex, so this compares the next slot.
                // After slot 4 returns, saveIndex is 5 and the sequence ends.
                if (saveIndex < 5)
                    IterateSave();
                else
                {
                    isSaving = false;
                    waitingLabel.text = translator.GetText("saved");
                    syncDateLabel.text = sproutManager.GetLastSaveSyncDate();
                }
            }
            else
            {
                if (saveIndex < 4)
                {
                    // An empty reply leaves any existing local file for that slot unchanged.
                    if (_result.textResponse != null && _result.textResponse.Length > 0)
                        File.WriteAllBytes(Application.persistentDataPath + "/pelbebexbase" + saveIndex + ".save", Convert.FromBase64String(_result.textResponse));
                    saveIndex++;
                    activeRequest = null;
                    IterateRestore();
                    return;
                }
                else if (saveIndex == 4)
                {
                    if (_result.textResponse != null && _result.textResponse.Length > 0)
                        File.WriteAllBytes(Application.persistentDataPath + "/globalEvents.save", Convert.FromBase64String(_result.textResponse));
                    activeRequest = null;
                }

                waitingLabel.text = translator.GetText("restored");
            }
        }
        else if (_result.status == SproutServerRequestStatus.NO_CONNECTION)
            waitingLabel.text = translator.GetText("no_internet");
        else
            waitingLabel.text = translator.GetText("generic_error");


    }
}
