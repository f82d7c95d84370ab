// Stands in for the ad network plug-in (AdNetworkManager): calls are recorded in Calls. The
// time an ad was last shown is kept in PlayerPrefs; no video ad is ready unless a test sets
// VideoAdReady.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class AdNetworkManager
{
    public static readonly List<string> Calls = new List<string>();
    public static bool VideoAdReady = false;

    // Time since SaveLastTimeSince(name); TimeSpan.MaxValue if never.
    public static TimeSpan GetLastTimeSince(string name)
    {
        string stored = PlayerPrefs.GetString("AdNetworkManager." + name, "");
        if (stored.Length == 0)
        {
            return TimeSpan.MaxValue;
        }
        return DateTime.UtcNow - new DateTime(long.Parse(stored, CultureInfo.InvariantCulture), DateTimeKind.Utc);
    }

    public static void SaveLastTimeSince(string name)
    {
        Calls.Add("SaveLastTimeSince(" + name + ")");
        PlayerPrefs.SetString("AdNetworkManager." + name, DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
    }

    public static bool CanShowVideoAd()
    {
        return VideoAdReady;
    }

    public static void ShowVideoAd()
    {
        Calls.Add("ShowVideoAd()");
    }
}
