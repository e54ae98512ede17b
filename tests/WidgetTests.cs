/*
 * Scene tests that drive the game through text commands passed to Run and then read component
 * state to check preview colours, a flashing caution sign, a loading bar's fill and which screen
 * is showing. Each test first enters a scene, then issues commands, advancing frames between the
 * commands and the assertions.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The small shared pieces as the scenes use them: the preview's colours, the flashing cautions and the loading bar.
/// </summary>
public class WidgetTests : BaseSceneTest
{
	[Fact]
	public void APreviewOverABlockedCellTurnsItsFootprintAndArrowsToCantBuild()
	{
		EnterWithCommandCenter();
		Place("HabitatPrefab", 62, 62);
		SnapToMapGrid preview = Preview();
		SpriteRenderer footprint = preview.buildingModeGridDisplay.GetComponent<SpriteRenderer>();
		// Before any drag, the footprint has the can-build colour, so the later check shows that
		// the drag onto the placed habitat's cell caused the change.
		Assert.Equal(preview.canBuildColour, footprint.color);

		Run("drag " + At(62, 62) + " " + At(64, 64));
		Run("frames 1");
		Assert.Equal(preview.cantBuildColour, footprint.color);
		// The arrows child must match the footprint, so both renderers are checked.
		Assert.Equal(preview.cantBuildColour, footprint.transform.FindChild("Arrows").GetComponent<SpriteRenderer>().color);
	}

	[Fact]
	public void TheLowPowerCautionFlashes()
	{
		EnterWithCommandCenter();
		Run("call ResourceController.SetResource POWER 0");
		Run("frames 1");
		CautionDisplayManager cautions = Find<CautionDisplayManager>();
		Assert.True(cautions.IsCautionShowing(TipType.LOW_POWER));
		Image sign = cautions.cautionDisplays[(int)TipType.LOW_POWER].GetComponent<Image>();
		Run("frames 3");
		// Three frames later, the sign is no longer plain white, which counts as the flash having
		// started.
		Assert.NotEqual(Color.white, sign.color);
	}

	[Fact]
	public void TheLoadingBarFollowsTheMapTool()
	{
		StartGame();
		Run("call SceneManager.LoadScene 3");
		Run("frames 2");
		TerrainGenerator terrain = Find<TerrainGenerator>();
		Run("call TerrainGenerator.RegenSplat");
		Run("frames 1");
		// The splat map is laid out: the bar shows its share of the work
		Assert.Equal(0.6f, terrain.fillBar.fill.fillAmount);
	}

	[Fact]
	public void ScreensHiddenAllAtOnceFreeTheCameraAndShowAgain()
	{
		EnterBase();
		// A screen without an animation player hides without one
		new GameObject("PlainScreen").AddComponent<UIState>();
		Run("frames 2");

		Run("call CommunicationsViewController.ShowCommunications");
		Run("frames 1");
		Run("call UIController.ForceHideUI");
		// The pinch is made while the UI is force-hidden, and it must still reach the sky view.
		// The opposite pinch then undoes it before the next step.
		Run("pinch 960 540 -400");
		Assert.True(Find<PlayerController>().IsInSkyView());
		Run("pinch 960 540 400");

		Run("call UIController.HideAllUI");
		Run("frames 2");
		Run("call UIController.ShowState DefaultView");
		Run("frames 1");
		Assert.True(Showing("DefaultView"));
	}

	[Fact]
	public void ASelectionListBuiltAgainSkipsTheItemsItDroppedBefore()
	{
		EnterBase();
		Run("press SpecialistButton");
		Run("press RecruitButton");
		SelectionList list = Find<SpecialistRecruitController>().specialistList;
		// A bare GameObject in the first slot gives Construct an entry to drop. Building twice
		// checks that the second build still yields index 0 as the active item.
		list.items[0] = new GameObject("NotAnItem");
		list.Construct();
		list.Construct();
		Assert.Equal(0, list.GetActiveItem());
	}
}
