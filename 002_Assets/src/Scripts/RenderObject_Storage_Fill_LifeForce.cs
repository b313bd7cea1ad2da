/// <summary>
/// The fill level of a life force storage, drawn as the silver one with the life force fill sprites.
/// </summary>
public class RenderObject_Storage_Fill_LifeForce : RenderObject_Storage_Fill_Silver
{
	public RenderObject_Storage_Fill_LifeForce(DEObject obj) : base(obj, DECurrencyType.LifeForce, "lifeforce_storage_L1_fill_")
	{
	}
}
