/*
 * Lets the player write feedback and read reply threads through a SproutManager. Show starts a
 * thread fetch. Update then polls the single active request each frame, and when it finishes,
 * parses the space-separated reply into threads and draws either the inbox list or the open
 * thread. Sending uses the same request slot, so only one request runs at a time, and dismissing
 * the sending panel fetches threads again. Message items are taken from an object pool, stacked
 * from the last message upward, and resized by Update once their text is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FeedbackController : MonoBehaviour 
{
	// ENUMERATORS =============================================================================================
	private enum FeedbackState 
	{ 
		/// <summary>
		/// Tells Update how to treat the outcome of the active request; NONE means no request is
		/// tracked.
		/// </summary>
		NONE = 0, 
		SENDING = 1, 
		FETCHING = 2 
	}
	
	// OVERLAY DISPLAYS ========================================================================================	
	public GameObject inboxDisplay;
	public GameObject threadDisplay;
	public GameObject sendingDisplay;
	public GameObject subjectDisplay;
	public GameObject inboxButton;

	public ScrollMenu inboxScrollMenu;
	public SelectionList selectionList;
    public InputField subjectInput;
    public InputField bodyInput;
	public Text sendingLabel;
	public Text sendingButtonLabel;
	public Text messageTitleLabel;
	public Text subjectLabel;
	public GameObject messagePrefab;
	public RectTransform messageParent;

	// MISC DATA ===============================================================================================
	private string subject;
    private string body;
	private FeedbackState state;
	private SproutThread[] threads;
	/// <summary>
	/// Index in threads of the thread being viewed, or -1 for the inbox; it decides whether a send
	/// is a new message or a reply.
	/// </summary>
	private int activeThreadIndex = -1;

	// SCRIPT REFERENCES =======================================================================================		
	private SproutManager sprout;
	private SproutServerRequest activeRequest;
	private DynamicTranslationController translator;
	private UIController uiController;
	private ObjectPool objectPool;
	private GameObject[] messageDisplays;
	/// <summary>
	/// Set by DisplayThread so that Update measures the text heights and restacks the message
	/// items.
	/// </summary>
	private bool resizeMessages;



	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start() 
	{
		// Subject and body are stored only when editing ends, not on each keystroke.
		subjectInput.onEndEdit.AddListener(SetSubject);
		bodyInput.onEndEdit.AddListener(SetBody);
		state = FeedbackState.NONE;
		sprout = FindObjectOfType<SproutManager>();
		translator = GetComponent<DynamicTranslationController>();
		uiController = FindObjectOfType<UIController>();
		objectPool = FindObjectOfType<ObjectPool>();
	}



	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update() 
	{
		if (activeRequest != null)
		{
			if (state == FeedbackState.SENDING)
			{
				// After a send the request is dropped, but state stays SENDING until the panel is
				// dismissed or cancelled, so the label keeps showing sent or failed with an ok
				// button.
				if (activeRequest.status == SproutServerRequestStatus.FINISHED)
				{
					sendingLabel.text = translator.GetText("sent");
					sendingButtonLabel.text = translator.GetText("ok");
					activeRequest = null;
				}
				else if (activeRequest.status == SproutServerRequestStatus.FAILED || activeRequest.status == SproutServerRequestStatus.NO_CONNECTION)
				{
					sendingLabel.text = translator.GetText("failed");
					sendingButtonLabel.text = translator.GetText("ok");
					activeRequest = null;
				}
			}
			else if (state == FeedbackState.FETCHING)
			{
				if (activeRequest.status == SproutServerRequestStatus.FINISHED)
				{
					// The viewed thread's ID is read before threads is replaced, because the old
					// index may not match the new array; the thread is found again by ID.
					int viewedThreadID = activeThreadIndex == -1 ? -1 : threads[activeThreadIndex].threadID;
					threads = ProcessThreadResponse(activeRequest.textResponse);

					if (activeThreadIndex == -1)
					{
						// With no thread open the inbox list is redrawn; otherwise the thread is
						// reopened by ID, and DisplayThread falls back to HideThreadDisplay if the
						// ID is gone.
						DisplayThreads();
					}
					else
					{
						DisplayThread(viewedThreadID);
					}

					activeRequest = null;
					state = FeedbackState.NONE;
				}
				else if (activeRequest.status == SproutServerRequestStatus.FAILED || activeRequest.status == SproutServerRequestStatus.NO_CONNECTION)
				{
					// A failed fetch leaves the current display as it was.
					activeRequest = null;
					state = FeedbackState.NONE;
				}
			}
		}

		if (resizeMessages)
		{
			// Stacks items from the last message up, 20 units apart, starting 20 from the bottom.
			// With heights 60 for message 1 and 40 for message 0: message 1 sits at y 20 and
			// pastHeights becomes 100; message 0 sits at 100 and pastHeights becomes 160; the
			// parent height becomes 180.
			int pastHeights = 20;

			for (int i = messageDisplays.Length - 1; i >= 0; i--)
			{
				RectTransform textRect = messageDisplays[i].GetComponent<SproutMessageListItem>().messageLabel.GetComponent<RectTransform>();
				float oldHeight = textRect.sizeDelta.y;
				// The text box and its item grow or shrink by the same difference between
				// preferred and current height, so the padding around the text is kept.
				float newHeight = LayoutUtility.GetPreferredHeight(textRect);
				textRect.sizeDelta += new Vector2(0, newHeight - oldHeight);

				RectTransform rect = messageDisplays[i].GetComponent<RectTransform>();
				rect.sizeDelta += new Vector2(0, newHeight - oldHeight);
				rect.anchoredPosition = new Vector2(20, pastHeights);
				pastHeights += 20 + (int)(rect.sizeDelta.y);
			}

			// The parent is sized to hold every item plus a 20 unit margin, so the scroll area
			// fits them all.
			messageParent.sizeDelta = new Vector2(messageParent.sizeDelta.x, pastHeights + 20);
			resizeMessages = false;
		}
	}

	public void SetSubject(string _subject)
    {
        subject = _subject;
    }

    public void SetBody(string _body)
    {
        body = _body;
    }
    
    /// <summary>
    /// Does nothing while a request is running or when both subject and body are empty. With a
    /// thread open, the body is sent as a reply to that thread and the subject is not used.
    /// </summary>
    public void SendSproutMessage()
    {
        if (activeRequest == null)
        {
            if (!string.IsNullOrEmpty(body) || !string.IsNullOrEmpty(subject))
			{
				if (activeThreadIndex == -1)
				{
					activeRequest = sprout.SendMessageToAdmins(body, subject, null);
				}
				else
				{
					activeRequest = sprout.SendReplyToAdmins(body, threads[activeThreadIndex].threadID);
				}

                sendingLabel.text = translator.GetText("sending");
                sendingButtonLabel.text = translator.GetText("cancel");
                sendingDisplay.SetActive(true);
                state = FeedbackState.SENDING;
                // The fields and stored text are cleared as soon as the request starts.
                subjectInput.text = subject = string.Empty;
                bodyInput.text = body = string.Empty;
            }
        }
    }
    
    /// <summary>
    /// Aborting and marking the request cancelled, then dropping it, makes Update ignore it. The
    /// sending panel closes even when no request was running.
    /// </summary>
    public void CancelRequest()
    {
        if (activeRequest != null)
        {
           activeRequest.webRequest.Abort();
           activeRequest.status = SproutServerRequestStatus.CANCELLED;
           activeRequest = null;
           state = FeedbackState.NONE;
        }
        sendingDisplay.SetActive(false);
    }

	/// <summary>
	/// Fetching the threads again lets a message that was just sent appear in the list.
	/// </summary>
	public void HideSendingPanel()
	{
		sendingDisplay.SetActive(false);
		activeRequest = sprout.GetThreads(null);
		state = FeedbackState.FETCHING;
	}

	public void Show()
	{
		sprout = FindObjectOfType<SproutManager>();
		
		if (GoogleAnalyticsV4.instance != null) {
			GoogleAnalyticsV4.instance.LogScreen("Feedback View");
		}

		// Resets to the inbox view with the subject field visible and the compose title, then
		// starts a fresh fetch.
		inboxDisplay.SetActive(true);
		threadDisplay.SetActive(false);
		subjectDisplay.SetActive(true);
		inboxButton.SetActive(false);
		activeRequest = sprout.GetThreads(null);
		state = FeedbackState.FETCHING;
		messageTitleLabel.text = translator.GetText("compose");

		uiController.ShowStateAsOverlay(gameObject.name);
	}

	public void Hide()
	{
		CancelRequest();
		uiController.HideOverlay(gameObject.name);
	}



	// THREAD MANAGEMENT =======================================================================================
	private void DisplayThreads()
	{
		if (threads != null)
		{
			// Makes one list item per thread. The unread count includes only unread messages whose
			// author is not "me", and the date shown is that of the last message.
			GameObject[] displays = inboxScrollMenu.CreateMenu(threads.Length);

			for (int i = 0; i < displays.Length; i++)
			{
				int unreadCount = 0;

				for (int j = 0; j < threads[i].messages.Length; j++)
				{
					if (threads[i].messages[j].read == false && threads[i].messages[j].author != "me")
					{
						unreadCount++;
					}
				}

				displays[i].GetComponent<SproutThreadDisplayListItem>().DisplayThread(threads[i].subject, unreadCount, threads[i].messages[threads[i].messages.Length - 1].date, threads[i].threadID, i);
			}

			selectionList.items = displays;
			selectionList.Construct(true);
		}
	}

	public void DisplayThread(int _threadID)
	{
		// If no thread has this ID, the index stays -1 and the inbox is shown again.
		activeThreadIndex = -1;

		for (int i = 0; threads != null && i < threads.Length; i++)
		{
			if (threads[i].threadID == _threadID)
			{
				activeThreadIndex = i;
				break;
			}
		}

		if (activeThreadIndex != -1)
		{
			messageTitleLabel.text = translator.GetText("reply");
			subjectDisplay.SetActive(false);
			inboxButton.SetActive(true);
			subjectLabel.text = translator.GetText("inbox").ToUpper() + " > " + threads[activeThreadIndex].subject;

			if (messageDisplays != null)
			{
				// Message items from the previously shown thread go back to the pool before new
				// ones are taken.
				for (int i = 0; i < messageDisplays.Length; i++)
				{
					messageDisplays[i].GetComponent<PooledObject>().ReturnToPool();
				}
			}

			messageDisplays = new GameObject[threads[activeThreadIndex].messages.Length];
			// Placement here uses the items' current heights before the text is measured; Update
			// corrects it after resizeMessages is set.
			int previousHeight = 0;
			int pastHeights = 20;

			for (int i = messageDisplays.Length - 1; i >= 0; i--)
			{
				messageDisplays[i] = objectPool.GetObjectOfType(messagePrefab.name);
				messageDisplays[i].transform.SetParent(messageParent);
				RectTransform rect = messageDisplays[i].GetComponent<RectTransform>();
				rect.anchoredPosition = new Vector2(20, pastHeights + previousHeight);
				SproutMessageListItem messageScript = messageDisplays[i].GetComponent<SproutMessageListItem>();
				messageScript.authorLabel.text = threads[activeThreadIndex].messages[i].author;
				messageScript.dateLabel.text = threads[activeThreadIndex].messages[i].date;
				messageScript.messageLabel.text = threads[activeThreadIndex].messages[i].message;
				previousHeight += 20 + (int)(rect.sizeDelta.y);
			}

			resizeMessages = true;
			threadDisplay.SetActive(true);
			inboxDisplay.SetActive(false);
		}
		else
		{
			HideThreadDisplay();
		}
	}

	public void HideThreadDisplay()
	{
		activeThreadIndex = -1;
		Show();
	}

	private SproutThread[] ProcessThreadResponse(string _response)
	{
		// Expects a total thread count, then for each thread: the word thread, its ID, a word
		// count and that many subject words, then a message count. Each message has READ or
		// another status, a date token, a time token, the author, a word count and the words. For
		// example, "1 thread 7 1 Hi 1 READ d t me 2 ok bye" gives thread 7, subject Hi, with one
		// read message "ok bye" by me.
		string[] parts = _response.Split(new char[]{' '});
		int totalThreads = 0;
		int.TryParse(parts[0], out totalThreads);

		// A zero, negative or unparsable count returns null, which the display methods treat as
		// having no threads.
		if (totalThreads <= 0) { return null; }

		SproutThread[] threads = new SproutThread[totalThreads];
		int threadIndex = -1;

		for (int i = 1; i < parts.Length; i++)
		{
			if (parts[i] == "thread")
			{
				threadIndex++;
				threads[threadIndex] = new SproutThread();
				// Steps past the "thread" token to reach the ID.
				i++;

				// get thread id
				int.TryParse(parts[i++], out threads[threadIndex].threadID);

				// get length of subject
				int subjectLength = 0;
				int.TryParse(parts[i++], out subjectLength);

				// get subject
				for (int j = 0; j < subjectLength; j++)
				{
					if (j != 0) { threads[threadIndex].subject += " "; }
					threads[threadIndex].subject += parts[i++];
				}
				
				// get length of messages
				int messagesLength = 0;
				int.TryParse(parts[i++], out messagesLength);
				threads[threadIndex].messages = new SproutDirectMessage[messagesLength];

				for (int j = 0; j < messagesLength; j++)
				{
					threads[threadIndex].messages[j] = new SproutDirectMessage();

					// get message read
					threads[threadIndex].messages[j].read = parts[i++] == "READ";

					// get datetime
					threads[threadIndex].messages[j].date = parts[i++] + " " + parts[i++];

					// get message author
					threads[threadIndex].messages[j].author = parts[i++];

					// get length of message
					int messageLength = 0;
					int.TryParse(parts[i++], out messageLength);

					// get message
					for (int k = 0; k < messageLength; k++)
					{
						if (k != 0) { threads[threadIndex].messages[j].message += " "; }
						threads[threadIndex].messages[j].message += parts[i++];
					}
				}

				// Steps back one because the for loop's i++ would otherwise skip the token that
				// follows this thread.
				i--;
			}
		}

		return threads;
	}
}
