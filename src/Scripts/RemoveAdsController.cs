/*
 * Drives the remove-ads button. Start labels it purchased and disables it if ads are already
 * removed; otherwise it shows the localized price of the remove_ads or removeAds product and
 * enables the button only when that product exists. Update relabels it once ads become removed
 * later, and AttemptPurchase sends the stored ID to PelbeBexIAP.StartPurchase.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class RemoveAdsController : MonoBehaviour
{
    public Text buttonLabel;
    public Button button;

    private PelbeBexIAP iap;
    private DynamicTranslationController translator;

    private string id;

    private bool adsEnabled;

    // Start is called before the first frame update
    void Start()
    {
        iap = FindObjectOfType<PelbeBexIAP>();
        translator = FindObjectOfType<DynamicTranslationController>();

        adsEnabled = !GlobalEventManager.HasRemovedAds();

        if (GlobalEventManager.HasRemovedAds())
        {
            buttonLabel.text = translator.GetText("purchased");
            button.interactable = false;
        }
        else
        {
            bool foundProduct = false;
            Product[] products = iap.GetProducts();

            // GetProducts returns null until IAP has initialized; the loop then runs zero times
            // and the button stays disabled.
            for (int i = 0; products != null && i < products.Length; i++)
            {
                //Android ID: remove_ads, iOS ID: removeAds
                if (products[i].definition.id == "removeAds" || products[i].definition.id == "remove_ads")
                {
                    foundProduct = true;

                    buttonLabel.text = products[i].metadata.localizedPriceString;
                    id = products[i].definition.id;
                    break;
                }
            }

            button.interactable = foundProduct;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Clearing adsEnabled makes this relabel happen only once.
        if (adsEnabled && GlobalEventManager.HasRemovedAds())
        {
            adsEnabled = false;
            buttonLabel.text = translator.GetText("purchased");
        }
    }

    /// <summary>
    /// Attempts to make a purchase for Ads removal.
    /// </summary>
    public void AttemptPurchase()
    {
        iap.StartPurchase(id);

        button.interactable = false;
    }
}
