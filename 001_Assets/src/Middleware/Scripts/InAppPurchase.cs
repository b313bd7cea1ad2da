/// <summary>
/// Describes store items and reaches a platform-specific purchase manager through one shared
/// instance. InAppPurchaseItemData is a plain record of item fields, with price and currency kept
/// as strings. InAppPurchaseManager leaves store work to subclasses and builds a few helpers on top
/// of them: id lookup scans the indexed item list, IsBusy reads the pending-transaction count, and
/// receipt queries default to none. Get creates the subclass on its first call and returns that
/// same object afterwards.
/// </summary>
public class InAppPurchaseItemData
{
	public string itemId;
	public string title;
	public string description;
	public string price;				// e.g. "3.99"
	public string currency;				// e.g. "GBP" for United Kingdom
	public bool consumable = false;
	
	public InAppPurchaseItemData(){}

	/// <summary>
	/// Copies every field one by one, so the new item can be changed without touching other.
	/// </summary>
	public InAppPurchaseItemData(InAppPurchaseItemData other)
	{
		this.itemId = other.itemId;
		this.title = other.title;
		this.description = other.description;
		this.price = other.price;
		this.currency = other.currency;
		this.consumable = other.consumable;
	}
	public InAppPurchaseItemData(string itemId, string title, string description, string price, string currency, bool consumable)
	{
		this.itemId = itemId;
		this.title = title;
		this.description = description;
		this.price = price;
		this.currency = currency;
		this.consumable = consumable;
	}

	public override string ToString ()
	{
		// Returns a debug string representation
		string s = "itemId=" + this.itemId + 
			" title=" + this.title + 
			" description=" + this.description + 
			" price=" + this.price + 
			" currency=" + this.currency + 
			" consumable=" + (this.consumable ? "yes" : "no");
		return s;
	}
}

public abstract class InAppPurchaseManager
{
	protected InAppPurchaseManager() {}

	/// <summary>
	/// Filled in by Get on its first call; no shown code clears it.
	/// </summary>
	private static InAppPurchaseManager s_InAppPurchase = null;
	public virtual void SetPublicKey(string key)
	{
		// Used only in conjunction with Android Google Play
	}

	public abstract void InitWithItems(InAppPurchaseItemData[] itemIdList);
	
	public abstract int GetAvailableItemCount();
	
	public abstract InAppPurchaseItemData GetAvailableItemData(int n);
		
	/// <summary>
	/// Reports busy while one or more transactions are pending, so zero pending means not busy.
	/// </summary>
	public virtual bool IsBusy()
	{
		return (CountPendingTransactions() > 0);
	}
	
	/// <summary>
	/// Scans the items in index order with a case-sensitive string match and returns the first item
	/// whose itemId matches. It returns null if nothing matches or the list is empty.
	/// </summary>
	public InAppPurchaseItemData GetAvailableItemData/*By Id*/(string id)
	{
		for (int i=0; i<GetAvailableItemCount(); i++)
		{
			InAppPurchaseItemData item = GetAvailableItemData(i);
			if (item.itemId == id)
			{
				return item;
			}
		}
		return null;
	}
	
	public abstract bool RequestPurchase(string itemId);

	public abstract void RestorePurchases();
	
	// From 1.1.4 - Returns the stored receipt data which should be persisted and passed to our server to validate
	public virtual int CountStoredReceipts()
	{
		// The base class stores no receipts, so the index-based receipt getters below return null.
		return 0;
	}
	
	public virtual string GetStoredReceiptBase64EncodedData(int receiptIndex)
	{
		return null;
	}
	
	public virtual string GetStoredReceiptItemId(int receiptIndex)
	{
		return null;
	}
	
	public abstract int GetPurchasedQuantity(string itemId);	// Returns 0 for not yet purchased, or the non-negative quantity of purchases

	public abstract int GetTotalNumberOfPurchasedItems();		// Total across all item types

	public abstract void Update();
	
	public abstract void Shutdown();
	
	public abstract void Pause();
	
	public abstract void Resume();
	
	public abstract int CountPendingTransactions();				// A transaction may contain more than one item purchase operation
	
	
	/// <summary>
	/// The platform is chosen once. Android with the Amazon store gets the Amazon manager, and any
	/// other Android store gets Google. iPhone gets iOS, and every other platform, editors
	/// included, gets the placeholder.
	/// </summary>
	public static InAppPurchaseManager Get()
	{
		if (s_InAppPurchase == null)
		{
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
			{
				if (Middleware.GetAppStore() == AppStore.Amazon)
				{
					s_InAppPurchase = new InAppPurchaseManager_AndroidAmazon();
					Middleware.Log("Android Amazon In-App Purchase instantiated");
				}
				else
				{
					s_InAppPurchase = new InAppPurchaseManager_AndroidGoogle();
					Middleware.Log("Android Google In-App Purchase instantiated");
				}
			}
			else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				s_InAppPurchase = new InAppPurchaseManager_iOS();
				Middleware.Log("iOS In-App Purchase instantiated");
			}
			else
			{
				s_InAppPurchase = new InAppPurchaseManager_UnityPlayer();
				Middleware.Log("Unity player (Placeholder) In-App Purchase instantiated");			
			}
		}
		return s_InAppPurchase;
	}

}
