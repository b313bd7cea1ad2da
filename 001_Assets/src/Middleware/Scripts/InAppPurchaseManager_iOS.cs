/// <summary>
/// Runs the shared store purchase logic under the "StoreKit" store name.
/// </summary>
public class InAppPurchaseManager_iOS : InAppPurchaseManager_Store
{
	public InAppPurchaseManager_iOS() : base("StoreKit") {}
}
