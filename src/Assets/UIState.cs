/*
 * Shows and hides one UI panel, optionally through Animator states, and can lock player movement
 * while shown. Show activates display and plays OnStateShown. Hide plays a hide animation, and
 * Update deactivates display once one of the listed hidden states has finished. The static
 * lockMovementCount is shared by every instance, so movement returns only after the last locking
 * panel hides.
 */
using UnityEngine;

public class UIState : MonoBehaviour {

	public GameObject display;

	public bool disableMovement;
	public bool dontPlayAnimation;

	PlayerController playerController;
	Animator animator;
	AnimationClip onHideClip;

	bool isDisplaying;

	static int lockMovementCount;

	void Start () {
		if (disableMovement) {
			playerController = FindObjectOfType<PlayerController>();
		}
		animator = GetComponent<Animator> ();
	}

	void Update () {

		if (!isDisplaying && !dontPlayAnimation && animator != null) {
			if(animator.GetCurrentAnimatorStateInfo(0).IsName("OnStateHidden")
			   || animator.GetCurrentAnimatorStateInfo (0).IsName ("OnStateHiddenPremium")
			   || animator.GetCurrentAnimatorStateInfo (0).IsName ("OnStateHiddenSoft")
			   || animator.GetCurrentAnimatorStateInfo (0).IsName ("OnStateHiddenSoft0")
			   || animator.GetCurrentAnimatorStateInfo (0).IsName ("OnStateHiddenSoft1")
			   || animator.GetCurrentAnimatorStateInfo (0).IsName ("OnStateHiddenSoft2"))
			{
				// normalizedTime reaches 1 when the state has played through once.
				if(animator.GetCurrentAnimatorStateInfo (0).normalizedTime >= 1){
					display.SetActive(false);
				}
			}
		}

	}

	public void Show(){
		if (!isDisplaying) {
			display.SetActive (true);
			isDisplaying = true;

			if (animator != null && !dontPlayAnimation) {
				animator.Play ("OnStateShown");
			}

			if (disableMovement) {
				lockMovementCount ++;
				if(playerController == null){
					playerController = FindObjectOfType<PlayerController>();
				}
				if(playerController != null){
					playerController.SetCanMove(false);
				}
			}
		}
	}

	public void ForceHide(){
		// ForceHide can run before this object's Start, so the animator is fetched here as well.
		if (animator == null) {
			animator = GetComponent<Animator> ();
		}
		if (isDisplaying) {
			// Going through Hide keeps lockMovementCount balanced before display is switched off
			// at once.
			Hide ();
		}
		isDisplaying = false;
		display.SetActive (false);
	}

	public void Hide(){
		if (isDisplaying) {
			if (animator != null && !dontPlayAnimation) {
				animator.Play ("OnStateHidden");
			} else {
				display.SetActive (false);
			}
			isDisplaying = false;
			
			if (disableMovement) {
				lockMovementCount --;	
				if(playerController == null){
					playerController = FindObjectOfType<PlayerController>();
				}
				// With two locking panels shown the count is 2; hiding one leaves 1 and movement
				// stays off.
				if(lockMovementCount <= 0 && playerController != null){
					lockMovementCount = 0;
					playerController.SetCanMove(true);
				}
			}
		}
	}
}
