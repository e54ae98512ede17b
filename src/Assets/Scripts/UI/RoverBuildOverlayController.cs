/*
 * Lets the player spend metal and silica to build a rover at a chosen garage. Display stores the
 * garage and opens the overlay. Each purchase method checks both resources against its tier's
 * cost, deducts them, asks the stored garage to build, refreshes the rover view and closes the
 * overlay, so Display must run first.
 */
using UnityEngine;

public class RoverBuildOverlayController : MonoBehaviour
{

    private RoverGarageController activeGarage;
    private UIController uiController;
    private ResourceController resourceController;
    private RoverViewController roverView;

    private void Start()
    {
        // Collaborators are looked up once by type when the object starts.
        uiController = FindObjectOfType<UIController>();
        resourceController = FindObjectOfType<ResourceController>();
        roverView = FindObjectOfType<RoverViewController>();
    }

    private void Update()
    {
    }

    public void Display(RoverGarageController _garage)
    {
        // Calling Display again replaces the garage that later purchases use.
        activeGarage = _garage;
        uiController.ShowStateAsOverlay("RoverBuildOverlay");
    }

    public void Hide()
    {
        uiController.HideOverlay("RoverBuildOverlay");
    }

    public void PurchaseLightRover()
    {
        // Both counts are checked before anything is deducted, so with 600 of each, the light tier
        // (500) goes through while the medium tier (750) changes nothing.
        if(resourceController.GetCurResourceCount(ResourceType.METAL, false) >= 500 &&
           resourceController.GetCurResourceCount(ResourceType.SILICA, false) >= 500)
        {
            resourceController.ModResource(ResourceType.METAL, -500, true);
            resourceController.ModResource(ResourceType.SILICA, -500, true);

            activeGarage.AttemptBuildNewRover();
            roverView.Refresh();

            // The overlay only closes after a successful purchase, so an unaffordable purchase
            // leaves it open.
            Hide();
        }
    }

    public void PurchaseMediumRover()
    {
        if (resourceController.GetCurResourceCount(ResourceType.METAL, false) >= 750 &&
           resourceController.GetCurResourceCount(ResourceType.SILICA, false) >= 750)
        {
            resourceController.ModResource(ResourceType.METAL, -750, true);
            resourceController.ModResource(ResourceType.SILICA, -750, true);

            activeGarage.AttemptBuildNewRover();
            roverView.Refresh();

            Hide();
        }
    }

    public void PurchaseHeavyRover()
    {
        if(resourceController.GetCurResourceCount(ResourceType.METAL, false) >= 1200 &&
           resourceController.GetCurResourceCount(ResourceType.SILICA, false) >= 1200)
        {
            resourceController.ModResource(ResourceType.METAL, -1200, true);
            resourceController.ModResource(ResourceType.SILICA, -1200, true);

            activeGarage.AttemptBuildNewRover();
            roverView.Refresh();

            Hide();
        }
    }
}
