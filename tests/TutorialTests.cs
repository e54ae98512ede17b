using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
	[Fact]
	public void NewGameWithoutTheTutorialRunsNoTutorial()
	{
		StartGame();
		Run("call MainMenuController.StartNewGame_NoTutorial true");
		Run("wait 6");
		Run("call LoadLevel.LoadLevelNum 2");
		Run("frames 30");
		TutorialController tutorial = Find<TutorialController>();
		Assert.False(tutorial.IsRunning());
		Assert.True(tutorial.ShouldBuildingsRun());
		Assert.True(tutorial.buildButton.interactable);
		Assert.Null(Find<TutorialArrow>());
		Assert.False(Find<DialogueController>().IsConversationRunning());

		Run("call DataManager.Save");
		EnterBase();
		Assert.False(Find<TutorialController>().IsRunning());
		Assert.True(Find<TutorialController>().buildButton.interactable);
		Assert.Equal(TutorialStage1.Tutorial1State.FINISH, Find<TutorialStage1>().state);
	}

	[Fact]
	public void StoryEventWaitsForItsPopulation()
	{
		SecurePlayerPrefs.SetInt("tutorial_finished", 1);
		EnterBase();
		Run("call ResourceController.SetResource POPULATION " + (BaseScene.STORY1_POPULATION - 1));
		Run("frames 2");
		Assert.Equal("= False", Run("call StoryEvent1.IsReady"));
		Assert.False(Find<DialogueController>().IsConversationRunning());
	}
}
