/// <summary>
/// Render object for a silver storage: the structure with its fill level, and the loot effect when its currency is taken.
/// </summary>
public class RenderObject_StorageSilver : RenderObject_Structure
{
	public RenderObject_StorageSilver(DEObject_StorageSilver obj)
		: base(obj)
	{
		AddChild(new RenderObject_Storage_Fill_Silver(obj));
		AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.Currency0, obj.GetUnitsStored));
	}
}
