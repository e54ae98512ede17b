/*
 * Loads a scene by its build index, replacing the currently loaded scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevel : MonoBehaviour
{
	public LoadLevel()
	{
	}

	public void LoadLevelNum(int LevelToLoad)
	{
        SceneManager.LoadScene(LevelToLoad);
	}
}
