/*
 * Sells metal and silica for premium currency, either as a flat pack of 100 of each or as a share
 * of the capacity missing on the ResourceController found in the scene. ShowResourceStore prices
 * the flat pack and three fill tiers, at 25%, 50% and 100% of the gap, for display. The purchase
 * methods compute the price again when buying, so a charge can differ from its label if stocks
 * change while the overlay is open. When the spend fails, the premium store opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceStoreController : MonoBehaviour {

    public Text[] fillLabels;
    public Text[] metalLabels;
    public Text[] silicaLabels;
    public Button[] purchaseButtons;
    public Text fixedPriceLabel;

    ResourceController resourceController;
    UIController uiController;
    PremiumStoreController storeController;
    GameParameters gameParams;

    // Use this for initialization
    void Start () {
        resourceController = FindObjectOfType<ResourceController>();
        uiController = FindObjectOfType<UIController>();
        storeController = FindObjectOfType<PremiumStoreController>();
        gameParams = FindObjectOfType<ParametersManager>().GetParameters();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ShowResourceStore()
    {
        int maxMetal = resourceController.GetMaxResourceCount(ResourceType.METAL);
        int curMetal = resourceController.GetCurResourceCount(ResourceType.METAL);
        int maxSil = resourceController.GetMaxResourceCount(ResourceType.SILICA);
        int curSil = resourceController.GetCurResourceCount(ResourceType.SILICA);

        // 200 is the 100 metal plus 100 silica the pack grants; with premium_perMetal 30 the price
        // is ceil(6.67) = 7.
        fixedPriceLabel.text = "" + Mathf.CeilToInt(200.0f / gameParams.premium_perMetal);
        // The flat pack stays usable unless metal and silica are both full.
        purchaseButtons[0].interactable = !(curMetal == maxMetal && curSil == maxSil);

        // Each tier is a floored share of the missing amount, kept at 0 or more when stock exceeds
        // capacity, priced at ceil((metal + silica) / premium_perMetal). Example: 400 metal and 0
        // silica missing gives 100 and 0 at 25%, costing ceil(100 / 30) = 4.
        int metalToAdd = Mathf.FloorToInt((maxMetal - curMetal) * 0.25f);
        if (metalToAdd < 0)
            metalToAdd = 0;
        int silToAdd = Mathf.FloorToInt((maxSil - curSil) * 0.25f);
        if (silToAdd < 0)
            silToAdd = 0;

        fillLabels[0].text = "" + Mathf.CeilToInt((metalToAdd+silToAdd) / (float)gameParams.premium_perMetal);
        metalLabels[0].text = "" + metalToAdd;
        silicaLabels[0].text = "" + silToAdd;

        // A tier button is usable only if the tier would add something.
        purchaseButtons[1].interactable = (metalToAdd > 0 || silToAdd > 0);

        metalToAdd = Mathf.FloorToInt((maxMetal - curMetal) * 0.5f);
        if (metalToAdd < 0)
            metalToAdd = 0;
        silToAdd = Mathf.FloorToInt((maxSil - curSil) * 0.5f);
        if (silToAdd < 0)
            silToAdd = 0;

        fillLabels[1].text = "" + Mathf.CeilToInt((metalToAdd + silToAdd) / (float)gameParams.premium_perMetal);
        metalLabels[1].text = "" + metalToAdd;
        silicaLabels[1].text = "" + silToAdd;

        purchaseButtons[2].interactable = (metalToAdd > 0 || silToAdd > 0);

        metalToAdd = maxMetal - curMetal;
        if (metalToAdd < 0)
            metalToAdd = 0;
        silToAdd = maxSil - curSil;
        if (silToAdd < 0)
            silToAdd = 0;

        fillLabels[2].text = "" + Mathf.CeilToInt((metalToAdd + silToAdd) / (float)gameParams.premium_perMetal);
        metalLabels[2].text = "" + metalToAdd;
        silicaLabels[2].text = "" + silToAdd;

        purchaseButtons[3].interactable = (metalToAdd > 0 || silToAdd > 0);

        uiController.ShowStateAsOverlay("ResourceStoreOverlay");
    }

    public void Hide()
    {
        uiController.HideOverlay("ResourceStoreOverlay");
    }

    /// <summary>
    /// Resources are granted only after the spend succeeds.
    /// </summary>
    public void PurchaseFlat()
    {
        if(PremiumCurrencyController.SpendAmount(Mathf.CeilToInt(200.0f / gameParams.premium_perMetal)))
        {
            resourceController.ModResource(ResourceType.METAL, 100);
            resourceController.ModResource(ResourceType.SILICA, 100);

            //Log Analytics
            if(GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Synthium")
                .SetEventAction("Spent")
                .SetEventLabel("Flat Resource Pack"));
            }
        }
        else
        {
            storeController.ShowStore();
        }
    }

    public void PurchasePercent(float _percent)
    {
        int maxMetal = resourceController.GetMaxResourceCount(ResourceType.METAL);
        int curMetal = resourceController.GetCurResourceCount(ResourceType.METAL);
        int maxSil = resourceController.GetMaxResourceCount(ResourceType.SILICA);
        int curSil = resourceController.GetCurResourceCount(ResourceType.SILICA);

        // Computed from current stock rather than read from the labels: 0.5 with 400 metal and 200
        // silica missing adds 200 and 100.
        int metalToAdd = Mathf.FloorToInt((maxMetal - curMetal) * _percent);
        int silToAdd = Mathf.FloorToInt((maxSil - curSil) * _percent);

        int totalTon = Mathf.CeilToInt((metalToAdd + silToAdd) / (float)gameParams.premium_perMetal);

        if (PremiumCurrencyController.SpendAmount(totalTon))
        {
            resourceController.ModResource(ResourceType.METAL, metalToAdd);
            resourceController.ModResource(ResourceType.SILICA, silToAdd);

            //Log with Google Analytics
            if (GoogleAnalyticsV4.instance != null)
            {
                // The event value is the percent as a whole number, so 0.5 logs 50.
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Synthium")
                .SetEventAction("Spent")
                .SetEventLabel("Fill Resources")
                .SetEventValue((long)(_percent * 100)));
            }
        }
        else
        {
            storeController.ShowStore();
        }
    }
}
