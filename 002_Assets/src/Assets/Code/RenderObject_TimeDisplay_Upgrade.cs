/*
 * Shows upgrade time left above a structure while it is upgrading, has hit points and is not in
 * battle mode, and only when the current screen is the home town screen. It creates or removes the
 * label as that condition changes and refreshes the text each Update.
 */
using UnityEngine;
using Priralin;


public class RenderObject_TimeDisplay_Upgrade : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_Upgrade(DEObject obj) : base(obj) { }

	public override void Update ()
	{
		bool display = (this.deObject as DEObject_Structure) != null &&
			((DEObject_Structure)this.deObject).upgrading && 
			this.deObject.hitPoints > 0 &&
			!this.deObject.world.battleMode &&
			Game.currentScreen is GameScreen_Town_Home;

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
			SetTimeLeft(((DEObject_Structure)this.deObject).timeLeftToUpgrade);
		}
	}
}
