/*
 * Holds a single GameParameters instance in the scene and returns it to any caller that asks.
 */
using UnityEngine;

public class ParametersManager : MonoBehaviour
{
	public GameParameters parameters = new GameParameters();



	// MISC METHODS ============================================================================================
	public GameParameters GetParameters()
	{
		return parameters;
	}
}
