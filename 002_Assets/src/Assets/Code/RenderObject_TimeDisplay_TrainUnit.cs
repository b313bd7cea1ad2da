/*
 * Shows time left until a unit producer's next item while it has hit points, is not in battle mode
 * and has time remaining. It creates or removes the label as that condition changes and refreshes
 * the text each Update.
 */
using System;
using UnityEngine;
using Priralin;


public class RenderObject_TimeDisplay_TrainUnit : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_TrainUnit(DEObject obj) : base(obj) { }
	
	public override void Update ()
	{
		DEObject_UnitProducer obj = (this.deObject as DEObject_UnitProducer);
		TimeSpan timeSpan = obj.timeLeftNextItem;
		
		// A zero or negative remaining time hides the label.
		bool display = obj != null && 
			obj.hitPoints > 0 &&
			!this.deObject.world.battleMode &&
			timeSpan.TotalSeconds > 0;
		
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
			SetTimeLeft(timeSpan);
		}
	}
}
