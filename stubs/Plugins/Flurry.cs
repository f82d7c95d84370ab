// Stands in for the Flurry analytics plug-in (FlurryAgent): every call is recorded in Calls.
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Each method only appends its name and arguments to the static Calls list; the parameter overload
/// writes them as "key=value" pairs inside braces, in dictionary order.
/// </summary>
public class FlurryAgent
{
    public static readonly List<string> Calls = new List<string>();

    static readonly FlurryAgent s_instance = new FlurryAgent();

    public static FlurryAgent Instance
    {
        get { return s_instance; }
    }

    public void setContinueSessionMillis(long millis)
    {
        Calls.Add("setContinueSessionMillis(" + millis + ")");
    }

    public void onStartSession(string apiKey)
    {
        Calls.Add("onStartSession(" + apiKey + ")");
    }

    public void onEndSession()
    {
        Calls.Add("onEndSession()");
    }

    public void setUserID(string userId)
    {
        Calls.Add("setUserID(" + userId + ")");
    }

    public void logEvent(string eventId)
    {
        Calls.Add("logEvent(" + eventId + ")");
    }

    public void logEvent(string eventId, Dictionary<string, string> parameters)
    {
        string args = string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        Calls.Add("logEvent(" + eventId + ", {" + args + "})");
    }

    public void logTimedEvent(string eventId)
    {
        Calls.Add("logTimedEvent(" + eventId + ")");
    }

    public void endTimedEvent(string eventId)
    {
        Calls.Add("endTimedEvent(" + eventId + ")");
    }
}
