/// <summary>
/// Render object for a machine gun: a structure whose sprite carries a barrel that turns toward its target.
/// </summary>
public class RenderObject_MachineGun : RenderObject_Structure
{
	public RenderObject_MachineGun(DEObject_MachineGun obj)
		: base(obj)
	{
		RemoveFirst<RenderObject_Sprite_Structure>();
		AddChild(new RenderObject_Sprite_DefensiveStructure_WithBarrel(obj));
	}
}
