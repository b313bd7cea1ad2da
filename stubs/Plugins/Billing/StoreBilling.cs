// Stand-in for the app-store billing services behind the InAppPurchaseManager_* classes (Apple StoreKit, Google Play
// In-app Billing, Amazon In-App Purchasing, and the desktop player, which has no store). The store knows every product
// it is asked about and prices them at its price tiers (the n-th product asked about at tier n: 0.99, 1.99, 2.99 ... USD),
// but nobody pays: a purchase request is answered as cancelled on the next Update. Only a test's
// own call to ApproveNextPurchase makes the next answer a paid purchase with an order id and a receipt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo( "Game.Tests" )]

public class StorePurchase
{
    public string productId;
    public string orderId;
    public string receipt;      // base64 of {"orderId":...,"productId":...}
}

public class StoreProduct
{
    public string productId;
    public string price;        // e.g. "0.99"
    public string currency;     // e.g. "USD"
}

public class StoreBilling
{
    private static int approvedPurchases;
    private static int orderCounter;

    public readonly string storeName;

    public event Action<StorePurchase> purchaseSucceededEvent;
    public event Action<string, string> purchaseCancelledEvent;    // productId, error

    private readonly List<string> pendingPurchases = new List<string>();
    private readonly List<StorePurchase> completedPurchases = new List<StorePurchase>();

    public StoreBilling( string storeName )
    {
        this.storeName = storeName;
    }

    internal static void ApproveNextPurchase()
    {
        approvedPurchases++;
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

    public StorePurchase[] RestoreCompletedPurchases()
    {
        return completedPurchases.ToArray();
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
            if( approvedPurchases > 0 )
            {
                approvedPurchases--;
                orderCounter++;
                StorePurchase purchase = new StorePurchase();
                purchase.productId = productId;
                purchase.orderId = storeName + "." + DateTime.UtcNow.Ticks + "." + orderCounter;
                purchase.receipt = Convert.ToBase64String( Encoding.UTF8.GetBytes( "{\"orderId\":\"" + purchase.orderId + "\",\"productId\":\"" + productId + "\"}" ) );
                completedPurchases.Add( purchase );
                if( purchaseSucceededEvent != null )
                {
                    purchaseSucceededEvent( purchase );
                }
            }
            else if( purchaseCancelledEvent != null )
            {
                purchaseCancelledEvent( productId, "Payment cancelled: " + storeName + " has no payment method" );
            }
        }
    }
}
