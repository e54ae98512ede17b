/*
 * Sets up the player's messaging with the admins. It creates the Sprout object, then a
 * FeedbackOverlay UI state carrying a FeedbackController with its texts, its panels and widgets
 * moved under the state's display, and its buttons. The inbox is a scroll menu with a selection
 * list, fed by a thread row prefab and a message prefab that are both hidden and registered for
 * pooling. A FeedbackButton in the start state's display opens the overlay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base's online part: the Sprout servers and the player's message threads with the admins.
/// </summary>
public static partial class BaseScene
{
	static partial void BuildOnline()
	{
		GameObject sprout = SceneKit.Sprout();

		// The feedback overlay is a UI state named after its object
		UIState state = SceneKit.State("FeedbackOverlay", Canvas);
		FeedbackController feedback = state.gameObject.AddComponent<FeedbackController>();
		SceneKit.Texts(feedback.gameObject,
			"sent", "Message sent!", "Message envoyé !",
			"ok", "OK", "OK",
			"failed", "The message could not be sent.", "Le message n'a pas pu être envoyé.",
			"sending", "Sending...", "Envoi...",
			"cancel", "Cancel", "Annuler",
			"compose", "New message", "Nouveau message",
			"reply", "Reply", "Répondre",
			"inbox", "Inbox", "Boîte de réception");
		Transform display = state.display.transform;
		// The five top-level parts go straight into the display; the labels and inputs below go
		// into the panel they belong to, e.g. the subject input into subjectDisplay.
		foreach (GameObject part in new GameObject[] { feedback.inboxDisplay, feedback.threadDisplay, feedback.sendingDisplay, feedback.subjectDisplay, feedback.inboxButton })
		{
			part.transform.SetParent(display, false);
		}
		feedback.messageTitleLabel.transform.SetParent(display, false);
		feedback.bodyInput.transform.SetParent(display, false);
		feedback.subjectInput.transform.SetParent(feedback.subjectDisplay.transform, false);
		feedback.subjectLabel.transform.SetParent(feedback.threadDisplay.transform, false);
		feedback.messageParent.SetParent(feedback.threadDisplay.transform, false);
		feedback.sendingLabel.transform.SetParent(feedback.sendingDisplay.transform, false);
		feedback.sendingButtonLabel.transform.SetParent(feedback.sendingDisplay.transform, false);
		// The sending panel starts hidden.
		feedback.sendingDisplay.SetActive(false);
		SceneKit.Add<Button>("SendButton", display).onClick.AddPersistentListener(feedback, "SendSproutMessage");
		SceneKit.Add<Button>("CloseButton", display).onClick.AddPersistentListener(feedback, "Hide");
		feedback.inboxButton.AddComponent<Button>().onClick.AddPersistentListener(feedback, "HideThreadDisplay");
		// Tapping the sending panel runs CancelRequest and then HideSendingPanel, in the order the
		// listeners are added.
		Button sendingButton = feedback.sendingDisplay.AddComponent<Button>();
		sendingButton.onClick.AddPersistentListener(feedback, "CancelRequest");
		sendingButton.onClick.AddPersistentListener(feedback, "HideSendingPanel");

		// The inbox: a scroll menu of thread rows, one selected at a time, none at first
		GameObject inbox = SceneKit.Obj("InboxScroll", feedback.inboxDisplay.transform);
		feedback.inboxScrollMenu = inbox.AddComponent<ScrollMenu>();
		feedback.inboxScrollMenu.buttonHeight = 80;
		feedback.inboxScrollMenu.verticalMargin = 10f;
		feedback.inboxScrollMenu.horizontalMargin = 10f;
		feedback.selectionList = inbox.AddComponent<SelectionList>();
		feedback.selectionList.defaultSelection = -1;

		// The row is built with no parent and hidden before it becomes the menu's prefab; its
		// selectedColour is white and idleColour grey, and tapping it calls ToggleSelection.
		GameObject row = SceneKit.Obj("SproutThreadRow");
		SproutThreadDisplayListItem rowItem = row.AddComponent<SproutThreadDisplayListItem>();
		rowItem.background = row.AddComponent<Image>();
		rowItem.selectedColour = Color.white;
		rowItem.idleColour = Color.grey;
		// The author label is moved inside the unread display.
		rowItem.authorLabel.transform.SetParent(rowItem.unreadDisplay.transform, false);
		row.AddComponent<Button>().onClick.AddPersistentListener(rowItem, "ToggleSelection");
		row.SetActive(false);
		feedback.inboxScrollMenu.buttonPrefab = row;

		GameObject message = SceneKit.Obj("SproutMessage");
		message.AddComponent<SproutMessageListItem>();
		message.SetActive(false);
		feedback.messagePrefab = message;

		// Both prefabs are registered for pooling in one call.
		AddPooledPrefabs(row, message);

		// Here the HUD is found through the UIController's start state, not by the name
		// DefaultView as in the missions part.
		Transform hud = Object.FindObjectOfType<UIController>().startState.display.transform;
		SceneKit.Add<Button>("FeedbackButton", hud).onClick.AddPersistentListener(feedback, "Show");
	}
}
