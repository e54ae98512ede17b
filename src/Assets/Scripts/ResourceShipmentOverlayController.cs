/*
 * Runs a trading overlay where the player picks a sending base and a receiving base from two rows
 * of tabs, stages metal, silica, deuterium and food, then picks a safe or danger route that hands
 * the load to ResourceShipmentManager. Tab colours double as state: the selected colour marks the
 * active tab, and the disabled colour marks a base that is shipping or is already chosen on the
 * other row. Staged amounts leave the sending base as they are added, and ResetSendAmounts returns
 * them on tab changes and on Hide. ShowResourceTrading binds the controllers that the increase
 * methods depend on.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceShipmentOverlayController : MonoBehaviour
{
    /// <summary>
    /// Assigned from outside the Inspector; index i in both rows stands for the same base as
    /// planetView.baseResourceControllers[i], since one active index is used on all three.
    /// </summary>
    [HideInInspector]public Image[] sendBaseTabs;
    [HideInInspector]public Image[] receiveBaseTabs;
    public GameObject routesDisplay;
    public GameObject resourceDisplay;
    public Color tabIdleColour;
    public Color tabSelectedColour;
    public Color tabDisabledColour;
    public ResourceBarDisplay[] sendBars;
    public ResourceLabelDisplay[] sendLabels;
    public ResourceBarDisplay[] receiveBars;
    public ResourceLabelDisplay[] receiveLabels;
    public Image[] toSendBars;
    public Text metalLabel;
    public Text silicaLabel;
    public Text deuteriumLabel;
    public Text foodLabel;
    public Button showRoutesButton;
    public Text safeRouteLabel;
    public Text dangerRouteLabel;
    public AudioSource decreaseResourceAudio;
    public AudioSource increaseResourceAudio;
    public AudioSource changeTabsAudio;
    public AudioSource confirmRouteAudio;
    /// <summary>
    /// Fraction of the sending base's capacity moved per click; 0.1 with a metal capacity of 500
    /// moves 50.
    /// </summary>
    public float percentPerClick = 0.1f;

    /// <summary>
    /// Selected tab indices, -1 when nothing is selected.
    /// </summary>
    private int activeSendTab;
    private int activeReceiveTab;

    private UIController uiController;
    private PlanetViewController planetView;
    private GameParameters gameParams;
    private ResourceShipmentManager shipmentMgr;

    /// <summary>
    /// Bound by UpdateResourceControllers; each keeps its last value when its index goes back to
    /// -1.
    /// </summary>
    private ResourceController sendResources;
    private ResourceController receiveResources;

    /// <summary>
    /// Already subtracted from sendResources; ResetSendAmounts hands them back and the route
    /// methods pass them to AddShipment before zeroing.
    /// </summary>
    private int metalToSend;
    private int silicaToSend;
    private int deuteriumToSend;
    private int foodToSend;

    /// <summary>
    /// Refreshed each frame by Update and exposed through AreAllBasesSending.
    /// </summary>
    private bool allBasesSending;

    private void Start()
    {
        uiController = FindObjectOfType<UIController>();
        planetView = FindObjectOfType<PlanetViewController>();
        gameParams = FindObjectOfType<ParametersManager>().GetParameters();
        shipmentMgr = FindObjectOfType<ResourceShipmentManager>();
        activeSendTab = -1;
        activeReceiveTab = -1;
    }

    private void Update()
    {
        metalLabel.text = "" + metalToSend;
        silicaLabel.text = "" + silicaToSend;
        deuteriumLabel.text = "" + deuteriumToSend;
        foodLabel.text = "" + foodToSend;

        showRoutesButton.interactable = (metalToSend > 0 || silicaToSend > 0 || deuteriumToSend > 0 || foodToSend > 0);

        // Counts shipping bases and syncs send tab colours: a base that starts shipping turns its
        // tab disabled, and a disabled tab whose base is not shipping goes back to idle.
        int numSending = 0;
        for (int i = 0; i < sendBaseTabs.Length; i++)
        {
            bool sending = shipmentMgr.IsBaseShipping(i);
            if (sending)
                numSending++;

            if (sendBaseTabs[i].color == tabDisabledColour && sending == false)
            {
                sendBaseTabs[i].color = tabIdleColour;
            }
            else if (sendBaseTabs[i].color != tabDisabledColour && sending == true)
            {
                sendBaseTabs[i].color = tabDisabledColour;
            }
        }

        // Uses >=, so with no send tabs 0 >= 0 reports every base as sending.
        allBasesSending = (numSending >= sendBaseTabs.Length);
    }

    public bool AreAllBasesSending() { return allBasesSending; }
    public void ShowResourceTrading(int _startBase = 0)
    {
        if (_startBase < 0)
            _startBase = 0;
        // Skips shipping bases but stops at the last index: with three bases where 0 and 1 ship,
        // it ends at 2 even if 2 ships too.
        while (_startBase < sendBaseTabs.Length - 1 && shipmentMgr.IsBaseShipping(_startBase))
            _startBase++;

        SetActiveSendTab(_startBase);

        // Receiver defaults to the next base, wrapping to 0 after the last: sender 2 of 3 gives
        // receiver 0.
        int targetBase = (_startBase < (receiveBaseTabs.Length-1) ? _startBase + 1 : 0);
        SetActiveReceiveTab(targetBase);

        // Cleared without a refund; refunds happen inside the tab setters above when they change a
        // tab.
        metalToSend = silicaToSend = deuteriumToSend = foodToSend = 0;

        resourceDisplay.SetActive(true);
        routesDisplay.SetActive(false);

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogScreen("Resource Trading View");
        }

        uiController.ShowStateAsOverlay("TradeResources");
    }

    /// <summary>
    /// Does nothing, counters included, while no sending controller is bound.
    /// </summary>
    private void ResetSendAmounts()
    {
        if (sendResources != null)
        {
            sendResources.ModResource(ResourceType.METAL, metalToSend, false);
            sendResources.ModResource(ResourceType.SILICA, silicaToSend, false);
            sendResources.ModResource(ResourceType.DEUTERIUM, deuteriumToSend, false);
            sendResources.ModResource(ResourceType.FOODWATER, foodToSend, true);
            metalToSend = 0;
            silicaToSend = 0;
            deuteriumToSend = 0;
            foodToSend = 0;
        }
    }

    public void Hide()
    {
        ResetSendAmounts();
        // Passing -1 does not simply clear the selection and can clamp to tab 0, so the assignment
        // below is what leaves both indices at -1.
        SetActiveSendTab(-1);
        SetActiveReceiveTab(-1);
        activeSendTab = activeReceiveTab = -1;
        uiController.HideOverlay("TradeResources");
    }

    /// <summary>
    /// Runs after tab changes so bars and labels follow the selected bases; the projected fill bars
    /// start empty again.
    /// </summary>
    private void UpdateResourceControllers()
    {
        if (activeSendTab >= 0)
        {
            sendResources = planetView.baseResourceControllers[activeSendTab];
        }
        if (activeReceiveTab >= 0)
        {
            receiveResources = planetView.baseResourceControllers[activeReceiveTab];
        }

        if (sendResources != null)
        {
            for (int i = 0; i < sendBars.Length; ++i)
                sendBars[i].SetResourceController(sendResources);
            for (int i = 0; i < sendLabels.Length; ++i)
                sendLabels[i].SetResourceController(sendResources);
        }

        if (receiveResources != null)
        {
            for (int i = 0; i < receiveBars.Length; ++i)
                receiveBars[i].SetResourceController(receiveResources);
            for (int i = 0; i < receiveLabels.Length; ++i)
                receiveLabels[i].SetResourceController(receiveResources);
        }

        for (int i = 0; i < toSendBars.Length; ++i)
        {
            toSendBars[i].fillAmount = 0.0f;
        }
    }

    /// <summary>
    /// Interpolates between the minimum and maximum safe time by how much of the sender's capacity
    /// is staged, each resource weighing a quarter. Example: metal capacity 1000 with 500 staged
    /// and nothing else gives 0.125, so with a minimum of 60 and a maximum of 300 the result is 60
    /// + 0.125 * 240 = 90 seconds. Resources with zero capacity add nothing.
    /// </summary>
    private float CalculateSafeTime()
    {
        float result = gameParams.shipping_minSafeTime;

        //Work out the percentage of the resources in the send bars
        float maxResource = sendResources.GetMaxResourceCount(ResourceType.METAL);
        float percFull = 0.0f;
        if (maxResource > 0)
            percFull = ((float)metalToSend / maxResource) * 0.25f;
        maxResource = sendResources.GetMaxResourceCount(ResourceType.SILICA);
        if(maxResource > 0)
            percFull += ((float)silicaToSend / maxResource) * 0.25f;
        maxResource = sendResources.GetMaxResourceCount(ResourceType.DEUTERIUM);
        if (maxResource > 0)
            percFull += ((float)deuteriumToSend / maxResource) * 0.25f;
        maxResource = sendResources.GetMaxResourceCount(ResourceType.FOODWATER);
        if (maxResource > 0)
            percFull += ((float)foodToSend / maxResource) * 0.25f;

        result += percFull * (gameParams.shipping_maxSafeTime - gameParams.shipping_minSafeTime);

        return result;
    }

    /// <summary>
    /// Same quarter-per-resource weighting as CalculateSafeTime, mapped onto the danger minimum and
    /// maximum.
    /// </summary>
    private float CalculateDangerTime()
    {
        float result = gameParams.shipping_minDangerTime;
        //Work out the percentage of the resources in the send bars
        float maxResource = sendResources.GetMaxResourceCount(ResourceType.METAL);
        float percFull = 0.0f;
        if (maxResource > 0)
            percFull = ((float)metalToSend / maxResource) * 0.25f;
        maxResource = sendResources.GetMaxResourceCount(ResourceType.SILICA);
        if (maxResource > 0)
            percFull += ((float)silicaToSend / maxResource) * 0.25f;
        maxResource = sendResources.GetMaxResourceCount(ResourceType.DEUTERIUM);
        if (maxResource > 0)
            percFull += ((float)deuteriumToSend / maxResource) * 0.25f;
        maxResource = sendResources.GetMaxResourceCount(ResourceType.FOODWATER);
        if (maxResource > 0)
            percFull += ((float)foodToSend / maxResource) * 0.25f;
        result += percFull * (gameParams.shipping_maxDangerTime - gameParams.shipping_minDangerTime);

        return result;
    }
    /// <summary>
    /// The shown times come from the current load; the route methods compute them again when a
    /// route is picked.
    /// </summary>
    public void ShowRoutes()
    {
        //Calculate the Safe and Danger routes
        safeRouteLabel.text = Utility.SecondsToTimeString(CalculateSafeTime(), true);
        dangerRouteLabel.text = Utility.SecondsToTimeString(CalculateDangerTime(), true);

        routesDisplay.SetActive(true);
        resourceDisplay.SetActive(false);

        confirmRouteAudio.Play();
    }

    public void ChooseDangerRoute()
    {
        // Staged amounts left the sender when added, so they are zeroed, not refunded; zeroing
        // first stops a later ResetSendAmounts, from Hide or a tab change, from returning shipped
        // goods. The overlay closes directly, not through Hide, so the tab indices stay set.
        shipmentMgr.AddShipment(CalculateDangerTime(), activeSendTab, activeReceiveTab, metalToSend, silicaToSend, deuteriumToSend, foodToSend, true);
        metalToSend = silicaToSend = deuteriumToSend = foodToSend = 0;
        planetView.SaveResourceControllers();
        uiController.HideOverlay("TradeResources");
    }

    public void ChooseSafeRoute()
    {
        // Same as ChooseDangerRoute with the safe time and a false route flag.
        shipmentMgr.AddShipment(CalculateSafeTime(), activeSendTab, activeReceiveTab, metalToSend, silicaToSend, deuteriumToSend, foodToSend, false);
        metalToSend = silicaToSend = deuteriumToSend = foodToSend = 0;
        planetView.SaveResourceControllers();
        uiController.HideOverlay("TradeResources");
    }

    /// <summary>
    /// A normal selection clamps the index, idles the old tab and paints the matching receive tab
    /// disabled, so one base cannot be both sides. Picking the receiver's tab swaps the sides
    /// instead; it gets past the disabled check only if that tab is not in the disabled colour at
    /// call time, which Update restores to idle when the base is not shipping.
    /// </summary>
    public void SetActiveSendTab(int _index)
    {
        if (_index >= 0 &&
            _index < sendBaseTabs.Length &&
            sendBaseTabs[_index].color == tabDisabledColour)
        {
            // Returns without UpdateResourceControllers, unlike the goto paths below.
            return;
        }

        if (_index == activeSendTab)
            goto DONE;

        // Out-of-range indices only rebind; negative ones fall through to the clamp.
        if (_index >= sendBaseTabs.Length)
            goto DONE;

        if (_index == activeReceiveTab)
        {
            //Set currently selected receive tab to idle
            if (activeSendTab > -1)
            {
                sendBaseTabs[activeSendTab].color = tabIdleColour;
                receiveBaseTabs[activeSendTab].color = tabIdleColour;
            }

            //Swap tabs
            int oldSendTab = activeSendTab;
            activeSendTab = _index;
            // The nested call returns staged amounts to the old sender before rebinding, and idles
            // both colours of its old receive tab, which is this new send tab, so the colours
            // below must be set after it returns. With no old sender (-1) the receiver clamps to
            // tab 0.
            SetActiveReceiveTab(oldSendTab);

            sendBaseTabs[activeSendTab].color = tabSelectedColour;
            receiveBaseTabs[activeSendTab].color = tabDisabledColour;

            ResetSendAmounts();
            changeTabsAudio.Play();
        }
        else
        {
            //Clamp to an acceptable value
            if (_index < 0)
                _index = 0;
            if (_index >= sendBaseTabs.Length)
                _index = sendBaseTabs.Length - 1;

            //Disable current tab
            if (activeSendTab > -1)
            {
                sendBaseTabs[activeSendTab].color = tabIdleColour;
                receiveBaseTabs[activeSendTab].color = tabIdleColour;
            }
            activeSendTab = _index;
            sendBaseTabs[activeSendTab].color = tabSelectedColour;
            receiveBaseTabs[activeSendTab].color = tabDisabledColour;
            ResetSendAmounts();
            changeTabsAudio.Play();
        }

        DONE:
        UpdateResourceControllers();
    }
    /// <summary>
    /// Mirrors SetActiveSendTab for the receive row, except that reselecting the current tab or
    /// giving an out-of-range index returns without rebinding, and sound plays only through the
    /// nested SetActiveSendTab in the swap path.
    /// </summary>
    public void SetActiveReceiveTab(int _index)
    {
        if (_index >= 0 &&
            _index < receiveBaseTabs.Length &&
            receiveBaseTabs[_index].color == tabDisabledColour)
        {
            return;
        }

        if (_index == activeReceiveTab)
            return;

        if (_index >= receiveBaseTabs.Length)
            goto DONE;

        if (_index == activeSendTab)
        {
            //Set currently selected receive tab to idle
            if (activeReceiveTab > -1)
            {
                receiveBaseTabs[activeReceiveTab].color = tabIdleColour;
                sendBaseTabs[activeReceiveTab].color = tabIdleColour;
            }

            //Swap tabs
            int oldReceiveTab = activeReceiveTab;
            activeReceiveTab = _index;
            // Gives the old receiver to the send side; the new tab's colours follow because this
            // call idles them.
            SetActiveSendTab(oldReceiveTab);

            receiveBaseTabs[activeReceiveTab].color = tabSelectedColour;
            sendBaseTabs[activeReceiveTab].color = tabDisabledColour;

            ResetSendAmounts();
            UpdateResourceControllers();
        }
        else
        {
            //Clamp to an acceptable value
            if (_index < 0)
                _index = 0;
            if (_index >= receiveBaseTabs.Length)
                _index = receiveBaseTabs.Length - 1;

            //Disable current tab
            if (activeReceiveTab > -1)
            {
                receiveBaseTabs[activeReceiveTab].color = tabIdleColour;
                sendBaseTabs[activeReceiveTab].color = tabIdleColour;
            }
            activeReceiveTab = _index;
            receiveBaseTabs[activeReceiveTab].color = tabSelectedColour;
            sendBaseTabs[activeReceiveTab].color = tabDisabledColour;
            ResetSendAmounts();
            UpdateResourceControllers();
        }

        DONE:;
    }
    /// <summary>
    /// The step is percentPerClick of the sender's capacity, capped by the sender's stock and by
    /// the room left at the receiver after its stock and the staged amount. Example: step 50,
    /// sender holding 30, receiver at 180 of 200 with nothing staged gives min(50, 30) = 30, then
    /// 200 - 180 = 20.
    /// </summary>
    public void IncreaseMetal()
    {
        if (receiveResources != null)
        {
            int amount = Mathf.FloorToInt(percentPerClick * sendResources.GetMaxResourceCount(ResourceType.METAL));
            amount = Mathf.Min(amount, sendResources.GetCurResourceCount(ResourceType.METAL));

            if (amount + receiveResources.GetCurResourceCount(ResourceType.METAL) + metalToSend > receiveResources.GetMaxResourceCount(ResourceType.METAL))
            {
                amount = receiveResources.GetMaxResourceCount(ResourceType.METAL) - (metalToSend + receiveResources.GetCurResourceCount(ResourceType.METAL));
            }
            // When stock plus staged already exceeds the receiver's capacity the cap goes
            // negative; zero stops the subtraction below from adding to the sender.
            if (amount < 0)
                amount = 0;

            sendResources.ModResource(ResourceType.METAL, -amount);

            metalToSend += amount;
            // Shows the receiver's projected fill, stock plus staged over capacity; bar slots are
            // silica 0, metal 1, deuterium 2, food 3.
            toSendBars[1].fillAmount = (receiveResources.GetCurResourceCount(ResourceType.METAL) + metalToSend) / (float)receiveResources.GetMaxResourceCount(ResourceType.METAL);
            increaseResourceAudio.Play();
        }
    }
    /// <summary>
    /// The step is sized from the sender's capacity as in IncreaseMetal but capped at the staged
    /// amount: 50 per click with 30 staged returns 30.
    /// </summary>
    public void DecreaseMetal()
    {
        if (metalToSend > 0)
        {
            int amount = Mathf.FloorToInt(percentPerClick * sendResources.GetMaxResourceCount(ResourceType.METAL));
            amount = Mathf.Min(amount, metalToSend);

            sendResources.ModResource(ResourceType.METAL, amount);

            metalToSend -= amount;
            toSendBars[1].fillAmount = (receiveResources.GetCurResourceCount(ResourceType.METAL) + metalToSend) / (float)receiveResources.GetMaxResourceCount(ResourceType.METAL);
            decreaseResourceAudio.Play();
        }
    }
    /// <summary>
    /// Same capping as IncreaseMetal, with projected fill on bar 0.
    /// </summary>
    public void IncreaseSilica()
    {
        int amount = Mathf.FloorToInt(percentPerClick * sendResources.GetMaxResourceCount(ResourceType.SILICA));
        amount = Mathf.Min(amount, sendResources.GetCurResourceCount(ResourceType.SILICA));

        if (amount + receiveResources.GetCurResourceCount(ResourceType.SILICA) + silicaToSend > receiveResources.GetMaxResourceCount(ResourceType.SILICA))
        {
            amount = receiveResources.GetMaxResourceCount(ResourceType.SILICA) - (silicaToSend + receiveResources.GetCurResourceCount(ResourceType.SILICA));
        }
        if (amount < 0)
            amount = 0;

        sendResources.ModResource(ResourceType.SILICA, -amount);

        silicaToSend += amount;
        toSendBars[0].fillAmount = (receiveResources.GetCurResourceCount(ResourceType.SILICA) + silicaToSend) / (float)receiveResources.GetMaxResourceCount(ResourceType.SILICA);
        increaseResourceAudio.Play();
    }
    /// <summary>
    /// Returns silica to the sender the same way DecreaseMetal does.
    /// </summary>
    public void DecreaseSilica()
    {
        if (silicaToSend > 0)
        {
            int amount = Mathf.FloorToInt(percentPerClick * sendResources.GetMaxResourceCount(ResourceType.SILICA));
            amount = Mathf.Min(amount, silicaToSend);

            sendResources.ModResource(ResourceType.SILICA, amount);

            silicaToSend -= amount;
            toSendBars[0].fillAmount = (receiveResources.GetCurResourceCount(ResourceType.SILICA) + silicaToSend) / (float)receiveResources.GetMaxResourceCount(ResourceType.SILICA);
            decreaseResourceAudio.Play();
        }
    }

    /// <summary>
    /// Deuterium version of the increase step, projected fill on bar 2.
    /// </summary>
    public void IncreaseDeuterium()
    {
        int amount = Mathf.FloorToInt(percentPerClick * sendResources.GetMaxResourceCount(ResourceType.DEUTERIUM));
        amount = Mathf.Min(amount, sendResources.GetCurResourceCount(ResourceType.DEUTERIUM));

        if (amount + receiveResources.GetCurResourceCount(ResourceType.DEUTERIUM) + deuteriumToSend > receiveResources.GetMaxResourceCount(ResourceType.DEUTERIUM))
        {
            amount = receiveResources.GetMaxResourceCount(ResourceType.DEUTERIUM) - (deuteriumToSend + receiveResources.GetCurResourceCount(ResourceType.DEUTERIUM));
        }
        if (amount < 0)
            amount = 0;

        sendResources.ModResource(ResourceType.DEUTERIUM, -amount);

        deuteriumToSend += amount;
        toSendBars[2].fillAmount = (receiveResources.GetCurResourceCount(ResourceType.DEUTERIUM) + deuteriumToSend) / (float)receiveResources.GetMaxResourceCount(ResourceType.DEUTERIUM);
        increaseResourceAudio.Play();
    }
    public void DecreaseDeuterium()
    {
        if (deuteriumToSend > 0)
        {
            int amount = Mathf.FloorToInt(percentPerClick * sendResources.GetMaxResourceCount(ResourceType.DEUTERIUM));
            amount = Mathf.Min(amount, deuteriumToSend);

            sendResources.ModResource(ResourceType.DEUTERIUM, amount);

            deuteriumToSend -= amount;
            toSendBars[2].fillAmount = (receiveResources.GetCurResourceCount(ResourceType.DEUTERIUM) + deuteriumToSend) / (float)receiveResources.GetMaxResourceCount(ResourceType.DEUTERIUM);
            decreaseResourceAudio.Play();
        }
    }

    /// <summary>
    /// Food version of the increase step, projected fill on bar 3.
    /// </summary>
    public void IncreaseFood()
    {
        int amount = Mathf.FloorToInt(percentPerClick * sendResources.GetMaxResourceCount(ResourceType.FOODWATER));
        amount = Mathf.Min(amount, sendResources.GetCurResourceCount(ResourceType.FOODWATER));

        if (amount + receiveResources.GetCurResourceCount(ResourceType.FOODWATER) + foodToSend > receiveResources.GetMaxResourceCount(ResourceType.FOODWATER))
        {
            amount = receiveResources.GetMaxResourceCount(ResourceType.FOODWATER) - (foodToSend + receiveResources.GetCurResourceCount(ResourceType.FOODWATER));
        }
        if (amount < 0)
            amount = 0;

        sendResources.ModResource(ResourceType.FOODWATER, -amount);

        foodToSend += amount;
        toSendBars[3].fillAmount = (receiveResources.GetCurResourceCount(ResourceType.FOODWATER) + foodToSend) / (float)receiveResources.GetMaxResourceCount(ResourceType.FOODWATER);
        increaseResourceAudio.Play();
    }
    /// <summary>
    /// Gives food back to the sender, capped at the staged amount.
    /// </summary>
    public void DecreaseFood()
    {
        if (foodToSend > 0)
        {
            int amount = Mathf.FloorToInt(percentPerClick * sendResources.GetMaxResourceCount(ResourceType.FOODWATER));
            amount = Mathf.Min(amount, foodToSend);

            sendResources.ModResource(ResourceType.FOODWATER, amount);

            foodToSend -= amount;
            toSendBars[3].fillAmount = (receiveResources.GetCurResourceCount(ResourceType.FOODWATER) + foodToSend) / (float)receiveResources.GetMaxResourceCount(ResourceType.FOODWATER);
            decreaseResourceAudio.Play();
        }
    }
}
