using System;
using System.Text;

// Checks an "inAppPurchase" command against the store's receipt (base64 of the store's JSON {orderId, productId}):
// only an order the store confirmed, for the product it confirmed, is credited.
public static class InAppPurchaseValidator
{
	class Receipt
	{
		public string orderId;
		public string productId;
	}

	public static bool Validate( DEObjectData message, int worldId ) {
		Receipt receipt = ReadReceipt( message.GetString( "receipt" ) );
		if( receipt == null ) {
			DEDebug.LogError( "Invalid purchase receipt for gameStateId=" + worldId );
			return false;
		}
		return receipt.orderId == message.GetString( "orderId" ) && receipt.productId == message.GetString( "productId" );
	}

	public static string GetOrderId( string base64Receipt ) {
		Receipt receipt = ReadReceipt( base64Receipt );
		return receipt != null ? receipt.orderId : null;
	}

	static Receipt ReadReceipt( string base64Receipt ) {
		if( base64Receipt == null || base64Receipt.Length == 0 ) {
			return null;
		}
		try {
			Receipt receipt = LitJson.JsonMapper.ToObject<Receipt>( Encoding.UTF8.GetString( Convert.FromBase64String( base64Receipt ) ) );
			return receipt != null && receipt.orderId != null && receipt.orderId.Length > 0 ? receipt : null;
		}
		catch( Exception ) {
			return null;
		}
	}
}
