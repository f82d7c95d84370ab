// Stands in for the Google Play billing plug-in (IABAndroid, IABAndroidManager). Calls are
// recorded in IABAndroid.Calls. After init the service answers, on the next frame, whether
// billing is supported (BillingSupported, true unless a test changes it). Nothing is paid
// here: a purchase request is declined, and the service answers it on the next frame with
// billingSupportedEvent(false), the one answer besides a success that the game listens to (it
// then tells the player the store cannot be reached). Only a test's own call to
// SimulatePurchaseSucceeded raises purchaseSucceededEvent.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class IABAndroid
{
    public static readonly List<string> Calls = new List<string>();
    public static bool BillingSupported = true;

    public static void init(string publicKey)
    {
        Calls.Add("init(" + publicKey + ")");
        IABAndroidManager.AnswerBillingSupportedNextFrame(BillingSupported);
    }

    public static void purchaseProduct(string productId)
    {
        Calls.Add("purchaseProduct(" + productId + ")");
        IABAndroidManager.AnswerBillingSupportedNextFrame(false);
    }

    public static void stopBillingService()
    {
        Calls.Add("stopBillingService()");
    }

    // For a test: the purchase of productId went through.
    public static void SimulatePurchaseSucceeded(string productId)
    {
        IABAndroidManager.RaisePurchaseSucceeded(productId);
    }
}

// As in the plug-in, the manager is the object on which the service's answers arrive; it is
// made when first needed.
public class IABAndroidManager : MonoBehaviour
{
    public static event Action<bool> billingSupportedEvent;
    public static event Action<string> purchaseSucceededEvent;

    static IABAndroidManager s_instance;
    bool mAnswerPending;
    bool mAnswer;

    internal static void AnswerBillingSupportedNextFrame(bool supported)
    {
        if (s_instance == null)
        {
            s_instance = new GameObject("IABAndroidManager").AddComponent<IABAndroidManager>();
        }
        s_instance.mAnswerPending = true;
        s_instance.mAnswer = supported;
    }

    internal static void RaisePurchaseSucceeded(string productId)
    {
        if (purchaseSucceededEvent != null)
        {
            purchaseSucceededEvent(productId);
        }
    }

    void Update()
    {
        if (mAnswerPending)
        {
            mAnswerPending = false;
            if (billingSupportedEvent != null)
            {
                billingSupportedEvent(mAnswer);
            }
        }
    }
}
