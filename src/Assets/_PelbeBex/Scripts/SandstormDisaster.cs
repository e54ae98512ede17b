/*
 * Runs the sandstorm as a timed event driven by Update. Once random storms are enabled and
 * storm_minTimeBetween seconds have passed, the code rolls every
 * buildings_timeBetweenDisasterChecks seconds. The odds grow linearly up to certainty at
 * storm_maxTimeBetween. A storm plays its particles and sound and raises DisasterManager's count.
 * When its duration ends, it lowers the count, shows a reward and resets the timer. The
 * per-building IDisaster methods always return false, and Save and Load keep the timer state.
 */
using System.IO;
using UnityEngine;

public class SandstormDisaster : MonoBehaviour, IDisaster
{
    public GameObject displayObject;
    public ParticleSystem displayParticles;
    public AudioSource stormSource;

    private DisasterManager disasterManager;
    private GameParameters gameParams;
    /// <summary>
    /// Counts either the time since the last storm ended or the time into the current storm,
    /// depending on isHappening.
    /// </summary>
    private float elapsedTime;
    private float duration;
    /// <summary>
    /// Builds up time between rolls so the odds are tested once per check interval, not every
    /// frame.
    /// </summary>
    private float chanceAccumulator;
    private bool isInitialized;
    private bool canRandomlyHappen;
    private bool isHappening;

    private DynamicTranslationController translator;

    // Use this for initialization
    void Start ()
    {
        Initialize();
	}

    private void Initialize()
    {
        if (!isInitialized)
        {
            translator = GetComponent<DynamicTranslationController>();

            disasterManager = FindObjectOfType<DisasterManager>();
            gameParams = FindObjectOfType<ParametersManager>().GetParameters();

            isInitialized = true;
        }
    }

	// Update is called once per frame
	void Update ()
    {
        elapsedTime += Time.deltaTime;

        if (isHappening)
        {
            if (elapsedTime >= duration)
            {
                disasterManager.OnDisasterEnded();
                isHappening = false;
                FindObjectOfType<RewardsScreenController>().ShowReward(translator.GetText("success"), translator.GetText("survived"), gameParams.storm_metalReward, gameParams.storm_silicaReward, gameParams.storm_happinessReward);
                if (GoogleAnalyticsV4.instance != null)
                {
                    GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Disaster").SetEventAction("Succeeded").SetEventLabel("SandStorm"));
                }

                displayParticles.Stop();
                stormSource.Stop();

                // Resetting here starts the wait before the next storm.
                elapsedTime = 0.0f;
            }
        }
        else if (canRandomlyHappen && elapsedTime >= gameParams.storm_minTimeBetween)
        {
            chanceAccumulator += Time.deltaTime;
            if (chanceAccumulator >= gameParams.buildings_timeBetweenDisasterChecks)
            {
                chanceAccumulator = 0.0f;
                // Example: min 300 s, max 600 s and 450 s elapsed give per = 0.5. At or past 600
                // s, per is at least 1, and the roll always succeeds.
                float per = (elapsedTime - gameParams.storm_minTimeBetween) / (gameParams.storm_maxTimeBetween - gameParams.storm_minTimeBetween);
                if (Random.Range(0.0f, 1.0f) <= per)
                {
                    StartStorm();
                }
            }
        }
	}

    public bool StartIfAble(Object _controller)
    {
        return false;
    }

    public bool CheckIfHappened(Object _controller, bool _startIfHappened)
    {
        return false;
    }

    public void Save(BinaryWriter _writer)
    {
        // Load reads back in this same order: two bools and then two floats.
        _writer.Write(isHappening);
        _writer.Write(canRandomlyHappen);
        _writer.Write(duration);
        _writer.Write(elapsedTime);
    }

    public void Load(BinaryReader _reader)
    {
        Initialize();
        isHappening = _reader.ReadBoolean();
        canRandomlyHappen = _reader.ReadBoolean();
        duration = _reader.ReadSingle();
        elapsedTime = _reader.ReadSingle();

        // Caps a saved duration at storm_maxDuration.
        if (duration > gameParams.storm_maxDuration)
        {
            duration = gameParams.storm_maxDuration;
        }
        
        // Only the effects restart here; DisasterManager's count comes from its own saved data.
        if (isHappening)
        {
            displayParticles.Play();
            stormSource.Play();
        }
    }

    public void StartStorm(float _duration = -1.0f)
    {
        // Has no effect while a storm is already running.
        if (!isHappening)
        {
            disasterManager.OnDisasterStarted();
            isHappening = true;
            elapsedTime = 0.0f;
            // The default of -1 means a random duration between storm_minDuration and
            // storm_maxDuration. Any other value is used as given.
            duration = _duration == -1.0f ? Random.Range(gameParams.storm_minDuration, gameParams.storm_maxDuration) : _duration;
            displayParticles.Play();
            stormSource.Play();

            if (GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Disaster").SetEventAction("Began").SetEventLabel("SandStorm").SetEventValue((long)duration));
            }
        }
    }

    public bool IsHappening()
    {
        return isHappening;
    }

    public void SetCanRandomlyHappen(bool _canHappen)
    {
        canRandomlyHappen = _canHappen;
    }
}
