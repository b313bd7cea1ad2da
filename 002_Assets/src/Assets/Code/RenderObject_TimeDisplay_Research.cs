/*
 * Shows research time left above a workshop while it is researching, has hit points and is not in
 * battle mode. It creates or removes the label as that condition changes and refreshes the text on
 * every Update while the label exists.
 */
using UnityEngine;
using Priralin;


public class RenderObject_TimeDisplay_Research : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_Research(DEObject obj) : base(obj) { }

	public override void Update ()
	{
		bool display = (this.deObject as DEObject_Workshop) != null && 
			((DEObject_Workshop)this.deObject).researching && 
			this.deObject.hitPoints > 0 &&
			!this.deObject.world.battleMode;
		
		if (display && drawCall == null)
		{
			CreateRender();
		}
		
		if (!display && drawCall != null)
		{
			DestroyRender();
		}
		
		if (drawCall != null)
		{
			SetTimeLeft(((DEObject_Workshop)this.deObject).researchTimeLeft);
		}
	}
}
