/*
 * Shows unlock notices one at a time in the "UnlockScreen" overlay. QueueUnlock shows a notice at
 * once when none is showing and queues it otherwise. Hide moves to the next queued notice, or
 * closes the overlay when the queue is empty. curIndex and totalCount drive an "n/total" counter
 * that Update redraws every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class UnlockDisplayController : MonoBehaviour {

	private struct UnlockInfo{
		public string title;
		public string descript;
		public Sprite image;
	}

	public Text titleLabel;
	public Image displayImage;
	public Text descriptLabel;
	public Text countLabel;
	public Text buttonLabel;

	Queue<UnlockInfo> queue;
	DynamicTranslationController translator;
	UIController uiController;
	bool isShowing;

	int totalCount;
	int curIndex;
	
	// Use this for initialization
	void Start () {
		uiController = FindObjectOfType<UIController> ();
		translator = GetComponent<DynamicTranslationController> ();
		// The queue is also created in QueueUnlock, so unlocks queued before Start are kept rather
		// than lost.
		if (queue == null) {
			queue = new Queue<UnlockInfo>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(isShowing){
			countLabel.text = string.Empty + curIndex + "/" + totalCount;
			// The last notice shows the translated "ok" label; earlier ones show "next".
			buttonLabel.text = (curIndex == totalCount) ? (translator.GetText("ok")) : (translator.GetText("next"));
		}

	}

	public void Hide(){
		if (queue.Count > 0) {
			curIndex++;
			ShowUnlock (queue.Dequeue ());
		} else {
			// curIndex is not reset here because the next QueueUnlock resets both counters.
			totalCount = 0;
			isShowing = false;
			uiController.HideOverlay ("UnlockScreen");
		}
	}

	public void QueueUnlock(BuildingController _building){
		// The image is the sprite on the building's first ground display mesh, so that object
		// needs a SpriteRenderer.
		QueueUnlock (_building.GetName (), _building.GetDescription (), _building.displayMeshesGround [0].GetComponent < SpriteRenderer > ().sprite);
	}

	public void QueueUnlock(string _title, string _description, Sprite _image){		
		if (queue == null) {
			queue = new Queue<UnlockInfo>();
		}
		UnlockInfo info;
		info = new UnlockInfo ();
		info.title = _title;
		info.descript = _description;
		info.image = _image;
		if (!isShowing) {
			totalCount = 1;
			curIndex = 1;
			ShowUnlock (info);
			isShowing = true;
		} else {
			// Trace: the first unlock sets the counter to 1/1, and two more while it shows make
			// 1/3. Each Hide advances it to 2/3 and then 3/3, and the next Hide closes the
			// overlay.
			totalCount ++;
			queue.Enqueue (info);
		}
	}

	private void ShowUnlock(UnlockInfo _info){
		titleLabel.text = _info.title;
		descriptLabel.text = _info.descript;
		displayImage.sprite = _info.image;
		// UIController is looked up again here, so a notice can be shown even before Start has
		// cached it.
		uiController = FindObjectOfType<UIController>();
		uiController.ShowStateAsOverlay ("UnlockScreen");
	}
}
