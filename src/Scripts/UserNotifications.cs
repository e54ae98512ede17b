using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// A popup that shows queued notices one at a time; Hide shows the next one. With no popup in
// the scene a notice is only logged.
public class UserNotifications : MonoBehaviour
{
	public GameObject display;
	public Text titleLabel;
	public Text messageLabel;

	private Queue<string[]> notifications = new Queue<string[]>();

	// This method queues a notice and shows it unless another is already showing.
	public static void AddAndShowNewBasicNotification(string _title, string _message, string _iconName, bool _blocking)
	{
		UserNotifications popup = FindObjectOfType<UserNotifications>();
		if (popup == null)
		{
			Debug.Log(_title + ": " + _message);
			return;
		}
		popup.notifications.Enqueue(new string[] { _title, _message });
		if (!popup.display.activeSelf)
		{
			popup.ShowNext();
		}
	}

	public void Hide()
	{
		display.SetActive(false);
		ShowNext();
	}

	private void ShowNext()
	{
		if (notifications.Count > 0)
		{
			string[] notification = notifications.Dequeue();
			titleLabel.text = notification[0];
			messageLabel.text = notification[1];
			display.SetActive(true);
		}
	}
}
