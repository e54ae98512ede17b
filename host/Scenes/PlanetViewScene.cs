/*
 * Builds the planet view scene: a managers object with the game parameters, one resource
 * controller per base, the shipment manager and level loader, then a canvas with the planet state,
 * the trade overlay, the settings state and two store popups. Buttons pass a zero-based base index
 * to their targets, while labels and object names count from 1. BuildShipments creates the trade
 * overlay together with its tabs, bars and route buttons, and returns the controller that the
 * planet's trade button calls.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 1: the planet view. Each base's stockpile read from its save, the way into a base, resource
/// shipments between bases and the settings.
/// </summary>
public static class PlanetViewScene
{
	/// <summary>
	/// The two arrays are parallel: RESOURCE_NAMES[i] is the name used in object and method names
	/// for RESOURCES[i], so reordering one without the other breaks the wiring.
	/// </summary>
	static readonly string[] RESOURCE_NAMES = { "Metal", "Silica", "Deuterium", "Food" };
	static readonly ResourceType[] RESOURCES = { ResourceType.METAL, ResourceType.SILICA, ResourceType.DEUTERIUM, ResourceType.FOODWATER };

	public static void Build()
	{
		SceneKit.MainCamera();
		new GameObject("LanguageManager").AddComponent<LanguageManager>();
		GameObject managers = new GameObject("Managers");
		// The shipping times are written into the parameters object held by the ParametersManager,
		// as ranges: 600 to 1800 for a safe route and 120 to 600 for a dangerous one.
		GameParameters parameters = managers.AddComponent<ParametersManager>().parameters;
		parameters.shipping_minSafeTime = 600f;
		parameters.shipping_maxSafeTime = 1800f;
		parameters.shipping_minDangerTime = 120f;
		parameters.shipping_maxDangerTime = 600f;

		// One stockpile a base, filled from its save; a base not founded yet has nothing and no room
		PlanetViewController planetView = managers.AddComponent<PlanetViewController>();
		// The array is sized from BaseManager.MAX_BASES, and each slot gets its own root object
		// named Base1Resources, Base2Resources and so on.
		planetView.baseResourceControllers = new ResourceController[BaseManager.MAX_BASES];
		for (int i = 0; i < BaseManager.MAX_BASES; i++)
		{
			planetView.baseResourceControllers[i] = new GameObject("Base" + (i + 1) + "Resources").AddComponent<ResourceController>();
		}
		managers.AddComponent<ResourceShipmentManager>();
		managers.AddComponent<LoadLevel>();

		Transform canvas = SceneKit.Obj("Canvas").transform;
		UIController uiController = SceneKit.Add<UIController>("UIController", canvas);
		UIState planet = SceneKit.State("PlanetView", canvas);
		// The planet state is the starting state, and the empty overlay list means no overlay
		// opens at start.
		uiController.startState = planet;
		uiController.startOverlays = new UIState[0];
		for (int i = 0; i < BaseManager.MAX_BASES; i++)
		{
			Button enter = SceneKit.Add<Button>("EnterBase" + (i + 1), planet.display.transform);
			// The button passes the zero-based index while its label counts from 1: with i = 0,
			// the object is EnterBase1, the label reads "Base 1" and the call is EnterBase(0).
			enter.onClick.AddPersistentListener(planetView, "EnterBase", i);
			SceneKit.Label("Label", enter.transform, "Base " + (i + 1));
		}

		ResourceShipmentOverlayController trade = BuildShipments(canvas);
		// The trade button opens the overlay with the argument 0.
		SceneKit.Add<Button>("TradeButton", planet.display.transform).onClick.AddPersistentListener(trade, "ShowResourceTrading", 0);

		UIState settings = SceneKit.State("Settings", canvas);
		SettingsPlanetViewController settingsController = settings.gameObject.AddComponent<SettingsPlanetViewController>();
		settingsController.activeLanguageColour = Color.white;
		settingsController.idleLanguageColour = Color.grey;
		// Each part's object is moved under the settings display, so hiding that state hides the
		// sliders and language buttons with it.
		foreach (Component part in new Component[] { settingsController.sensitivitySlider, settingsController.effectsSlider, settingsController.musicSlider, settingsController.frenchButton, settingsController.englishButton })
		{
			part.transform.SetParent(settings.display.transform, false);
		}
		settingsController.englishButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(settingsController, "ToEnglish");
		settingsController.frenchButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(settingsController, "ToFrench");
		SceneKit.Add<Button>("CloseButton", settings.display.transform).onClick.AddPersistentListener(settingsController, "HideSettings");
		SceneKit.Add<Button>("SettingsButton", planet.display.transform).onClick.AddPersistentListener(settingsController, "ShowSettings");

		// Store popups: the sale offer and the thanks for a purchase
		SceneKit.State("SalePopup", canvas);
		SceneKit.State("PremiumPurchaseRewardScreen", canvas).gameObject.AddComponent<PremiumRewardScreen>();
	}

	/// <summary>The "TradeResources" overlay: sender and receiver tabs, their stock, the amounts to send and the routes.</summary>
	static ResourceShipmentOverlayController BuildShipments(Transform _canvas)
	{
		UIState trade = SceneKit.State("TradeResources", _canvas);
		// The overlay sits on the same object as its UIState, which Tabs relies on when it calls
		// GetComponent<UIState>().
		ResourceShipmentOverlayController overlay = trade.gameObject.AddComponent<ResourceShipmentOverlayController>();
		overlay.resourceDisplay.transform.SetParent(trade.display.transform, false);
		overlay.routesDisplay.transform.SetParent(trade.display.transform, false);
		// The tab colours must be set before Tabs runs, because each tab copies tabIdleColour when
		// it is created.
		overlay.tabIdleColour = Color.grey;
		overlay.tabSelectedColour = Color.white;
		overlay.tabDisabledColour = Color.black;
		overlay.sendBaseTabs = Tabs(overlay, "SendTab", "SetActiveSendTab");
		overlay.receiveBaseTabs = Tabs(overlay, "ReceiveTab", "SetActiveReceiveTab");

		Transform amounts = overlay.resourceDisplay.transform;
		overlay.sendBars = new ResourceBarDisplay[RESOURCES.Length];
		overlay.sendLabels = new ResourceLabelDisplay[RESOURCES.Length];
		overlay.receiveBars = new ResourceBarDisplay[RESOURCES.Length];
		overlay.receiveLabels = new ResourceLabelDisplay[RESOURCES.Length];
		// Each resource gets a send bar and label, a receive bar and label, and increase and
		// decrease buttons whose method names are built from its name: for Metal, the buttons call
		// IncreaseMetal and DecreaseMetal.
		for (int i = 0; i < RESOURCES.Length; i++)
		{
			overlay.sendBars[i] = SceneKit.Add<ResourceBarDisplay>("Send" + RESOURCE_NAMES[i] + "Bar", amounts);
			overlay.sendBars[i].type = RESOURCES[i];
			overlay.sendLabels[i] = SceneKit.Add<ResourceLabelDisplay>("Send" + RESOURCE_NAMES[i], amounts);
			overlay.sendLabels[i].type = RESOURCES[i];
			overlay.receiveBars[i] = SceneKit.Add<ResourceBarDisplay>("Receive" + RESOURCE_NAMES[i] + "Bar", amounts);
			overlay.receiveBars[i].type = RESOURCES[i];
			overlay.receiveLabels[i] = SceneKit.Add<ResourceLabelDisplay>("Receive" + RESOURCE_NAMES[i], amounts);
			overlay.receiveLabels[i].type = RESOURCES[i];
			SceneKit.Add<Button>("Increase" + RESOURCE_NAMES[i] + "Button", amounts).onClick.AddPersistentListener(overlay, "Increase" + RESOURCE_NAMES[i]);
			SceneKit.Add<Button>("Decrease" + RESOURCE_NAMES[i] + "Button", amounts).onClick.AddPersistentListener(overlay, "Decrease" + RESOURCE_NAMES[i]);
		}

		// The receiver's fill once the load arrives: silica, metal, deuterium, food
		overlay.toSendBars = new Image[4];
		string[] toSend = { "Silica", "Metal", "Deuterium", "Food" };
		for (int i = 0; i < toSend.Length; i++)
		{
			overlay.toSendBars[i] = SceneKit.Add<Image>("ToSend" + toSend[i] + "Bar", amounts);
		}
		foreach (Text label in new[] { overlay.metalLabel, overlay.silicaLabel, overlay.deuteriumLabel, overlay.foodLabel })
		{
			label.transform.SetParent(amounts, false);
		}
		overlay.showRoutesButton.transform.SetParent(amounts, false);
		overlay.showRoutesButton.onClick.AddPersistentListener(overlay, "ShowRoutes");
		Button safe = SceneKit.Add<Button>("SafeRouteButton", overlay.routesDisplay.transform);
		safe.onClick.AddPersistentListener(overlay, "ChooseSafeRoute");
		// Each route label is moved inside its own route button.
		overlay.safeRouteLabel.transform.SetParent(safe.transform, false);
		Button danger = SceneKit.Add<Button>("DangerRouteButton", overlay.routesDisplay.transform);
		danger.onClick.AddPersistentListener(overlay, "ChooseDangerRoute");
		overlay.dangerRouteLabel.transform.SetParent(danger.transform, false);
		SceneKit.Add<Button>("CloseButton", trade.display.transform).onClick.AddPersistentListener(overlay, "Hide");
		return overlay;
	}

	/// <summary>One tab a base; tapping it picks that base.</summary>
	static Image[] Tabs(ResourceShipmentOverlayController _overlay, string _name, string _method)
	{
		// Tabs are made one per base under the overlay's display; each tab's button passes its
		// zero-based index, while its label counts from 1.
		Image[] tabs = new Image[BaseManager.MAX_BASES];
		for (int i = 0; i < tabs.Length; i++)
		{
			tabs[i] = SceneKit.Add<Image>(_name + (i + 1), _overlay.GetComponent<UIState>().display.transform);
			tabs[i].color = _overlay.tabIdleColour;
			tabs[i].gameObject.AddComponent<Button>().onClick.AddPersistentListener(_overlay, _method, i);
			SceneKit.Label("Label", tabs[i].transform, "Base " + (i + 1));
		}
		return tabs;
	}
}
