using UnityEngine;
using Area730.Notifications;
using System;

public class NotificationManager : MonoBehaviour, ILanguageEventHandler
{
    private LanguageManager language;

    public string englishTitle = "Come back to us, Commander!";
    public string englishBody = "Your base needs you!";
    public string frenchTitle = string.Empty;
    public string frenchBody = string.Empty;

    /// <summary>
    /// Start this instance. Locate the LanguageManager and add ourselves to its list of listeners.
    /// </summary>
    void Start()
    {
        language = FindObjectOfType<LanguageManager>();
        language.AddListener(this);
    }

    void Update()
    {
    }

    void Schedule()
    {
        string title = language.IsFrench() ? frenchTitle : englishTitle;
        string body = language.IsFrench() ? frenchBody : englishBody;

        AndroidNotifications.clearAll();

        var builder = new NotificationBuilder(0, title, body)
                              .setDelay(new TimeSpan(2, 0, 0, 0))
                              .setTicker(title)
                              .setAutoCancel(true)
                              .setDefaults(2)
                              .setLargeIcon("ic_launcher");

        var notificationParams = builder.build();

        //schedule
        AndroidNotifications.scheduleNotification(notificationParams);
    }

    /// <summary>
    /// Implementation of the ILanguageEventHandler listener. This function will get called when the player's
    /// selected language is changed.
    /// </summary>
    public void OnLanguageChanged()
    {
        Schedule();
    }
}
