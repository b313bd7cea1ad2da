// Stand-in for the app-store billing services behind the InAppPurchaseManager_* classes (Apple StoreKit, Google Play
// In-app Billing, Amazon In-App Purchasing, and the desktop player, which has no store). The store knows every product
// it is asked about and prices them at its price tiers (the n-th product asked about at tier n: 0.99, 1.99, 2.99 ... USD),
// but nobody pays: every purchase request is answered as cancelled on the next Update, and no purchase is ever completed.
using System;
using System.Collections.Generic;
using System.Globalization;

public class StorePurchase
{
    public string productId;
    public string orderId;
    public string receipt;      // base64 of {"purchaseData":"{\"orderId\":...,\"productId\":...}","signature":<base64 of the store's RSA signature over purchaseData>}
}

public class StoreProduct
{
    public string productId;
    public string price;        // e.g. "0.99"
    public string currency;     // e.g. "USD"
}

public class StoreBilling
{
    public readonly string storeName;

    public event Action<StorePurchase> purchaseSucceededEvent;       // a paid purchase: never raised by this stand-in
    public event Action<string, string> purchaseCancelledEvent;    // productId, error

    private readonly List<string> pendingPurchases = new List<string>();

    public StoreBilling( string storeName )
    {
        this.storeName = storeName;
    }

    public StoreProduct[] RequestProductData( string[] productIds )
    {
        StoreProduct[] products = new StoreProduct[ productIds.Length ];
        for( int i = 0; i < productIds.Length; i++ )
        {
            products[ i ] = new StoreProduct();
            products[ i ].productId = productIds[ i ];
            products[ i ].price = ( i + 0.99 ).ToString( "0.00", CultureInfo.InvariantCulture );
            products[ i ].currency = "USD";
        }
        return products;
    }

    public void PurchaseProduct( string productId )
    {
        pendingPurchases.Add( productId );
    }

    // nobody pays here, so the store has no completed purchase to restore
    public StorePurchase[] RestoreCompletedPurchases()
    {
        return new StorePurchase[ 0 ];
    }

    public int pendingPurchaseCount
    {
        get { return pendingPurchases.Count; }
    }

    public void Update()
    {
        string[] answering = pendingPurchases.ToArray();
        pendingPurchases.Clear();
        foreach( string productId in answering )
        {
            if( purchaseCancelledEvent != null )
            {
                purchaseCancelledEvent( productId, "Payment cancelled: " + storeName + " has no payment method" );
            }
        }
    }
}
