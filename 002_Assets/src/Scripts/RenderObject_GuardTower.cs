/// <summary>
/// Render object for a guard tower: a structure whose sprite carries a barrel that turns toward its target.
/// </summary>
public class RenderObject_GuardTower : RenderObject_Structure
{
	public RenderObject_GuardTower(DEObject_GuardTower obj)
		: base(obj)
	{
		RemoveFirst<RenderObject_Sprite_Structure>();
		AddChild(new RenderObject_Sprite_DefensiveStructure_WithBarrel(obj));
	}
}
