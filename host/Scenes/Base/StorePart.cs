using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base's store part: the premium currency store, the resource store, the purchase thank-you
/// screen and the remove-ads button in the settings. The purchases go through the PelbeBexIAP kept
/// from the main menu.
/// </summary>
public static partial class BaseScene
{
	const int PREMIUM_PACKS = 5;

	static partial void BuildStore()
	{
		Transform hud = Object.FindObjectOfType<UIController>().startState.display.transform;

		// Premium currency store: a button a pack, its price and its sale
		UIState premiumState = SceneKit.State("PremiumStoreOverlay", Canvas);
		PremiumStoreController premium = premiumState.gameObject.AddComponent<PremiumStoreController>();
		Transform premiumDisplay = premiumState.display.transform;
		premium.balanceLabel.transform.SetParent(premiumDisplay, false);
		premium.priceLabels = new Text[PREMIUM_PACKS];
		premium.saleLabels = new Text[PREMIUM_PACKS];
		for (int i = 0; i < PREMIUM_PACKS; i++)
		{
			Button pack = SceneKit.Add<Button>("Pack" + (i + 1), premiumDisplay);
			pack.onClick.AddPersistentListener(premium, "Purchase", i);
			premium.priceLabels[i] = SceneKit.Label("Price", pack.transform, "$--");
			premium.saleLabels[i] = SceneKit.Label("Sale", pack.transform, "");
		}
		SceneKit.Add<Button>("CloseButton", premiumDisplay).onClick.AddPersistentListener(premium, "Hide");
		SceneKit.Add<Button>("PremiumStoreButton", hud).onClick.AddPersistentListener(premium, "ShowStore");

		// Thank-you screen after a purchase
		UIState rewardState = SceneKit.State("PremiumPurchaseRewardScreen", Canvas);
		PremiumRewardScreen reward = SceneKit.Add<PremiumRewardScreen>("PremiumRewardScreen", Canvas);
		reward.rewardLabel.transform.SetParent(rewardState.display.transform, false);
		SceneKit.Add<Button>("OkButton", rewardState.display.transform).onClick.AddPersistentListener(reward, "Hide");

		// Resource store: a flat pack, then a quarter, half or all of the missing metal and silica
		UIState resourceState = SceneKit.State("ResourceStoreOverlay", Canvas);
		ResourceStoreController resources = resourceState.gameObject.AddComponent<ResourceStoreController>();
		Transform resourceDisplay = resourceState.display.transform;
		resources.fillLabels = new Text[3];
		resources.metalLabels = new Text[3];
		resources.silicaLabels = new Text[3];
		resources.purchaseButtons = new Button[4];
		resources.purchaseButtons[0] = SceneKit.Add<Button>("FlatButton", resourceDisplay);
		resources.purchaseButtons[0].onClick.AddPersistentListener(resources, "PurchaseFlat");
		resources.fixedPriceLabel.transform.SetParent(resources.purchaseButtons[0].transform, false);
		float[] shares = { 0.25f, 0.5f, 1f };
		for (int i = 0; i < shares.Length; i++)
		{
			Button fill = SceneKit.Add<Button>("FillButton" + (i + 1), resourceDisplay);
			fill.onClick.AddPersistentListener(resources, "PurchasePercent", shares[i]);
			resources.purchaseButtons[i + 1] = fill;
			resources.fillLabels[i] = SceneKit.Label("Cost", fill.transform, "");
			resources.metalLabels[i] = SceneKit.Label("Metal", fill.transform, "");
			resources.silicaLabels[i] = SceneKit.Label("Silica", fill.transform, "");
		}
		SceneKit.Add<Button>("CloseButton", resourceDisplay).onClick.AddPersistentListener(resources, "Hide");
		SceneKit.Add<Button>("ResourceStoreButton", hud).onClick.AddPersistentListener(resources, "ShowResourceStore");

		// Remove ads, in the settings: the controller on the settings' state object, its button in the display
		UIState settings = Object.FindObjectOfType<SettingsController>().GetComponent<UIState>();
		RemoveAdsController removeAds = SceneKit.Add<RemoveAdsController>("RemoveAds", settings.transform);
		removeAds.button.transform.SetParent(settings.display.transform, false);
		removeAds.buttonLabel.transform.SetParent(removeAds.button.transform, false);
		removeAds.button.onClick.AddPersistentListener(removeAds, "AttemptPurchase");
	}
}
