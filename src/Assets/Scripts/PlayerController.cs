using UnityEngine;

public class PlayerController : MonoBehaviour
{
	// MISC DATA ===============================================================================================
	private bool canMove = true;



	// MISC METHODS ============================================================================================
	public void SetCanMove(bool _canMove)
	{
		canMove = _canMove;
	}
}
