/// <summary>
/// Runs the shared store purchase logic under a Unity player store name.
/// </summary>
public class InAppPurchaseManager_UnityPlayer : InAppPurchaseManager_Store
{
	public InAppPurchaseManager_UnityPlayer() : base("Unity player (placeholder)") {}
}
