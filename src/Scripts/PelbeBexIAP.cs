using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.SceneManagement;

/// <summary>
/// Manager class for handling in-app purchases via Unity IAP. Must be placed on the same game object
/// as a DynamicTranslationController component.
/// </summary>
public class PelbeBexIAP : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Array of Android product IDs available for purchase. This should match the iOS array.
    /// </summary>
    public string[] androidProductIDs;
    /// <summary>
    /// Array of Android non-consumable product IDs. This should match the iOS array.
    /// </summary>
    public string[] androidNonConsumableIDs;
    /// <summary>
    /// Array of iOS product IDs available for purchase. This should match the Android array.
    /// </summary>
    public string[] iosProductIDs;
    /// <summary>
    /// Array of iOS non-consumable product IDs. This should match the Android array.
    /// </summary>
    public string[] iosNonConsumableIDs;

    private IStoreController storeController;
    private IAppleExtensions appleExtensions;
    private int[] salesValues;
    private bool purchaseInProgress;
    private bool hasSale;
    private DynamicTranslationController translator;

    private static bool instanceExists;

    // Validation
    private CrossPlatformValidator validator;

    // Initialization
    // Start is called before the first frame update
    public void Start()
    {
        if (instanceExists)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        instanceExists = true;

        translator = GetComponent<DynamicTranslationController>();

        validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

        //Start the purchasing system.
        InitializePurchasing();
    }

    /// <summary>
    /// Function to begin the purchase initialization process with Unity IAP.
    /// </summary>
    public void InitializePurchasing()
    {
        //Create the new Unity IAP purchasing module
        var module = StandardPurchasingModule.Instance();

        //Create the builder for configuration options.
        var builder = ConfigurationBuilder.Instance(module);

        for (int i = 0; i < androidProductIDs.Length; i++)
        {
            builder.AddProduct(androidProductIDs[i], ProductType.Consumable);
        }

        for (int i = 0; i < androidNonConsumableIDs.Length; i++)
        {
            builder.AddProduct(androidNonConsumableIDs[i], ProductType.NonConsumable);
        }

        //Initialize Unity IAP
        UnityPurchasing.Initialize(this, builder);
    }

    private void Update()
    {
        if (hasSale)
        {
            string curScene = SceneManager.GetActiveScene().name;
            if (curScene == "PlanetScene")
            {
                hasSale = false;
                FindObjectOfType<UIController>().ShowStateAsOverlay("SalePopup");
            }
        }
    }

    /// <summary>
    /// Function to begin a purchasing a consumable or nonconsumable IAP.
    /// </summary>
    public void StartPurchase(string _id)
    {
        //If we're not already mid-transaction, and we're initialized...
        if (!purchaseInProgress && storeController != null)
        {
            Product product = storeController.products.WithID(_id);

            // Only continue with transaction if target item exists and is purchasable
            if (product != null && product.availableToPurchase)
            {
                purchaseInProgress = true;
                storeController.InitiatePurchase(product);
            }
        }
    }
    
    public void RestorePurchases()
    {
        // Restore previously purchased transactions via the Apple extensions.
        if (appleExtensions != null)
        {
            appleExtensions.RestoreTransactions(OnTransactionsRestored);
        }
    }

    /// <summary>
    /// Determines whether or not this IAP class has been intialized.
    /// </summary>
    /// <returns><c>true</c>, if initialized was ised, <c>false</c> otherwise.</returns>
    public bool IsInitialized()
    {
        return storeController != null;
    }

    /// <summary>
    /// Gets the list of available Product objects.
    /// </summary>
    /// <returns>The products.</returns>
    public Product[] GetProducts()
    {
        if (storeController == null) { return null; }

        Product[] products = storeController.products.all;
        return products;
    }

    /// <summary>
    /// Gets the localized price string of the selected product by its ID.
    /// </summary>
    /// <returns>The price string.</returns>
    /// <param name="_id">Product ID.</param>
    public string GetPriceString(string _id)
    {
        if (storeController != null)
        {
            for (int i = 0; i < storeController.products.all.Length; i++)
            {
                if (storeController.products.all[i].definition.id == _id)
                {
                    return storeController.products.all[i].metadata.localizedPriceString;
                }
            }
        }
        return "$--";
    }

    //Listener functions
    /// <summary>
    /// Function called when Unity IAP has completed successfully. We store the returned objects for controller and extension providers.
    /// </summary>
    /// <param name="_controller">The returned IStoreController object.</param>
    /// <param name="_extensions">The returned IExtensionProvider object.</param>
    public void OnInitialized(IStoreController _controller, IExtensionProvider _extensions)
    {
        storeController = _controller;

        appleExtensions = _extensions.GetExtension<IAppleExtensions>();

        string[] productIDs = new string[storeController.products.all.Length];
        salesValues = new int[storeController.products.all.Length];

        for (int i = 0; i < storeController.products.all.Length; i++)
        {
            productIDs[i] = storeController.products.all[i].definition.id;

            if (storeController.products.all[i].hasReceipt)
            {
                if (storeController.products.all[i].definition.id.Contains("ads"))
                {
                    GlobalEventManager.SetAdsRemoved(true);
                }
            }
        }

        string saleData = FindObjectOfType<SproutManager>().GetSalesNumbers(productIDs);
        hasSale = false;

        if (saleData.Length > 0)
        {
            string[] salesNumbers = saleData.Split(',');

            for (int i = 0; i < salesNumbers.Length; i++)
            {
                int.TryParse(salesNumbers[i], out salesValues[i]);

                if (salesValues[i] > 0)
                {
                    hasSale = true;
                }
            }
        }

        //Listen for deferred (Ask-To-Buy) purchases.
        appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
    }

    /// <summary>
    /// Function called when Unity IAP encounters a fatal error and cannot proceed.
    /// </summary>
    /// <param name="error">Reason for init failure.</param>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        //Not much to do here, IAP will be inaccessible (probably because no network connection or GooglePlay/iTunes login).
    }

    /// <summary>
    /// Returns the % of sale based on product index.
    /// </summary>
    /// <returns>The sale value.</returns>
    /// <param name="_index">Index.</param>
    public int GetSaleValue(int _index)
    {
        if (salesValues == null) { return 0; }
        if (_index >= salesValues.Length) { return 0; }

        return salesValues[_index];
    }

    /// <summary>
    /// Version of ProcessPurchase that accepts a purchase event argument and processes that purchase.
    /// </summary>
    /// <param name="_args">Returned purchase event object.</param>
    /// <returns>Success status.</returns>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _args)
    {
        //If we are running on Android, iOS or macOS, validate the purchase to make sure it's real.
        purchaseInProgress = false;

        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            try
            {
                validator.Validate(_args.purchasedProduct.receipt);
            }
            catch (IAPSecurityException)
            {
                return PurchaseProcessingResult.Complete;
            }
        }

        //Trigger reward screen from purchase
        PremiumRewardScreen display = FindObjectOfType<PremiumRewardScreen>();

        bool showSale = false;
        int amount = 0;

        //The purchase has been validated. Now process the in-game reward for the purchase.
        if (_args.purchasedProduct.definition.id == "synthium_package_1" || _args.purchasedProduct.definition.id == "synthiumPack1")
        {
            amount = Mathf.FloorToInt(100f * (1f + (salesValues[0] / 100f)));
            showSale = salesValues[0] > 0;
        }
        else if (_args.purchasedProduct.definition.id == "synthium_package_2" || _args.purchasedProduct.definition.id == "synthiumPack2")
        {
            amount = Mathf.FloorToInt(500f * (1f + (salesValues[1] / 100f)));
            showSale = salesValues[1] > 0;
        }
        else if (_args.purchasedProduct.definition.id == "synthium_package_3" || _args.purchasedProduct.definition.id == "synthiumPack3")
        {
            amount = Mathf.FloorToInt(1200f * (1f + (salesValues[2] / 100f)));
            showSale = salesValues[2] > 0;
        }
        else if (_args.purchasedProduct.definition.id == "synthium_package_4" || _args.purchasedProduct.definition.id == "synthiumPack4")
        {
            amount = Mathf.FloorToInt(2500f * (1f + (salesValues[3] / 100f)));
            showSale = salesValues[3] > 0;
        }
        else if (_args.purchasedProduct.definition.id == "synthium_package_5" || _args.purchasedProduct.definition.id == "synthiumPack5")
        {
            amount = Mathf.FloorToInt(6500f * (1f + (salesValues[4] / 100f)));
            showSale = salesValues[4] > 0;
        }
        else if (_args.purchasedProduct.definition.id == "remove_ads" || _args.purchasedProduct.definition.id == "removeAds" ||
            _args.purchasedProduct.definition.id == "remove_ads_1" || _args.purchasedProduct.definition.id == "removeAds1")
        {
            showSale = salesValues[5] > 0;
            //Disable interstitials in the GlobalEventManager.
            GlobalEventManager.SetAdsRemoved(true);

            //Send to reward screen as well.
            if (display != null)
            {
                display.Show(translator.GetText("ads_removed"));
            }
        }

        //Show how much we received from the purchase.
        if (amount > 0)
        {
            PremiumCurrencyController.IncreaseAmount(amount);

            if (display != null)
            {
                display.Show(amount);
            }
        }

        if (showSale)
        {
            FindObjectOfType<SproutManager>().ReportSale(_args.purchasedProduct.definition.id);
        }

        //Send analytics notification
        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                                                .SetEventCategory("Synthium")
                                                .SetEventAction("Purchased")
                                                .SetEventLabel(_args.purchasedProduct.definition.id));
        }

        PremiumStoreController refresh = FindObjectOfType<PremiumStoreController>();

        if (refresh != null)
        {
            refresh.Refresh();
        }

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Function called when a purchase fails to complete.
    /// </summary>
    /// <param name="product">The in-app product that is associated with the transaction.</param>
    /// <param name="reason">The UnityEngine.Purchasing.PurchaseFailureReason value specifying the reason for the failure.</param>
    public void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail.
        // Consider sharing this reason with the user to guide their troubleshooting actions.
        purchaseInProgress = false;

        Debug.Log(_reason);
    }

    /// <summary>
    /// Callback for attempetd restoration of transactions via iOS extensions.
    /// </summary>
    /// <param name="success">Success status.</param>
    private void OnTransactionsRestored(bool success)
    {
        Debug.Log("Transactions restored.");
    }

    /// <summary>
    /// Function called when Apple Local Receipt Validation hits a potential purchase triggered by Ask-To-Buy.
    /// </summary>
    /// <param name="_product">The model product invloved in the purchasing operation.</param>
    void OnDeferred(Product _product)
    {
    }
}
