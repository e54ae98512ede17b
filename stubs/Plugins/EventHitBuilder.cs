// Stand-in for the Google Analytics V4 plug-in's EventHitBuilder: the fields of one event.
public class EventHitBuilder
{
    public string category = "";
    public string action = "";
    public string label = "";
    public long value;

    public EventHitBuilder SetEventCategory(string _category) { category = _category; return this; }
    public EventHitBuilder SetEventAction(string _action) { action = _action; return this; }
    public EventHitBuilder SetEventLabel(string _label) { label = _label; return this; }
    public EventHitBuilder SetEventValue(long _value) { value = _value; return this; }
}
