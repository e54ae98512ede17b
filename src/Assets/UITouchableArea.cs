/*
 * Subclasses Text without adding behaviour; Awake only forwards to the base setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITouchableArea : Text {

	protected override void Awake(){
		base.Awake ();
	}


}
