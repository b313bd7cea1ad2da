/// <summary>
/// Render object for a life force storage: the structure with its fill level, and the loot effect when its currency is taken.
/// </summary>
public class RenderObject_StorageLifeForce : RenderObject_Structure
{
	public RenderObject_StorageLifeForce(DEObject_StorageLifeForce obj)
		: base(obj)
	{
		AddChild(new RenderObject_Storage_Fill_LifeForce(obj));
		AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.LifeForce, obj.GetUnitsStored));
	}
}
