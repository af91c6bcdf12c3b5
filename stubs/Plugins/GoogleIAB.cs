// Stand-in for Prime31's Google Play billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo): no Play store; a small catalogue of its own answers on a later frame, purchases are
// declined (unpaid) unless a test calls GoogleIAB.SetPaid(true). Effects are printed "[billing] ...".
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
    public string orderId;
    public string productId;
    public string originalJson;
    public string signature;
}

public class GoogleSkuInfo
{
    public string productId;
    public string priceCurrencyCode;
    public long priceAmountMicros;
}

/// <summary>
/// Receives the store's answers (the plugin sends them to this object's events).
/// </summary>
public class GoogleIABManager : MonoBehaviour
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;

    internal static void BillingSupported()
    {
        if (billingSupportedEvent != null) billingSupportedEvent();
    }

    internal static void PurchaseSucceeded(GooglePurchase purchase)
    {
        if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
    }

    internal static void PurchaseFailed(string error, int code)
    {
        if (purchaseFailedEvent != null) purchaseFailedEvent(error, code);
    }

    internal static void ConsumeSucceeded(GooglePurchase purchase)
    {
        if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
    }

    internal static void ConsumeFailed(string error)
    {
        if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
    }

    internal static void InventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
    }
}

public static class GoogleIAB
{
    // Play billing response codes.
    private const int ItemUnavailable = 4;
    private const int Error = 6;
    private const int ItemAlreadyOwned = 7;

    private static readonly Dictionary<string, KeyValuePair<string, long>> catalogue = new Dictionary<string, KeyValuePair<string, long>>
    {
        { "no_ads", new KeyValuePair<string, long>("USD", 990000) },
    };

    /// <summary>
    /// Ownership lives only in this static dictionary for as long as the process runs, and
    /// ResetStore empties it; Play keeps a user's purchases on its servers.
    /// </summary>
    private static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();
    private static bool paid;
    private static int orders;

    /// <summary>
    /// Test-only: true makes purchases go through (paid); false declines them again.
    /// </summary>
    public static void SetPaid(bool isPaid)
    {
        paid = isPaid;
    }

    /// <summary>
    /// Test-only: forgets owned purchases and declines purchases again.
    /// </summary>
    public static void ResetStore()
    {
        owned.Clear();
        paid = false;
    }

    public static void init(string publicKey)
    {
        // The publicKey argument is ignored and nothing is verified here; Play billing uses the
        // app's public key to check purchase signatures.
        StandIn.Print("billing", "connected");
        PluginLoop.Later(GoogleIABManager.BillingSupported);
    }

    public static void unbindService()
    {
        StandIn.Print("billing", "disconnected");
    }

    public static void queryInventory(string[] skus)
    {
        List<GooglePurchase> purchases = new List<GooglePurchase>();
        List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
        foreach (string sku in skus)
        {
            KeyValuePair<string, long> price;
            if (catalogue.TryGetValue(sku, out price))
            {
                infos.Add(new GoogleSkuInfo
                {
                    productId = sku,
                    priceCurrencyCode = price.Key,
                    priceAmountMicros = price.Value
                });
            }
            if (owned.ContainsKey(sku))
            {
                purchases.Add(owned[sku]);
            }
        }
        StandIn.Print("billing", "inventory: " + infos.Count + " of " + skus.Length + " products priced, " + purchases.Count + " owned");
        // Every call succeeds, so queryInventoryFailedEvent is never raised here, and SKUs missing
        // from the catalogue are silently left out of the priced list.
        PluginLoop.Later(() => GoogleIABManager.InventorySucceeded(purchases, infos));
    }

    public static void purchaseProduct(string sku)
    {
        if (!catalogue.ContainsKey(sku))
        {
            Fail(sku, "unavailable", ItemUnavailable);
        }
        else if (!paid)
        {
            Fail(sku, "declined", Error);
        }
        else if (owned.ContainsKey(sku))
        {
            Fail(sku, "already owned", ItemAlreadyOwned);
        }
        else
        {
            orders++;
            Hashtable order = new Hashtable
            {
                { "orderId", "GPA.0000-0000-" + orders.ToString("0000") },
                { "productId", sku },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", 0 }
            };
            // The JSON is built locally and the signature is a fixed word, so a real signature
            // check would reject it; Play returns purchase JSON signed by Google.
            GooglePurchase purchase = new GooglePurchase
            {
                orderId = (string)order["orderId"],
                productId = sku,
                originalJson = MiniJSON.jsonEncode(order),
                signature = "unsigned"
            };
            owned[sku] = purchase;
            StandIn.Print("billing", "purchase " + sku + ": paid, order " + purchase.orderId);
            PluginLoop.Later(() => GoogleIABManager.PurchaseSucceeded(purchase));
        }
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase purchase;
        if (owned.TryGetValue(sku, out purchase))
        {
            owned.Remove(sku);
            StandIn.Print("billing", "consume " + sku);
            PluginLoop.Later(() => GoogleIABManager.ConsumeSucceeded(purchase));
        }
        else
        {
            StandIn.Print("billing", "consume " + sku + ": not owned");
            PluginLoop.Later(() => GoogleIABManager.ConsumeFailed("Item not owned: " + sku));
        }
    }

    private static void Fail(string sku, string reason, int code)
    {
        StandIn.Print("billing", "purchase " + sku + ": " + reason);
        PluginLoop.Later(() => GoogleIABManager.PurchaseFailed("Purchase " + reason + ": " + sku, code));
    }
}
