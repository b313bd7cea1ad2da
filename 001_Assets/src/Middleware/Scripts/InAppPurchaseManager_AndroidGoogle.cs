/// <summary>
/// Runs the shared store purchase logic under the "Google Play" store name.
/// </summary>
public class InAppPurchaseManager_AndroidGoogle : InAppPurchaseManager_Store
{
	public InAppPurchaseManager_AndroidGoogle() : base("Google Play") {}
}
