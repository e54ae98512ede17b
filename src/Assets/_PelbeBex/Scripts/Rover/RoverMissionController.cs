/*
 * Unity component whose Start and Update hooks have empty bodies, so attaching it adds no
 * behaviour.
 */
using UnityEngine;

public class RoverMissionController : MonoBehaviour {

	void Start()
	{
	}

	void Update()
	{
	}
}
