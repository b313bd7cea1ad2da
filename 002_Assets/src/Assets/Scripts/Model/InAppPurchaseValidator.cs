using System;
using System.Security.Cryptography;
using System.Text;

// Checks an "inAppPurchase" command against the store's receipt: base64 of the store's JSON {purchaseData, signature}, where
// purchaseData is the store's JSON {orderId, productId} and signature the store's RSA signature (SHA-1, PKCS #1) over it.
// Only a receipt that the store's public key (DEInAppPurchases.googlePlayKey) verifies, for the order and product it names, is credited.
public static class InAppPurchaseValidator
{
	class Receipt
	{
		public string purchaseData;
		public string signature;
	}

	class Purchase
	{
		public string orderId;
		public string productId;
	}

	public static bool Validate( DEObjectData message, int worldId ) {
		Receipt receipt = ReadReceipt( message.GetString( "receipt" ) );
		Purchase purchase = ReadPurchase( receipt );
		if( purchase == null || !IsSignedByStore( receipt ) ) {
			DEDebug.LogError( "Invalid purchase receipt for gameStateId=" + worldId );
			return false;
		}
		return purchase.orderId == message.GetString( "orderId" ) && purchase.productId == message.GetString( "productId" );
	}

	public static string GetOrderId( string base64Receipt ) {
		Purchase purchase = ReadPurchase( ReadReceipt( base64Receipt ) );
		return purchase != null ? purchase.orderId : null;
	}

	static bool IsSignedByStore( Receipt receipt ) {
		try {
			using( System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create() ) {
				int keyLength;
				rsa.ImportSubjectPublicKeyInfo( Convert.FromBase64String( DEInAppPurchases.googlePlayKey ), out keyLength );
				return rsa.VerifyData( Encoding.UTF8.GetBytes( receipt.purchaseData ), Convert.FromBase64String( receipt.signature ), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1 );
			}
		}
		catch( Exception ) {
			return false;
		}
	}

	static Receipt ReadReceipt( string base64Receipt ) {
		if( base64Receipt == null || base64Receipt.Length == 0 ) {
			return null;
		}
		try {
			Receipt receipt = LitJson.JsonMapper.ToObject<Receipt>( Encoding.UTF8.GetString( Convert.FromBase64String( base64Receipt ) ) );
			return receipt != null && receipt.purchaseData != null && receipt.signature != null ? receipt : null;
		}
		catch( Exception ) {
			return null;
		}
	}

	static Purchase ReadPurchase( Receipt receipt ) {
		if( receipt == null ) {
			return null;
		}
		try {
			Purchase purchase = LitJson.JsonMapper.ToObject<Purchase>( receipt.purchaseData );
			return purchase != null && purchase.orderId != null && purchase.orderId.Length > 0 ? purchase : null;
		}
		catch( Exception ) {
			return null;
		}
	}
}
