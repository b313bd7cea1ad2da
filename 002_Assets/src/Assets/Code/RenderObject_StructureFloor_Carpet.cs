/*
 * A grass carpet floor whose tiles exist only while the structure has hit points. Update builds or
 * removes them, using a null sprites array to mean nothing is drawn.
 */
using UnityEngine;
using Priralin; 

public class RenderObject_StructureFloor_Carpet : RenderObject_StructureFloor
{
	public RenderObject_StructureFloor_Carpet(DEObject_Structure structure) : base(structure, "grass_carpet") { }

	public override void Update ()
	{
		base.Update ();

		if (sprites == null && deObject.hitPoints > 0)
		{
			CreateRender();
		}
		else if (sprites != null && deObject.hitPoints <= 0)
		{
			DestroyRender();
		}
	}
}
