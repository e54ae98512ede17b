/*
 * Drives the specialist system through the scene's command runner as a player would: growing the
 * population to open recruit slots, buying slots and rerolls with premium currency, hiring,
 * dragging specialists into building and rover slots, and checking training, healing, death,
 * saving and offline aging. Commands go to Run as text, and "frames" or "wait" steps let the scene
 * update before the next assertion. The expected numbers follow from the costs these tests
 * observe: a slot every 5 people, 50 currency for a slot, 10 for a reroll and 100 for the premium
 * recruit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SpecialistTests : BaseSceneTest
{
	/// <summary>
	/// Looked up afresh on each access, so after a reload it returns the manager of the newly
	/// entered base rather than the old one.
	/// </summary>
	SpecialistManager Manager
	{
		get { return Find<SpecialistManager>(); }
	}

	/// <summary>Grows the colony by one specialist's worth of people and recruits the first of the day's recruits.</summary>
	void GrowAndRecruit()
	{
		// Adding exactly one threshold's worth of population opens one slot; the two frames let
		// the manager see the change before the recruit list is shown.
		Run("call ResourceController.ModResource POPULATION " + Manager.populationPerSpecialist + " false");
		Run("frames 2");
		Run("call SpecialistViewController.ShowRecruits");
		// The frame lets the recruit rows appear before one is selected and recruited.
		Run("frames 1");
		Run("call SpecialistDisplayListItem.ToggleSelected");
		Run("call SpecialistRecruitController.RecruitSpecialist");
	}

	[Fact]
	public void PopulationOpensASlotAndPremiumCurrencyBuysOne()
	{
		EnterBase();
		// A fresh base starts with no open slot and no notification badge.
		Assert.Equal(0, Manager.GetNumOpenSlots());
		Assert.DoesNotContain("SpecialistNotification", Run("show"));

		// Without an open slot the recruit button offers one for premium currency; without it the store opens
		Run("press SpecialistButton");
		Run("press RecruitButton");
		// With a zero balance this press buys nothing and the store opens, its balance label
		// showing 0.
		Run("press BuySlotButton");
		Assert.Equal(0, Manager.GetNumOpenSlots());
		Assert.Contains("balanceLabel: 0", Run("show"));
		// 50 currency buys exactly one slot, so the balance drops back to 0 once it is bought.
		Run("call PremiumCurrencyController.IncreaseAmount 50");
		Run("press BuySlotButton");
		Assert.Equal(1, Manager.GetNumOpenSlots());
		Assert.Equal(0, PremiumCurrencyController.GetAmount());
		Run("press CloseButton");

		// Five people open one more slot on top of the bought one, so the count and the
		// notification badge both read 2.
		Run("call ResourceController.ModResource POPULATION 5 false");
		Run("frames 2");
		Assert.Equal(2, Manager.GetNumOpenSlots());
		Assert.Contains("SpecialistNotification/displayObject/displayLabel: 2", Run("show"));
	}

	[Fact]
	public void AResetGameForgetsTheBoughtSlots()
	{
		EnterBase();
		Run("press SpecialistButton");
		Run("press RecruitButton");
		Run("call PremiumCurrencyController.IncreaseAmount 50");
		Run("press BuySlotButton");
		// Reset drops the bought slot, and the next threshold returns to its first step.
		Run("call DataManager.Reset");
		Run("frames 2");
		Assert.Equal(0, Manager.GetNumOpenSlots());
		Assert.Equal(Manager.populationPerSpecialist, Manager.GetNextSpecialistPopulation());
	}

	[Fact]
	public void RecruitingHiresTheChosenRecruitAndRerollingBuysNewOnes()
	{
		EnterBase();
		Run("call ResourceController.ModResource POPULATION 10 false");
		Run("frames 2");
		Run("press SpecialistButton");
		// Each pass opens the recruit list, picks the first recruit and confirms, using up the two
		// slots the 10 people opened.
		for (int i = 0; i < 2; i++)
		{
			Run("press RecruitButton");
			Run("frames 1");
			Run("press Recruit0");
			Run("press confirmButton");
		}
		Assert.Equal(2, Manager.GetSpecialists().Length);
		Assert.All(Manager.GetSpecialists(), s => Assert.True(s.enabled));
		Assert.Equal(0, Manager.GetNumOpenSlots());
		// Hired specialists leave the recruit list and their places are refilled, so no recruit
		// entry is null.
		Assert.Empty(Manager.GetSpecialists().Intersect(Manager.GetRecruits()));
		Assert.All(Manager.GetRecruits(), r => Assert.NotNull(r));

		// The premium recruit costs currency: without it the store opens and nobody is hired
		Run("call ResourceController.ModResource POPULATION 5 false");
		Run("frames 2");
		Run("press RecruitButton");
		Run("frames 1");
		// Recruit3 is the premium recruit; with no currency its confirm hires nobody and the store
		// opens instead.
		Run("press Recruit3");
		Run("press premiumConfirmButton");
		Assert.Equal(2, Manager.GetSpecialists().Length);
		Assert.Contains("balanceLabel: 0", Run("show"));

		Run("call PremiumCurrencyController.IncreaseAmount 120");
		// A copy keeps the old recruits for comparison after the reroll changes the list.
		SpecialistController[] before = (SpecialistController[])Manager.GetRecruits().Clone();
		Run("press rerollButton");
		// A reroll costs 10: 120 becomes 110.
		Assert.Equal(110, PremiumCurrencyController.GetAmount());
		Assert.Empty(before.Intersect(Manager.GetRecruits()));
		Run("frames 1");
		// Unity's overloaded == reports destroyed objects as null, so this checks that the old
		// recruits were destroyed a frame later; Assert.Null would only test the plain reference.
		Assert.All(before, r => Assert.True(r == null));

		// The fourth place holds the premium recruit; hiring it takes 100, leaving 10.
		SpecialistController premium = Manager.GetRecruits()[3];
		Run("press Recruit3");
		Run("press premiumConfirmButton");
		Assert.Contains(premium, Manager.GetSpecialists());
		Assert.Equal(10, PremiumCurrencyController.GetAmount());
	}

	[Fact]
	public void TheListShowsEachTabsSpecialistsWithHealthAndSkills()
	{
		EnterBase();
		GrowAndRecruit();
		GrowAndRecruit();
		Run("press SpecialistButton");
		Run("press idleTab");
		Run("frames 2");
		string shown = Run("show");
		// Both hired specialists are idle, and with the population at 10 the next slot opens at
		// 15.
		Assert.Contains("state: SpecialistView", shown);
		Assert.Contains("idleCountLabel: (2)", shown);
		Assert.Contains("inBuildingCountLabel: (0)", shown);
		Assert.Contains("inRoverCountLabel: (0)", shown);
		Assert.Contains("nextDisplay: Next specialist at population 15", shown);
		foreach (SpecialistController specialist in Manager.GetSpecialists())
		{
			Assert.Contains("nameLabel: " + specialist.firstName + " " + specialist.lastName, shown);
		}
		// The first row of the list must show full health, the production level as its label text
		// and an Idle assignment.
		SpecialistDisplayListItem row = Find<ScrollMenu>().GetComponentsInChildren<SpecialistDisplayListItem>()[0];
		Assert.Equal(1f, row.healthFillBar.fillAmount);
		Assert.Equal("" + row.GetSpec().GetCurrentSkillLevel("Production"), row.productionLevelLabel.text);
		Assert.Equal("Idle", row.assignmentLabel.text);

		// No specialist works in a building, so the building tab lists no rows.
		Run("press buildingTab");
		Run("frames 2");
		Assert.DoesNotContain("ActiveMenu/SpecialistListItem", Run("show"));
		Run("press CloseButton");
		Assert.Contains("state: DefaultView", Run("show"));
	}

	[Fact]
	public void SpecialistsRecruitsAndSlotsSurviveSaveAndAdvanceOffline()
	{
		EnterBase();
		GrowAndRecruit();
		Run("call ResourceController.ModResource POPULATION 5 false");
		Run("frames 2");
		// The added population opens a slot that stays unused, so the reload should bring back one
		// open slot as well as the hired specialist and the same recruit ids.
		SpecialistController hired = Manager.GetSpecialists()[0];
		string name = hired.firstName + " " + hired.lastName;
		int[] recruitIds = Manager.GetRecruits().Select(r => r.id).ToArray();
		// Health is lowered so that the offline day has something to heal.
		hired.SetCurHealth(10);
		// Focus is taken away before re-entering, and the assertions after the next EnterBase rely
		// on the state as it stood at that point.
		Run("focus off");

		EnterBase();
		SpecialistController loaded = Assert.Single(Manager.GetSpecialists());
		Assert.Equal(name, loaded.firstName + " " + loaded.lastName);
		Assert.Equal(1, Manager.GetNumOpenSlots());
		Assert.Equal(recruitIds, Manager.GetRecruits().Select(r => r.id));
		Run("focus off");

		// A day later: the specialist has healed while away and the day brings new recruits
		AgeSaves(TimeSpan.FromDays(1));
		EnterBase();
		Run("frames 30");
		Assert.Equal(1f, Manager.GetSpecialists()[0].GetCurrentHealthPercent());
		// New recruits get ids above every earlier one, which is how the test tells that they were
		// replaced.
		Assert.All(Manager.GetRecruits(), r => Assert.True(r.id > recruitIds.Max()));
	}

	/// <summary>Drags from the middle of one piece of the interface to the middle of another, or to a screen point.</summary>
	void Drop(Component _from, Component _to)
	{
		Drop(_from, _to.transform.position);
	}

	void Drop(Component _from, Vector3 _to)
	{
		Vector3 from = _from.transform.position;
		// Invariant culture keeps decimal points as dots whatever the machine's locale, so the
		// four coordinates stay separate, space-split numbers.
		Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", from.x, from.y, _to.x, _to.y));
	}

	/// <summary>Builds a habitat at 62 62, recruits _recruits specialists and opens the habitat's training view.</summary>
	TrainingBuildingInfoView HabitatView(int _recruits)
	{
		EnterWithCommandCenter();
		Build("HabitatPrefab", 62, 62);
		Run("wait 11");
		for (int i = 0; i < _recruits; i++)
		{
			GrowAndRecruit();
		}
		// The unlock display is hidden before the tap on the habitat's cell and before the info
		// view is shown.
		Run("call UnlockDisplayController.Hide");
		Tap(62, 62);
		Run("call BuildingViewController.ShowInfo");
		Run("frames 1");
		return Find<TrainingBuildingInfoView>();
	}

	[Fact]
	public void DroppingASpecialistOnASlotAssignsItAndDroppingItElsewhereOrRecallingItFreesIt()
	{
		TrainingBuildingInfoView view = HabitatView(1);
		BuildingController habitat = Find<BuildingManager>().GetControllerInCell(62, 62);
		SpecialistController specialist = Manager.GetSpecialists()[0];
		// Progress before the drop is the baseline for checking the speed-up.
		float progress = habitat.GetResourceGenProgress();
		Drop(view.specialistAssignmentScrollMenu.GetComponentInChildren<SpecialistDisplayListItem>(), view.specialistSlotControllers[0]);
		Assert.Equal(habitat, specialist.assignedBuilding);
		Assert.Equal(specialist.firstName + " " + specialist.lastName, view.specialistSlotControllers[0].nameLabel.text);
		// The bonus is the active skill's value at its current level, and the building's raw bonus
		// must match it to four decimals.
		float bonus = specialist.GetActiveSkill().data.bonuses[specialist.GetActiveSkill().curLevel];
		Assert.Equal(bonus, habitat.GetRawSpecialistBonus(), 4);
		// With bonus b, progress must pass the baseline times 1/(1−b): for a baseline of 0.3 and a
		// bonus of 0.25 it must exceed 0.4.
		Assert.True(habitat.GetResourceGenProgress() > progress / (1f - bonus));

		// A drop on a screen point away from any slot unassigns the specialist and clears the
		// building's bonus.
		Drop(view.specialistSlotControllers[0], new Vector3(1000f, 600f, 0f));
		Assert.Null(specialist.assignedBuilding);
		Assert.Equal(0f, habitat.GetRawSpecialistBonus());

		// A rover's crew overlay takes the drop the same way; the list's recall frees the seat
		Run("call TrainingBuildingInfoView.Hide");
		// A rover bay is placed at 62 58 so that the rover view and its crew overlay can be
		// opened.
		Run("call MapController.SpawnBuilding 62 58 Buildings/RoverBayPrefab true 0 false 2 2");
		Run("call UnlockDisplayController.Hide");
		Run("call RoverViewController.Show");
		Run("frames 1");
		Run("call RoverDisplayListItem.ShowSpecialistSelection");
		BuildingInfoOverlayController crew = Find<BuildingInfoOverlayController>();
		Drop(crew.specialistAssignmentScrollMenu.GetComponentInChildren<SpecialistDisplayListItem>(), crew.specialistSlotControllers[0]);
		RoverController rover = specialist.assignedRover;
		Assert.Equal(specialist, rover.GetSpecialist(0));
		// For rovers the bonus is a multiplier, 1 plus the skill value, and it falls back to
		// exactly 1 once the seat is empty.
		Assert.Equal(1f + specialist.GetActiveSkill().data.bonuses[specialist.GetActiveSkill().curLevel], rover.GetCurrentSpecialistBonus(), 4);

		// Closing the overlay and the rover view leads back to the specialist list, where the
		// rover tab's recall button acts on the seated specialist.
		Run("press CloseButton 2");
		Run("frames 1");
		Run("press CloseButton");
		Run("frames 1");
		Run("press SpecialistButton");
		Run("press roverTab");
		Run("frames 1");
		Run("press recallButton");
		Assert.Null(rover.GetSpecialist(0));
		Assert.Equal(1f, rover.GetCurrentSpecialistBonus());
		Assert.Single(Manager.GetIdleSpecialists());
	}

	[Fact]
	public void TrainingLevelsTheSkillUpShownOnceIdleOnesHealAndAWornOutOneDies()
	{
		TrainingBuildingInfoView view = HabitatView(2);
		SpecialistDisplayListItem row = view.specialistAssignmentScrollMenu.GetComponentInChildren<SpecialistDisplayListItem>();
		SpecialistController trainee = row.GetSpec();
		SpecialistController idle = Manager.GetIdleSpecialists().First(s => s != trainee);
		Drop(row, view.specialistSlotControllers[0]);
		SpecialistSkill social = trainee.GetActiveSkill();
		int level = social.curLevel;
		// Progress is set one short of the level's training time, so the two seconds of waiting
		// complete the level.
		social.curProgress = social.data.trainingTimes[level] - 1;
		// The other specialist is idle at low health, so the same wait should show it healing.
		idle.SetCurHealth(10);
		float health = idle.GetCurrentHealthPercent();
		Run("wait 2");
		Assert.Equal(level + 1, social.curLevel);
		Assert.True(idle.GetCurrentHealthPercent() > health);

		// The level-up flag reads true until the list has shown the glow once, and false after
		// that.
		Assert.True(trainee.DisplaySocialLevelUp());
		Run("call TrainingBuildingInfoView.Hide");
		Run("call SpecialistViewController.ShowActiveSpecialists");
		Run("frames 2");
		Assert.True(Find<ScrollMenu>().GetComponentInChildren<SpecialistDisplayListItem>().myAnimator.GetCurrentAnimatorStateInfo(0).IsName("LevelUpGlow"));
		Assert.False(trainee.DisplaySocialLevelUp());
		Run("call SpecialistViewController.Hide");

		// Worked with no health left in a building that does not train, a specialist dies
		Run("call MapController.SpawnBuilding 66 60 Buildings/SolarPrefab true 0 false 1 1");
		Run("call UnlockDisplayController.Hide");
		// Slot 0 of the solar building takes the specialist; two frames after its health drops to
		// 0 it is gone from the list and the loss message is shown.
		idle.AssignToBuilding(Find<BuildingManager>().GetControllerInCell(66, 60), 0);
		idle.SetCurHealth(0);
		Run("frames 2");
		Assert.DoesNotContain(idle, Manager.GetSpecialists());
		Assert.Contains("We lost a specialist", Run("show"));
	}

	[Fact]
	public void ALockedSlotRefusesADropAndATakenOneSendsItsOccupantBackToIdle()
	{
		TrainingBuildingInfoView view = HabitatView(2);
		// first is the specialist expected in the list's first row, and the later assertions
		// follow it.
		SpecialistController first = Manager.GetIdleSpecialists()[0];
		// Slot 1 is locked, so the drop is refused and both specialists stay idle.
		Drop(view.specialistAssignmentScrollMenu.GetComponentInChildren<SpecialistDisplayListItem>(), view.specialistSlotControllers[1]);
		Assert.Equal(2, Manager.GetIdleSpecialists().Length);

		Drop(view.specialistAssignmentScrollMenu.GetComponentInChildren<SpecialistDisplayListItem>(), view.specialistSlotControllers[0]);
		// The second drop onto the same slot displaces its occupant, which goes back to idle while
		// the newcomer stays assigned.
		Drop(view.specialistAssignmentScrollMenu.GetComponentInChildren<SpecialistDisplayListItem>(), view.specialistSlotControllers[0]);
		Assert.Equal(new[] { first }, Manager.GetIdleSpecialists());
		Assert.NotNull(Manager.GetSpecialists().First(s => s != first).assignedBuilding);
	}

	[Fact]
	public void ABoughtSlotDoesNotCountAgainstThePopulation()
	{
		EnterBase();
		Run("call PremiumCurrencyController.IncreaseAmount 50");
		// Buying a slot directly leaves the next threshold at 5, so the bought slot does not move
		// it.
		Run("call SpecialistRecruitController.AttemptBuySlot");
		Assert.Equal(5, Manager.GetNextSpecialistPopulation());
		// At 4 people only the bought slot is open; the fifth person adds the earned one.
		Run("call ResourceController.ModResource POPULATION 4 false");
		Run("frames 2");
		Assert.Equal(1, Manager.GetNumOpenSlots());
		Run("call ResourceController.ModResource POPULATION 1 false");
		Run("frames 2");
		Assert.Equal(2, Manager.GetNumOpenSlots());
		// The extra frames check that the earned slot is not counted a second time.
		Run("frames 2");
		Assert.Equal(2, Manager.GetNumOpenSlots());
	}

	[Fact]
	public void RerollingWithoutCurrencyKeepsTheRecruitsAndOpensTheStore()
	{
		EnterBase();
		Run("call ResourceController.ModResource POPULATION 5 false");
		Run("frames 2");
		Run("call SpecialistViewController.ShowRecruits");
		// The old array is copied so that the equality check compares the same recruits element by
		// element.
		SpecialistController[] before = (SpecialistController[])Manager.GetRecruits().Clone();
		// With no currency the reroll changes nothing and the store opens with a 0 balance.
		Run("call SpecialistRecruitController.Reroll");
		Assert.Equal(before, Manager.GetRecruits());
		Assert.Contains("balanceLabel: 0", Run("show"));
	}

	[Fact]
	public void RecallingAnIdleSpecialistLeavesItIdle()
	{
		EnterBase();
		GrowAndRecruit();
		Run("call SpecialistViewController.ShowIdleSpecialists");
		Run("frames 1");
		// Recalling a specialist who is already idle must leave it idle.
		Run("call SpecialistDisplayListItem.RecallSpecialist");
		Assert.Single(Manager.GetIdleSpecialists());
		Assert.Equal("Idle", Find<SpecialistDisplayListItem>().assignmentLabel.text);
	}

	[Fact]
	public void SkillDataSavesToBytesThatLoadBack()
	{
		// Reads the skill file from the Data folder beside the test binaries.
		SpecialistSkillXMLLoader skills = SpecialistSkillXMLLoader.Load(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "Skills.xml")));
		// An added empty skill must survive the round trip, as the equal counts check, and the
		// first name checks that content carried over.
		skills.AddEmptySkill();
		SpecialistSkillXMLLoader loaded = SpecialistSkillXMLLoader.Load(skills.Save());
		Assert.Equal(skills.skills.Length, loaded.skills.Length);
		Assert.Equal(skills.skills[0].name, loaded.skills[0].name);
	}
}
