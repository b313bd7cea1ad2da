/// <summary>
/// Runs the shared store purchase logic under the "Amazon" store name.
/// </summary>
public class InAppPurchaseManager_AndroidAmazon : InAppPurchaseManager_Store
{
	public InAppPurchaseManager_AndroidAmazon() : base("Amazon") {}
}
