/*
 * Wraps one StoreBilling and turns its results into purchase state. InitWithItems requests product
 * data and keeps only the items the store returned, filling in their price and currency; purchases
 * and restores check ids against that kept list. A successful purchase raises that item's count
 * and stores its receipt, while a restore marks non-consumables as owned once. Update drives
 * billing except between Pause and Resume, and Shutdown unhooks the two event handlers.
 */
using System.Collections.Generic;

// The work every platform's in-app purchase manager shares: it talks to its app store's billing service (StoreBilling),
// keeps the items the store knows, the purchases it confirmed and their receipts.
public abstract class InAppPurchaseManager_Store : InAppPurchaseManager
{
	private StoreBilling billing;
	private bool paused = false;
	private List<InAppPurchaseItemData> availableItems = new List<InAppPurchaseItemData>();
	/// <summary>
	/// Quantity per item id: consumables grow by one per purchase, and restored non-consumables are
	/// set to 1.
	/// </summary>
	private Dictionary<string, int> purchasedQuantities = new Dictionary<string, int>();
	private List<StorePurchase> storedReceipts = new List<StorePurchase>();

	protected InAppPurchaseManager_Store(string storeName)
	{
		billing = new StoreBilling(storeName);
		billing.purchaseSucceededEvent += PurchaseSucceeded;
		billing.purchaseCancelledEvent += PurchaseCancelled;
	}

	public override void InitWithItems(InAppPurchaseItemData[] itemIdList)
	{
		string[] ids = new string[itemIdList.Length];
		for (int i=0; i<itemIdList.Length; i++)
		{
			ids[i] = itemIdList[i].itemId;
		}
		StoreProduct[] products = billing.RequestProductData(ids);

		availableItems.Clear();
		foreach (InAppPurchaseItemData item in itemIdList)
		{
			// Items the store did not return are dropped, so available indices cover only known
			// products. For example, 5 requested and 3 returned gives 3.
			StoreProduct product = System.Array.Find(products, p => p.productId == item.itemId);
			if (product != null)
			{
				InAppPurchaseItemData available = new InAppPurchaseItemData(item);
				available.price = product.price;
				available.currency = product.currency;
				availableItems.Add(available);
			}
		}
		Middleware.Log(billing.storeName + ": " + availableItems.Count + " of " + itemIdList.Length + " items available");
	}

	public override int GetAvailableItemCount()
	{
		return availableItems.Count;
	}

	public override InAppPurchaseItemData GetAvailableItemData(int n)
	{
		// n runs from 0 to GetAvailableItemCount() - 1.
		return availableItems[n];
	}

	public override bool RequestPurchase(string itemId)
	{
		// An id the lookup cannot find is refused and false is returned, and billing is never
		// called.
		if (GetAvailableItemData(itemId) == null)
		{
			Middleware.LogWarning(billing.storeName + ": can't purchase unknown item " + itemId);
			return false;
		}
		billing.PurchaseProduct(itemId);
		return true;
	}

	public override void RestorePurchases()
	{
		foreach (StorePurchase purchase in billing.RestoreCompletedPurchases())
		{
			InAppPurchaseItemData item = GetAvailableItemData(purchase.productId);
			if (item != null && !item.consumable)
			{
				// This sets the count rather than adding to it, so restoring twice still gives 1.
				purchasedQuantities[purchase.productId] = 1;
			}
		}
	}

	public override int CountStoredReceipts()
	{
		return storedReceipts.Count;
	}

	public override string GetStoredReceiptBase64EncodedData(int receiptIndex)
	{
		// receiptIndex runs from 0 to CountStoredReceipts() - 1.
		return storedReceipts[receiptIndex].receipt;
	}

	public override string GetStoredReceiptItemId(int receiptIndex)
	{
		return storedReceipts[receiptIndex].productId;
	}

	public override int GetPurchasedQuantity(string itemId)
	{
		int quantity;
		return purchasedQuantities.TryGetValue(itemId, out quantity) ? quantity : 0;
	}

	public override int GetTotalNumberOfPurchasedItems()
	{
		int total = 0;
		foreach (int quantity in purchasedQuantities.Values)
		{
			total += quantity;
		}
		return total;
	}

	public override void Update()
	{
		if (!paused)
		{
			// billing.Update is skipped between Pause and Resume.
			billing.Update();
		}
	}

	public override void Shutdown()
	{
		billing.purchaseSucceededEvent -= PurchaseSucceeded;
		billing.purchaseCancelledEvent -= PurchaseCancelled;
	}

	public override void Pause()
	{
		paused = true;
	}

	public override void Resume()
	{
		paused = false;
	}

	public override int CountPendingTransactions()
	{
		return billing.pendingPurchaseCount;
	}

	private void PurchaseSucceeded(StorePurchase purchase)
	{
		// A missing id counts as 0, so the first purchase sets 1 and a second sets 2.
		purchasedQuantities[purchase.productId] = GetPurchasedQuantity(purchase.productId) + 1;
		storedReceipts.Add(purchase);
		Middleware.Log(billing.storeName + ": purchased " + purchase.productId + " order " + purchase.orderId);
	}

	private void PurchaseCancelled(string itemId, string error)
	{
		Middleware.Log(billing.storeName + ": purchase of " + itemId + " failed: " + error);
	}
}
