/*
 * Keeps a pool of scan charges that refill over time, and spends one each time a scan of the map
 * uncovers cells. Update adds one charge per chargeDuration seconds up to maxCharges and drives
 * the progress bar and count label, while ResolvePassedTime does the same in one step for a span
 * of passed time. StartScan shows the ScanAreaController footprint, and then AttemptScan or
 * CancelScan closes it. AttemptScan asks MapController to scan the footprint's cells, and only
 * when that succeeds does it spend a charge and notify missions, analytics and achievements. Save
 * and Load persist the charge count and the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class ScanController : MonoBehaviour, IDataHandler, IPersistentSystem
{
	public Image progressBar;
	public float chargeDuration;
	public int maxCharges;

    public Text chargeLabel;
    public GameObject chargeDisplay;
    public ScanAreaController areaIndicator;
    public GameObject confirmDisplay;
    public AudioSource startScanAudio;
    public AudioSource scanConfirmAudio;
    public AudioSource cancelScanAudio;

    private MissionManager missionManager;

    /// <summary>
    /// Seconds accumulated toward the next charge; it goes back to zero or a remainder whenever a
    /// charge is granted.
    /// </summary>
    private float elapsedChargeTime = 0;

	private int curCharges;

    private MapController mapController;

    void Start()
	{
        mapController = FindObjectOfType<MapController>();
        missionManager = FindObjectOfType<MissionManager>();
    }

	void Update ()
	{
		if(curCharges < maxCharges)
		{
            if (elapsedChargeTime < chargeDuration)
            {
                elapsedChargeTime += Time.deltaTime;
                float elapsedPercent = Mathf.Min(elapsedChargeTime/chargeDuration, 1.0f);
                if(progressBar != null)
                    progressBar.fillAmount = elapsedPercent;
            }

            // Checked after the increment, so a charge is granted in the same frame that the timer
            // reaches the duration.
            if (elapsedChargeTime >= chargeDuration)
            {
                curCharges++;
                chargeLabel.text = "" + curCharges;
                chargeDisplay.SetActive(true);
                elapsedChargeTime = 0;

                // When the last charge is earned the bar is left full; otherwise it restarts from
                // empty for the next charge.
                if(progressBar != null && curCharges < maxCharges)
                    progressBar.fillAmount = 0;
            }
		}
	}

    public void AttemptScan()
    {
        Vector2 cell = areaIndicator.GetCurrentCell();
        // The footprint size comes from the indicator's arrays at its current level. A result of
        // zero means nothing new was scanned, so no charge is spent and scan mode stays open.
        int cellsExplored = mapController.AttemptScan(cell, areaIndicator.widths[areaIndicator.curLevel], areaIndicator.lengths[areaIndicator.curLevel]);
        if (cellsExplored > 0)
        {
            UseCharge();
            areaIndicator.SetCanMove(false);
            areaIndicator.gameObject.SetActive(false);
            confirmDisplay.SetActive(false);

            if (missionManager != null)
            {
                missionManager.OnScanPerformed();
            }

            if(GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Map").SetEventAction("Scanned"));
            }

            FindObjectOfType<AchievementManager>().ReportProgress(AchievementType.SCAN, 1, "");
            scanConfirmAudio.Play();
        }
    }

    public void UseCharge()
	{
		curCharges--;
        chargeLabel.text = "" + curCharges;
        // Clamps at zero, so a call with no charges left cannot leave a negative count.
        if (curCharges <= 0)
        {
            curCharges = 0;
            chargeDisplay.SetActive(false);
        }
	}

	public bool IsCharged()
	{
		return curCharges > 0;
	}

    public void StartScan()
    {
        if (IsCharged())
        {
            startScanAudio.Play();
            areaIndicator.Prepare();
            confirmDisplay.SetActive(true);
        }
    }

    public bool IsInScanMode()
    {
        return areaIndicator.gameObject.activeSelf;
    }

    public void CancelScan()
    {
        cancelScanAudio.Play();
        areaIndicator.gameObject.SetActive(false);
        confirmDisplay.SetActive(false);
    }

    public void InitializeValues()
    {
        curCharges = maxCharges;
        elapsedChargeTime = 0;
        chargeLabel.text = "" + curCharges;
        chargeDisplay.SetActive(true);
    }

    /// <summary>
    /// Writes an int and then a float, and Load must read them in this same order.
    /// </summary>
    public void Save(BinaryWriter _writer)
    {
        _writer.Write(curCharges);
        _writer.Write(elapsedChargeTime);
    }

    public void Load(BinaryReader _reader)
    {
        curCharges = _reader.ReadInt32();

        elapsedChargeTime = _reader.ReadSingle();

        // A saved count larger than the current maxCharges is cut down to it.
        if (curCharges > maxCharges)
        {
            curCharges = maxCharges;
        }

        chargeLabel.text = "" + curCharges;
        chargeDisplay.SetActive(curCharges != 0);
    }

    public void Reset()
    {

    }

    /// <summary>
    /// Adds whole charges for a span of passed time. With chargeDuration 10, elapsed 4 and
    /// _deltaTime 25, elapsed becomes 29, so two charges are earned and 9 seconds carry over.
    /// Starting from 2 of 3 charges, the count reaches 4 and is clamped to 3. The whole charges are
    /// subtracted from the timer even when charges are already full.
    /// </summary>
    public void ResolvePassedTime(float _deltaTime)
    {
        elapsedChargeTime += _deltaTime;

        int chargesEarned = Mathf.FloorToInt(elapsedChargeTime / chargeDuration);
        elapsedChargeTime -= chargesEarned * chargeDuration;
        if (curCharges < maxCharges && chargesEarned > 0)
        {
            curCharges += chargesEarned;

            if (curCharges > maxCharges)
            {
                curCharges = maxCharges;
            }

            chargeLabel.text = "" + curCharges;
            chargeDisplay.SetActive(curCharges != 0);
        }
    }
}
