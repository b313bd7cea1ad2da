using Priralin;

/// <summary>
/// Render object for a mortar: a structure drawn by its firing animation, with its outer and inner attack ranges.
/// </summary>
public class RenderObject_Mortar : RenderObject_Structure
{
	public RenderObject_Mortar(DEObject_Mortar obj)
		: base(obj)
	{
		RemoveFirst<RenderObject_Sprite_Structure>();
		AddChild(new RenderObject_SpriteAnim_Mortar(obj));
		AddChild(new RenderObject_StructureRange(obj));
		AddChild(new RenderObject_StructureRange_Min(obj));
	}

	public override UIControl_DrawCall GetDrawCall()
	{
		RenderObject_SpriteAnim_Mortar firstChild = GetFirstChild<RenderObject_SpriteAnim_Mortar>();
		if (firstChild != null)
		{
			return firstChild.GetDrawCall();
		}
		return null;
	}
}
