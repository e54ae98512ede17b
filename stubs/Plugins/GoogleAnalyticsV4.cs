// Stand-in for the Google Analytics V4 Unity plug-in: it records what it is told.
using System.Collections.Generic;

public class GoogleAnalyticsV4
{
    public static GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

    /// <summary>The screens logged, oldest first.</summary>
    public readonly List<string> screens = new List<string>();
    /// <summary>The events logged, oldest first.</summary>
    public readonly List<EventHitBuilder> events = new List<EventHitBuilder>();

    public void LogScreen(string _title)
    {
        UnityEngine.Debug.Log("Google Analytics: LogScreen " + _title);
        screens.Add(_title);
    }

    public void LogEvent(EventHitBuilder _builder)
    {
        UnityEngine.Debug.Log("Google Analytics: LogEvent " + _builder.category + " " + _builder.action + " " + _builder.label + " " + _builder.value);
        events.Add(_builder);
    }

    public void LogEvent(string _category, string _action, string _label, long _value)
    {
        LogEvent(new EventHitBuilder().SetEventCategory(_category).SetEventAction(_action).SetEventLabel(_label).SetEventValue(_value));
    }
}
