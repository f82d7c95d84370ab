// Stands in for the Amazon in-app purchasing plug-in (AmazonIAP, AmazonIAPManager, AmazonItem,
// AmazonReceipt). Calls are recorded in AmazonIAP.Calls. An item data request is answered at
// once: the SDK is available, and every sku asked for is available. Nothing is paid here: a
// purchase request raises purchaseFailedEvent. Only a test's own call to
// SimulatePurchaseSucceeded raises purchaseSuccessfulEvent.
using System;
using System.Collections.Generic;

public class AmazonItem
{
    public string sku;
}

public class AmazonReceipt
{
    public string sku;
}

public static class AmazonIAP
{
    public static readonly List<string> Calls = new List<string>();

    public static void initiateItemDataRequest(string[] skus)
    {
        Calls.Add("initiateItemDataRequest(" + string.Join(", ", skus) + ")");
        List<AmazonItem> available = new List<AmazonItem>();
        foreach (string sku in skus)
        {
            available.Add(new AmazonItem { sku = sku });
        }
        AmazonIAPManager.RaiseSdkAvailable(true);
        AmazonIAPManager.RaiseItemDataRequestFinished(new List<string>(), available);
    }

    public static void initiatePurchaseRequest(string sku)
    {
        Calls.Add("initiatePurchaseRequest(" + sku + ")");
        AmazonIAPManager.RaisePurchaseFailed(sku);
    }

    // For a test: the purchase of sku went through.
    public static void SimulatePurchaseSucceeded(string sku)
    {
        AmazonIAPManager.RaisePurchaseSuccessful(new AmazonReceipt { sku = sku });
    }
}

public static class AmazonIAPManager
{
    public static event Action<bool> onSdkAvailableEvent;
    public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
    public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
    public static event Action<string> purchaseFailedEvent;

    internal static void RaiseSdkAvailable(bool available)
    {
        if (onSdkAvailableEvent != null)
        {
            onSdkAvailableEvent(available);
        }
    }

    internal static void RaiseItemDataRequestFinished(List<string> unavailableSkus, List<AmazonItem> availableItems)
    {
        if (itemDataRequestFinishedEvent != null)
        {
            itemDataRequestFinishedEvent(unavailableSkus, availableItems);
        }
    }

    internal static void RaisePurchaseSuccessful(AmazonReceipt receipt)
    {
        if (purchaseSuccessfulEvent != null)
        {
            purchaseSuccessfulEvent(receipt);
        }
    }

    internal static void RaisePurchaseFailed(string sku)
    {
        if (purchaseFailedEvent != null)
        {
            purchaseFailedEvent(sku);
        }
    }
}
