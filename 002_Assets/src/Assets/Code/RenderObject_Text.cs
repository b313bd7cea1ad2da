/*
 * Shows a label draw call from the "textDrawcall" template above an object on the map, at depth 5.
 * Subclasses create and destroy it in their Update and set its text through SetText. Reposition
 * rebuilds the control from scratch rather than moving it.
 */
using UnityEngine;
using Priralin;


public class RenderObject_Text : RenderObject
{
	protected UIControl_DrawCall drawCall;

	protected RenderObject_Text(DEObject obj) : base(obj) { }

	protected void CreateRender()
	{
		if (drawCall == null)
		{
			drawCall = UISystem.CreateControl<UIControl_DrawCall>("textDrawcall");
			if (drawCall != null)
			{
				UpdatePositionAndZOffset();
				Map.mapRoot.Add(drawCall);
			}
		}
	}
	
	protected void DestroyRender()
	{
		if (drawCall != null)
		{
			drawCall.RemoveFromTree();
			drawCall = null;
		}
	}

	protected void UpdatePositionAndZOffset()
	{
		if (drawCall != null)
		{
			Vector2 pos = Map.MapToUI(deObject.position2D);
			// Lifts the label by half the object's height in tiles, times the tile height, plus 25
			// px; a 3-tile object with 32 px tiles sits 73 px above its position.
			pos.y -= (deObject.outerBounds.size.y * Map.tileHeightPixels / 2f) + 25;

			drawCall.MakeInfoUnique();
			drawCall.info.size = "20%sl, 1.2%sl";
			// The label is 20% of the larger screen side wide and is shifted left by half that to
			// centre it; on a 1920×1080 screen it is 384 px wide and shifted 192 px.
			drawCall.info.offset = (pos.x - (Mathf.Max(Screen.height, Screen.width) * 0.20f / 2)) + "," + pos.y;
			drawCall.info.zOffset = 5;
			drawCall.DrawCallChanged();
			drawCall.Realign();

		}
	}

	public void SetText(string text)
	{
		// Reads drawCall without a null check, so callers first make sure the draw call exists.
		// The label text is only assigned when it changes.
		UIControl_Label label = drawCall.FindControl<UIControl_Label>();
		if (label != null)
		{
			if (label.text != text)
			{
				label.text = text;
			}
		}
	}

	public override void Shutdown ()
	{
		base.Shutdown ();
		DestroyRender();
	}
	
	public override void Reposition ()
	{
		base.Reposition();
		DestroyRender();
		CreateRender();
	}
}
