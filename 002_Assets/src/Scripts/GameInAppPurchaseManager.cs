using UnityEngine;
using System.Collections.Generic;

// The game's side of in-app purchases: offers the DEInAppPurchases catalog to the platform's store and turns the
// receipts of paid purchases into "inAppPurchase" commands, which the town validates before crediting runes.
public static class GameInAppPurchaseManager
{
	public static void Init()
	{
		InAppPurchaseManager manager = InAppPurchaseManager.Get();
		manager.SetPublicKey(DEInAppPurchases.googlePlayKey);

		InAppPurchaseItemData[] items = new InAppPurchaseItemData[DEInAppPurchases.Count()];
		for (int i = 0; i < items.Length; ++i) {
			DEInAppPurchases.IAPData data = DEInAppPurchases.GetData(i);
			items[i] = new InAppPurchaseItemData(data.productId, data.title, string.Empty, null, null, true);
		}
		manager.InitWithItems(items);
	}

	public static void Update()
	{
		InAppPurchaseManager.Get().Update();
	}

	public static void Shutdown()
	{
		InAppPurchaseManager.Get().Shutdown();
	}

	public static bool IsBusy()
	{
		return InAppPurchaseManager.Get().IsBusy();
	}

	public static void OrderPurchase(string productId)
	{
		if (!InAppPurchaseManager.Get().RequestPurchase(productId)) {
			DEDebug.LogError("Unable to order purchase: " + productId);
		}
	}

	// The price as the store shows it, or null when the store hasn't given one.
	public static string GetProductPrice(string productId)
	{
		InAppPurchaseItemData item = InAppPurchaseManager.Get().GetAvailableItemData(productId);
		return item != null ? item.price : null;
	}

	// Sends the stored receipts that the town hasn't been credited for yet.
	public static void UpdateDeliverItems(DEGameState world, GameScreen.SendMessageFunc sendMessageFunc)
	{
		if (world == null || sendMessageFunc == null) {
			return;
		}

		InAppPurchaseManager manager = InAppPurchaseManager.Get();
		for (int i = 0; i < manager.CountStoredReceipts(); ++i) {
			string receipt = manager.GetStoredReceiptBase64EncodedData(i);
			string orderId = InAppPurchaseValidator.GetOrderId(receipt);
			if (orderId == null || world.HasOrderBeenDelivered(orderId)) {
				continue;
			}

			DEObjectData message = new DEObjectData();
			message.SetString("id", "inAppPurchase");
			message.SetString("orderId", orderId);
			message.SetString("productId", manager.GetStoredReceiptItemId(i));
			message.SetString("receipt", receipt, false);
			sendMessageFunc(message, true);
		}
	}
}
