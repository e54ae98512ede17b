using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class SpecialistTests : GameTest
{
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
		Assert.Contains("balanceLabel: 0", Run("show"));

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

	[Fact]
	public void TheListShowsEachTabsSpecialistsWithHealthAndSkills()
	{
		EnterBase();
		GrowAndRecruit();
		GrowAndRecruit();
		Run("call SpecialistViewController.ShowIdleSpecialists");
		Run("frames 2");
		string shown = Run("show");
		Assert.Contains("state: SpecialistView", shown);
		Assert.Contains("idleCountLabel: (2)", shown);
		Assert.Contains("inBuildingCountLabel: (0)", shown);
		Assert.Contains("inRoverCountLabel: (0)", shown);
		Assert.Contains("nextDisplay: Next specialist at population 15", shown);
		foreach (SpecialistController specialist in Manager.GetSpecialists())
		{
			Assert.Contains("nameLabel: " + specialist.firstName + " " + specialist.lastName, shown);
		}
		SpecialistDisplayListItem row = Find<ScrollMenu>().GetComponentsInChildren<SpecialistDisplayListItem>()[0];
		Assert.Equal(1f, row.healthFillBar.fillAmount);
		Assert.Equal("" + row.GetSpec().GetCurrentSkillLevel("Production"), row.productionLevelLabel.text);
		Assert.Equal("Idle", row.assignmentLabel.text);

		Run("call SpecialistViewController.ShowActiveSpecialists");
		Run("frames 2");
		Assert.DoesNotContain("ActiveMenu/SpecialistListItem", Run("show"));
		Run("call SpecialistViewController.Hide");
		Assert.Contains("state: DefaultView", Run("show"));
	}

	[Fact]
	public void SpecialistsRecruitsAndSlotsSurviveSaveAndAdvanceOffline()
	{
		EnterBase();
		GrowAndRecruit();
		Run("call ResourceController.ModResource POPULATION 5 false");
		Run("frames 2");
		SpecialistController hired = Manager.GetSpecialists()[0];
		string name = hired.firstName + " " + hired.lastName;
		int[] recruitIds = Manager.GetRecruits().Select(r => r.id).ToArray();
		hired.SetCurHealth(10);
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
		Assert.All(Manager.GetRecruits(), r => Assert.True(r.id > recruitIds.Max()));
	}

	[Fact]
	public void ABoughtSlotDoesNotCountAgainstThePopulation()
	{
		EnterBase();
		Run("call PremiumCurrencyController.IncreaseAmount 50");
		Run("call SpecialistRecruitController.AttemptBuySlot");
		Assert.Equal(5, Manager.GetNextSpecialistPopulation());
		Run("call ResourceController.ModResource POPULATION 4 false");
		Run("frames 2");
		Assert.Equal(1, Manager.GetNumOpenSlots());
		Run("call ResourceController.ModResource POPULATION 1 false");
		Run("frames 2");
		Assert.Equal(2, Manager.GetNumOpenSlots());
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
		SpecialistController[] before = (SpecialistController[])Manager.GetRecruits().Clone();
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
		Run("call SpecialistDisplayListItem.RecallSpecialist");
		Assert.Single(Manager.GetIdleSpecialists());
		Assert.Equal("Idle", Find<SpecialistDisplayListItem>().assignmentLabel.text);
	}

	/// <summary>Moves every date written in the saves back by _age, as if the game had been closed that long.</summary>
	void AgeSaves(TimeSpan _age)
	{
		foreach (string file in Directory.GetFiles(dataPath, "pelbebexbase*.save"))
		{
			DateTime written = File.GetLastWriteTime(file);
			byte[] bytes = File.ReadAllBytes(file);
			MemoryStream aged = new MemoryStream();
			for (int i = 0; i < bytes.Length; i++)
			{
				int length = bytes[i];
				DateTime date;
				if (length >= 8 && length < 40 && i + length < bytes.Length &&
					DateTime.TryParse(Encoding.UTF8.GetString(bytes, i + 1, length), out date) && Encoding.UTF8.GetString(bytes, i + 1, length).Contains(':'))
				{
					byte[] older = Encoding.UTF8.GetBytes((date - _age).ToString());
					aged.WriteByte((byte)older.Length);
					aged.Write(older, 0, older.Length);
					i += length;
				}
				else
				{
					aged.WriteByte(bytes[i]);
				}
			}
			File.WriteAllBytes(file, aged.ToArray());
			File.SetLastWriteTime(file, written);
		}
	}
}
