// Stand-in for GoogleAnalyticsV3 (Google Analytics Unity plugin, the component on the "GAv3" object):
// nothing is sent; each call is recorded as a line in Lines and logged as "GA: ...".
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    /// <summary>Every call so far, oldest first (lock it to read while the game runs).</summary>
    public static readonly List<string> Lines = new List<string>();

    public void LogScreen(string title) { _Record("Screen " + title); }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel = null, long value = 0)
    {
        _Record(string.Format("Event {0} | {1} | {2} | {3}", eventCategory, eventAction, eventLabel, value));
    }

    /// <summary>The callers also pass a float score as the value.</summary>
    public void LogEvent(string eventCategory, string eventAction, string eventLabel, double value)
    {
        _Record(string.Format(CultureInfo.InvariantCulture, "Event {0} | {1} | {2} | {3}", eventCategory, eventAction, eventLabel, value));
    }

    public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
    {
        _Record(string.Format("Timing {0} | {1} ms | {2} | {3}", timingCategory, timingInterval, timingName, timingLabel));
    }

    private static void _Record(string line)
    {
        lock (Lines) Lines.Add(line);
        Debug.Log("GA: " + line);
    }
}
