// Stand-in for Unity Analytics (UnityEngine.Analytics): it records the custom events sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, InvalidData }

    public static class Analytics
    {
        /// <summary>The events sent, as (name, data), oldest first.</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string _name, IDictionary<string, object> _data)
        {
            Debug.Log("Unity Analytics: CustomEvent " + _name + (_data == null ? "" : " " + string.Join(" ", _data)));
            if (string.IsNullOrEmpty(_name))
            {
                return AnalyticsResult.InvalidData;
            }
            events.Add(new KeyValuePair<string, IDictionary<string, object>>(_name, _data));
            return AnalyticsResult.Ok;
        }
    }
}
