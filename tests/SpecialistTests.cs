using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class SpecialistTests : GameTest
{
	public SpecialistTests()
	{
		// Parts that other areas of the base build; made here only while they are not in the scene yet.
		Engine.RegisterScene(Scenes.BASE, "Base", () =>
		{
			BaseScene.Build();
			Ensure<TutorialController>();
			Ensure<UnlockDisplayController>();
			Ensure<AchievementManager>();
			Ensure<TipManager>();
			Ensure<PremiumStoreController>();
			Ensure<TrainingBuildingInfoView>();
		});
	}

	static void Ensure<T>() where T : Component
	{
		if (UnityEngine.Object.FindObjectOfType<T>() == null)
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.AddComponent<DynamicTranslationController>();
			go.AddComponent<T>();
		}
	}

	SpecialistManager Manager
	{
		get { return Find<SpecialistManager>(); }
	}

	/// <summary>Grows the colony by one specialist's worth of people and recruits the first of the day's recruits.</summary>
	void GrowAndRecruit()
	{
		Run("call ResourceController.ModResource POPULATION " + Manager.populationPerSpecialist + " false");
		Run("frames 2");
		Run("call SpecialistViewController.ShowRecruits");
		Run("frames 1");
		Run("call SpecialistDisplayListItem.ToggleSelected");
		Run("call SpecialistRecruitController.RecruitSpecialist");
	}

	[Fact]
	public void PopulationOpensASlotAndPremiumCurrencyBuysOne()
	{
		EnterBase();
		Assert.Equal(0, Manager.GetNumOpenSlots());
		Assert.DoesNotContain("SpecialistNotification", Run("show"));

		Run("call ResourceController.ModResource POPULATION 5 false");
		Run("frames 2");
		Assert.Contains("SpecialistNotification/displayObject/displayLabel: 1", Run("show"));

		Run("call SpecialistViewController.ShowRecruits");
		Run("call SpecialistRecruitController.Hide");
		Run("call SpecialistRecruitController.AttemptBuySlot");
		Assert.Equal(1, Manager.GetNumOpenSlots());

		Run("call PremiumCurrencyController.IncreaseAmount 50");
		Run("call SpecialistRecruitController.AttemptBuySlot");
		Run("frames 2");
		Assert.Equal(2, Manager.GetNumOpenSlots());
		Assert.Equal(0, PremiumCurrencyController.GetAmount());
		Assert.Contains("displayLabel: 2", Run("show"));
	}

	[Fact]
	public void RecruitingHiresTheChosenRecruitAndRerollingBuysNewOnes()
	{
		EnterBase();
		GrowAndRecruit();
		SpecialistController hired = Assert.Single(Manager.GetSpecialists());
		Assert.True(hired.enabled);
		Assert.Equal(0, Manager.GetNumOpenSlots());
		Assert.DoesNotContain(hired, Manager.GetRecruits());
		Assert.All(Manager.GetRecruits(), r => Assert.NotNull(r));

		// The premium recruit costs currency: without it the store opens and nobody is hired
		Run("call ResourceController.ModResource POPULATION 5 false");
		Run("frames 2");
		Run("call SpecialistViewController.ShowRecruits");
		Run("frames 1");
		SpecialistController premium = Manager.GetRecruits()[3];
		Run("call SelectionList.SetActiveItem 3");
		Run("call SpecialistRecruitController.RecruitSpecialist");
		Assert.Single(Manager.GetSpecialists());
		Assert.Contains("PremiumStoreController", Run("show"));

		Run("call PremiumCurrencyController.IncreaseAmount 110");
		Run("call SpecialistRecruitController.RecruitSpecialist");
		Assert.Contains(premium, Manager.GetSpecialists());
		Assert.Equal(10, PremiumCurrencyController.GetAmount());

		SpecialistController[] before = (SpecialistController[])Manager.GetRecruits().Clone();
		Run("call SpecialistRecruitController.Reroll");
		Assert.Equal(0, PremiumCurrencyController.GetAmount());
		Assert.Empty(before.Intersect(Manager.GetRecruits()));
		Run("frames 1");
		Assert.All(before, r => Assert.True(r == null));
	}
}
