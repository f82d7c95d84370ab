// Stands in for the Tapjoy plug-in (TapjoyAndroid, TapjoyAndroidManager) and its scene helper
// (TapjoyHelpers, a MonoBehaviour on the GameObject named "TapjoyHelpers"). Calls are recorded
// in TapjoyAndroid.Calls. The player's tap points are TapjoyAndroid.TapPoints, which a test may
// set: getTapPoints answers with getUpdatePointsEvent(balance), spendTapPoints takes points off
// and answers spendTapPointsEvent(new balance), or spendTapPointsFailedEvent when short. No
// full-screen ad is ready unless a test sets FullScreenAdReady.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stub answers inside each call itself: getTapPoints and spendTapPoints raise
/// TapjoyAndroidManager's events before returning. A failed spend leaves TapPoints unchanged.
/// TapjoyHelpers forwards requests only while mEnabled is set, and IsTapjoyEnabled and IsEnabled
/// both report that flag.
/// </summary>
public static class TapjoyAndroid
{
    public static readonly List<string> Calls = new List<string>();
    public static int TapPoints = 0;
    public static bool FullScreenAdReady = false;

    public static void init(string appId, string secretKey, bool amazonStore)
    {
        Calls.Add("init(" + appId + ", " + secretKey + ", " + amazonStore + ")");
    }

    public static void getTapPoints()
    {
        Calls.Add("getTapPoints()");
        TapjoyAndroidManager.RaiseUpdatePoints(TapPoints);
    }

    public static void spendTapPoints(int points)
    {
        Calls.Add("spendTapPoints(" + points + ")");
        if (points > TapPoints)
        {
            TapjoyAndroidManager.RaiseSpendTapPointsFailed("Not enough tap points: " + TapPoints + " < " + points);
            return;
        }
        TapPoints -= points;
        TapjoyAndroidManager.RaiseSpendTapPoints(TapPoints);
    }

    public static void getFeaturedApp()
    {
        Calls.Add("getFeaturedApp()");
    }

    public static void getDisplayAd()
    {
        Calls.Add("getDisplayAd()");
    }

    public static void showDisplayAd(int x, int y)
    {
        Calls.Add("showDisplayAd(" + x + ", " + y + ")");
    }

    public static void hideDisplayAd()
    {
        Calls.Add("hideDisplayAd()");
    }

    public static void showFullScreenAd()
    {
        Calls.Add("showFullScreenAd()");
    }

    public static void showOffers()
    {
        Calls.Add("showOffers()");
    }

    public static void actionComplete(string actionId)
    {
        Calls.Add("actionComplete(" + actionId + ")");
    }
}

public static class TapjoyAndroidManager
{
    public static event Action<int> getUpdatePointsEvent;
    public static event Action<int> spendTapPointsEvent;
    public static event Action<string> spendTapPointsFailedEvent;

    internal static void RaiseUpdatePoints(int points)
    {
        if (getUpdatePointsEvent != null)
        {
            getUpdatePointsEvent(points);
        }
    }

    internal static void RaiseSpendTapPoints(int balance)
    {
        if (spendTapPointsEvent != null)
        {
            spendTapPointsEvent(balance);
        }
    }

    internal static void RaiseSpendTapPointsFailed(string error)
    {
        if (spendTapPointsFailedEvent != null)
        {
            spendTapPointsFailedEvent(error);
        }
    }
}

// The game's bridge to Tapjoy: while enabled, it passes the game's requests on to the plug-in.
public class TapjoyHelpers : MonoBehaviour
{
    public string appId = "YOUR_TAPJOY_APP_ID";
    public string secretKey = "YOUR_TAPJOY_SECRET_KEY";

    bool mEnabled = true;

    public void SetTapjoyEnabled(bool enable)
    {
        mEnabled = enable;
    }

    public bool IsTapjoyEnabled()
    {
        return mEnabled;
    }

    public bool IsEnabled()
    {
        return mEnabled;
    }

    public void InitTapjoy(bool amazonStore)
    {
        if (mEnabled)
        {
            TapjoyAndroid.init(appId, secretKey, amazonStore);
        }
    }

    public void ShowBannerAds(int x, int y)
    {
        if (mEnabled)
        {
            TapjoyAndroid.showDisplayAd(x, y);
        }
    }

    public void HideAllAds()
    {
        if (mEnabled)
        {
            TapjoyAndroid.hideDisplayAd();
        }
    }

    public void ShowFullPageAdOrOfferWall()
    {
        if (!mEnabled)
        {
            return;
        }
        // When FullScreenAdReady is false, the offer wall opens instead, so while enabled this
        // call always records one of the two.
        if (TapjoyAndroid.FullScreenAdReady)
        {
            TapjoyAndroid.showFullScreenAd();
        }
        else
        {
            TapjoyAndroid.showOffers();
        }
    }

    public void ShowOfferwall()
    {
        if (mEnabled)
        {
            TapjoyAndroid.showOffers();
        }
    }

    public void ActionCompleted(string actionId)
    {
        if (mEnabled)
        {
            TapjoyAndroid.actionComplete(actionId);
        }
    }
}
