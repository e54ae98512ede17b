/*
 * When a save is loaded, advances every persistent system through the real time elapsed since that
 * save, while game time is paused. Save writes the current time as invariant-culture text; Load
 * parses it and calls ProcessTime. ProcessTime shows a loading overlay and starts ResolveTime,
 * which makes one step per frame. Update fills the loading bar from percentTimeResolved.
 * hasProcessedTime stops the same load from being resolved twice.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.IO;
using System.Globalization;

public class TimeManager : MonoBehaviour, IDataHandler
{
    public int passedTimeResolveFramerate = 60;
    public float maxTimeToResolve;
    public GameObject[] persistentSystemObjects;
    public Image loadingBar;
    public Text loadingLabel;
    public bool resolvePassedTime;

    private IPersistentSystem[] persistentSystems;

    private bool hasStarted;
    private bool hasProcessedTime;
    private float fixedDeltaTime;

    private bool isProcessingTime;
    private float startTime;
    private float passedTime;
    private float percentTimeResolved;

    private bool hasHiddenUI;

    private UIController uiController;
    private DynamicTranslationController translator;
    private LoadingTipsManager loadingTips;

    // Use this for initialization
    void Start()
    {
        uiController = FindObjectOfType<UIController>();
        translator = GetComponent<DynamicTranslationController>();
        loadingTips = FindObjectOfType<LoadingTipsManager>();
    }

    // Update is called once per frame
    void Update()
    {
        // ProcessTime does nothing until this has been set by the first frame, so a Load that runs
        // earlier is not resolved.
        if (!hasStarted)
            hasStarted = true;

        if (isProcessingTime)
            loadingBar.fillAmount = percentTimeResolved;
        else if (loadingTips.ReadyToHide() && !hasHiddenUI)
        {
            hasHiddenUI = true;
        }
    }

    private void ProcessTime(DateTime _timeOfLastSave)
    {
        if (hasStarted && !hasProcessedTime && !isProcessingTime && resolvePassedTime)
        {
            uiController = FindObjectOfType<UIController>();
            Time.timeScale = 0;
            loadingBar.fillAmount = 0;
            loadingLabel.text = translator.GetText("resolving");
            uiController.ShowStateAsOverlay("Loading_HUD");
            if (persistentSystems == null)
            {
                // Built on the first resolve. Each object must carry a component implementing
                // IPersistentSystem.
                persistentSystems = new IPersistentSystem[persistentSystemObjects.Length];
                for (int i = 0; i < persistentSystemObjects.Length; ++i)
                    persistentSystems[i] = persistentSystemObjects[i].GetComponent<IPersistentSystem>();
            }
            // Elapsed seconds are capped at maxTimeToResolve. A save time in the future gives a
            // negative value, and then ResolveTime's loop body never runs.
            passedTime = startTime = Mathf.Min((float)(DateTime.Now - _timeOfLastSave).TotalSeconds, maxTimeToResolve);
            // Splits the time into ten equal steps, one per frame. For example, 600 seconds gives
            // ten 60-second steps.
            fixedDeltaTime = passedTime / 10;
            isProcessingTime = true;
            hasProcessedTime = true;
            hasHiddenUI = false;
            StartCoroutine(ResolveTime());
        }
        else if (hasStarted && !hasProcessedTime && !SecurePlayerPrefs.HasKey("saveTime"))
        {
            hasProcessedTime = true;
            isProcessingTime = false;
        }
    }

    System.Collections.IEnumerator ResolveTime()
    {
        while (passedTime > 0.01)
        {
            float deltaTime = Mathf.Min(fixedDeltaTime, passedTime);
            // A 0.01-second floor keeps tiny remainders from stalling the loop.
            deltaTime = Mathf.Max(deltaTime, 0.01f);
            try
            {
                for (int i = 0; i < persistentSystems.Length; ++i)
                    persistentSystems[i].ResolvePassedTime(deltaTime);
            }
            catch (SystemException _exception)
            {
                // An exception from any system drops the remaining time and restores the normal
                // time scale.
                isProcessingTime = false;
                Time.timeScale = 1;
                Debug.LogWarning("Error resolving time: " + _exception.Message);
                passedTime = 0;
                break;
            }

            passedTime -= deltaTime;
            
            if (passedTime <= 0)
                break;
            // Example: starting at 600 with 240 seconds left gives 0.6.
            percentTimeResolved = 1.0f - (passedTime / startTime);
            yield return null;
        }
        isProcessingTime = false;
        Time.timeScale = 1;
    }

    void OnApplicationFocus(bool _hasFocus)
    {
    }

    public void InitializeValues()
    {
        hasProcessedTime = false;
    }

    public void Save(BinaryWriter _writer)
    {
        _writer.Write(DateTime.Now.ToString(CultureInfo.InvariantCulture));
        hasProcessedTime = false;
    }

    public void Load(BinaryReader _reader)
    {
        string date = _reader.ReadString();
        DateTime time;
        // If invariant parsing fails, this falls back to the current culture. DateTime.Parse
        // throws if that also fails.
        ProcessTime(DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time : DateTime.Parse(date));
        hasProcessedTime = true;
    }

    public void Reset()
    {

    }
}
