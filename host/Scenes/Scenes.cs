using UnityEngine;

/// <summary>
/// The build settings: one builder a scene index, each creating that scene's objects with the
/// values its inspector holds.
/// </summary>
public static class Scenes
{
	public const int MAIN_MENU = 0;
	public const int PLANET_VIEW = 1;
	public const int BASE = 2;

	/// <summary>The length of one frame, in seconds.</summary>
	public const float FRAME_STEP = 1f / 30f;

	public static void RegisterAll()
	{
		Engine.RegisterScene(MAIN_MENU, "MainMenu", MainMenuScene.Build);
		Engine.RegisterScene(PLANET_VIEW, "PlanetScene", PlanetViewScene.Build);
		Engine.RegisterScene(BASE, "Base", BaseScene.Build);
		Engine.RegisterScene(3, "MapTools", MapToolsScene.Build);
	}

	/// <summary>Forgets every object and loads the main menu, as launching the game does.</summary>
	public static void Start()
	{
		Engine.Reset();
		Engine.LoadSceneNow(MAIN_MENU);
		RunFrames(1);
	}

	public static void RunFrames(int _count)
	{
		for (int i = 0; i < _count; i++)
		{
			Engine.RunFrame(FRAME_STEP);
			Input.EndFrame();
		}
	}
}
